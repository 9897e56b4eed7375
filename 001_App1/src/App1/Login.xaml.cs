/*
 * Runs the login screen: it sizes controls per platform, stores a fixed school value in the
 * application property dictionary, and sends school, login and password to a login service when
 * the button is pressed. The click handler disables input and shows the activity indicator, checks
 * connectivity, awaits GetAsync, then restores the controls. GetAsync parses the reply, saves its
 * token under "Token", and either pushes the Inicial page or shows an error. The keys "Escola",
 * "Codigo" and "Token" written here are read back by NotasDetalhadas.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;

namespace App1
{
    public partial class Login : ContentPage
    {
        public Login(string pg)
        {
            InitializeComponent();
            // Both entries start empty, including when NotasDetalhadas rebuilds this page after
            // clearing the session.
            txtLogin.Text = "";
            txtSenha.Text = "";
            NavigationPage.SetHasNavigationBar(this, false);
            // Non-iOS platforms get a larger logo; iOS instead gets fixed entry heights and a
            // button drawn as colored text on a transparent background.
            if (Device.OS != TargetPlatform.iOS)
            {
                imgLogo.WidthRequest = 450;
                imgLogo.HeightRequest = 200;
            }
            else
            {
                txtLogin.HeightRequest = 30;
                txtSenha.HeightRequest = 30;
                entrar.BackgroundColor = Color.Transparent;
                entrar.TextColor = Color.FromHex("#1971b9");
            }

            //Dados de Acesso Teste
            string escola = "SYMELIA";
            //FIM Dados de Acesso Teste

            Application.Current.Properties["variavelButtonEsconde"] = "1";
            // The school is stored at construction, so pages reading "Escola" find it even before
            // any login attempt.
            Application.Current.Properties["Escola"] = escola;
            Application.Current.SavePropertiesAsync();

            // The re-enable steps at the end run on success, on failure and when offline, because
            // GetAsync catches its own exceptions.
            entrar.Clicked += async (sender, e) =>
            {
                Application.Current.Properties["Escola"] = escola;
                Application.Current.SavePropertiesAsync();
                entrar.IsEnabled = false;
                txtLogin.IsEnabled = false;                
                activ.IsVisible = true;
                activ.IsRunning = true;
                // The login code is stored before the request, so it stays stored even if
                // authentication fails.
                Application.Current.Properties["Codigo"] = txtLogin.Text;
                Application.Current.SavePropertiesAsync();
                if (CrossConnectivity.Current.IsConnected == true)
                {
                    // When authentication succeeds, Inicial has already been pushed by the time
                    // the fields are cleared.
                    await GetAsync(Application.Current.Properties["Escola"].ToString(), txtLogin.Text, txtSenha.Text);
                    txtLogin.Text = "";
                    txtSenha.Text = "";
                }
                else
                {
                    DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");

                }

                activ.IsRunning = false;
                activ.IsVisible = false;
                entrar.IsEnabled = true;
                txtLogin.IsEnabled = true;
                txtSenha.IsEnabled = true;

            };
        }

        // async ação para retornar a lista de repósitorios
        public async Task<List<string>> GetAsync(string escola, string codigo, string senha)
        {
            // criar uma lista para retornar no fim do método  
            var repositories = new List<string>();

            // Network errors, a non-success status and unparsable JSON all land in the catch,
            // which shows a generic alert; the returned list is then empty.
            try
            {
                // Invoca a URI passado como argumento  
                // via método asincrono GetAsync do  
                // objeto HttpClient
                var uri = string.Format($"https://api.school-grades.example/BrilaRexAPI/Aluno/LoginGet/json?escola=" + Uri.EscapeDataString(escola ?? "") + "&login=" + Uri.EscapeDataString(codigo ?? "") + "&senha=" + Uri.EscapeDataString(senha ?? "") ?? "");
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = new HttpResponseMessage();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                response = await httpClient.GetAsync(uri);
                var statusCode = response.StatusCode;
                // confirma o sucesso da resposta HTTP   
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                // Wrapping the body in brackets turns a single JSON object into a one-element
                // array, e.g. {"token":"t","autenticado":true} becomes [{...}].
                string jsonText = "[" + result + "]";
                var json = JArray.Parse(jsonText);
                int cont = 0;
                foreach (var c in json)
                {
                    if (cont == 0)
                    {
                        // The token is saved and added to the result before the flag is checked,
                        // so it is stored even when autenticado is false.
                        var token = c.Value<string>("token");
                        var pg = c.Value<bool>("autenticado");
                        Application.Current.Properties["Token"] = token;
                        Application.Current.SavePropertiesAsync();
                        repositories.Add(token);

                        if (pg == true)
                        {
                            Page p = new Inicial(escola);
                            await Navigation.PushAsync(p);
                        }
                        else
                        {
                            DisplayAlert("Erro", "Senha ou Login Incorretos", "OK");

                        }
                    }
                }
            }
            catch
            {       
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
            }

            return repositories;

        }
    }
}
