/*
 * Loads a student list from the school API using the stored token and school, and marks each
 * student active when a GPS property exists for its code. It shows the students in a list that
 * uses a GPS row template. Shared application properties carry state between this page and the
 * static position handler. A one-second timer reads CodigoGps to blink the on indicators or show
 * the off one. A three-second timer watches a retirar flag: it reloads the list and, once
 * CodigoGps is empty, stops location updates and sends the last coordinates through a fresh Gps.
 * Both timers stop once the page leaves the navigation stack.
 */
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Layout;

namespace App1
{
    public partial class EstouChegando : ContentPage
    {
        /// <summary>
        /// One row of the list, built from one element of the API's JSON array. Etapa, Curso and
        /// Turma can only be set, while Name, Codigo, Image and Ativo can also be read.
        /// </summary>
        public class NomeAlunoEstouChegando
        {
            private string name;
            private string codigo;
            private string image;
            private string etapa;
            private string curso;
            private string turma;
            private bool ativo;

            public NomeAlunoEstouChegando(string name, string codigo, string image, string etapa, string curso, string turma, bool ativo)
            {
                Name = name;
                Codigo = codigo;
                Image = image;
                Etapa = etapa;
                Curso = curso;
                Turma = turma;
                Ativo = ativo;
            }

            public string Name { get { return name; } set { name = value; } }
            public string Codigo { get { return codigo; } set { codigo = value; } }
            public string Image { get { return image; } set { image = value; } }
            public string Etapa { set { etapa = value; } }
            public string Curso { set { curso = value; } }
            public string Turma { set { turma = value; } }
            public bool Ativo { get { return ativo; } set { ativo = value; } }
        }

        private List<NomeAlunoEstouChegando> AlunosListEstouchegando = new List<NomeAlunoEstouChegando>();

        // One position handler for every construction of the page, so that a new page replaces it.
        static Gps g = new Gps();

        /// <summary>
        /// This is async void, so callers cannot await it. Any exception from the request, the read
        /// or the JSON parse in GetAsync ends here as a generic error alert.
        /// </summary>
        public async void alunos(String token, String escola)
        {
            try
            {
                await GetAsync("aluno", "https://api.school-portal.example/SchoolApi/Aluno/Lista/json?token=" + token + "&escola=" + escola);
            }
            catch
            {
                await DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
            }
        }

        public async Task<List<string>> GetAsync(string tipo, string endereco)
        {
            // Clearing first makes each reload replace the rows instead of appending to them.
            AlunosListEstouchegando.Clear();
            String uri = string.Format(endereco);
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
            var result = await httpClient.GetAsync(uri);
            var json = await result.Content.ReadAsStringAsync();

            // The reply must be a JSON array, otherwise Parse throws and alunos shows its error
            // alert.
            var repositories = JArray.Parse(json);

            List<string> retorno = new List<string>();
            bool ativoImg = false;

            foreach (var repo in repositories)
            {
                ativoImg = false;
                var nomeAluno = repo.Value<string>("nome");
                var codigoAluno = repo.Value<string>("codigo");
                // The photo address is the photo endpoint followed by the element's encryptURL
                // value.
                var img = "http://api.school-portal.example/SchoolApi/AlunoFoto/appFoto?encryptURL=" + repo.Value<string>("encryptURL");
                var etapa = repo.Value<string>("etapa");
                var curso = repo.Value<string>("curso");
                var turma = repo.Value<string>("turma");

                // A student counts as active when a property named GPS plus its code exists, for
                // example GPS123 for code 123.
                if (Application.Current.Properties.ContainsKey("GPS" + codigoAluno))
                {
                    if (Application.Current.Properties.ContainsKey("GPS" + codigoAluno).ToString() == "True")
                        ativoImg = true;
                }


                this.AlunosListEstouchegando.Add(new NomeAlunoEstouChegando(nomeAluno, codigoAluno, img, etapa, curso, turma, ativoImg));
            }

            BindingContext = AlunosListEstouchegando;

            list.ItemsSource = AlunosListEstouchegando;
            list.ItemTemplate = new DataTemplate(typeof(LayoutDinamicoGPS));
            // Token validity is read only from the first element, as the string False. An empty
            // array skips the check.
            if (repositories.Count > 0 && repositories[0].Value<string>("tokenValido") == "False")
            {
                // With a null accept button and OK as the cancel button, tapping OK returns false,
                // so the session reset below runs.
                bool action = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                if (action == false)
                {
                    Application.Current.Properties.Clear();
                    // Inserting a new Login below the current root and then popping to the root
                    // leaves that Login as the only page.
                    Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                    Navigation.PopToRootAsync();
                }
            }

            return retorno;
        }

        public EstouChegando()
        {
            {
                InitializeComponent();

                // Without this key, the one-second timer would take its final branch, return false
                // and stop at its first tick.
                if (!Application.Current.Properties.ContainsKey("CodigoGps"))
                    Application.Current.Properties["CodigoGps"] = "";

                var locator = CrossGeolocator.Current;

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                   {
                       // Returning false ends the timer, so it stops ticking once this page is
                       // popped.
                       if (!Navigation.NavigationStack.Contains(this))
                           return false;

                       if (Application.Current.Properties.ContainsKey("CodigoGps"))
                       {
                           if (Application.Current.Properties["CodigoGps"].ToString() != "")
                           {

                               // A non-empty CodigoGps cycles the indicators Des, then Lig, Lig1,
                               // Lig, Lig1 and so on, one step per second. An empty value shows
                               // Des alone.
                               if (Des.IsVisible == true)
                               {
                                   Lig.IsVisible = true;
                                   Des.IsVisible = false;
                                   Lig1.IsVisible = false;
                               }
                               else if (Lig.IsVisible == true)
                               {
                                   Lig1.IsVisible = true;
                                   Lig.IsVisible = false;
                               }
                               else if (Lig1.IsVisible == true)
                               {
                                   Lig.IsVisible = true;
                                   Lig1.IsVisible = false;
                               }
                           }
                           else
                           {
                               Des.IsVisible = true;
                               Lig.IsVisible = false;
                               Lig1.IsVisible = false;
                           }
                           return true;
                       }
                       return false;
                   });

                if (Device.OS == TargetPlatform.Android)
                    NavigationPage.SetHasBackButton(this, false);

                // These indexers throw if NomeAluno, Escola or Token were not stored before the
                // page is created.
                string nomeAluno = Application.Current.Properties["NomeAluno"].ToString();
                string Escola = Application.Current.Properties["Escola"].ToString();
                string Token = Application.Current.Properties["Token"].ToString();

                // Coordinates reset to 0 for each new page, so the deactivation call sends 0,0 if
                // no position arrived.
                Application.Current.Properties["Latitude"] = "0";
                Application.Current.Properties["Longitude"] = "0";

                alunos(Token, Escola.ToString());

                // Removing before adding keeps exactly one subscription of the shared handler,
                // however many times the page is built.
                locator.PositionChanged -= g.locator_PositionChanged;
                locator.PositionChanged += g.locator_PositionChanged;

                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (!Navigation.NavigationStack.Contains(this))
                        return false;
                    // The retirar flag is handled once per setting: the list reloads, and the flag
                    // is removed at the end.
                    if (Application.Current.Properties.ContainsKey("retirar"))
                    {
                        alunos(Token, Escola.ToString());

                        // An empty CodigoGps means tracking has been turned off, so listening
                        // stops and the last stored latitude and longitude are sent with the empty
                        // code.
                        if (Application.Current.Properties["CodigoGps"].ToString() == "")
                        {
                            locator.StopListeningAsync();

                            string lat = Application.Current.Properties["Latitude"].ToString();
                            string lon = Application.Current.Properties["Longitude"].ToString();
                            string token = Application.Current.Properties["Token"].ToString();
                            string escola = Application.Current.Properties["Escola"].ToString();

                            Gps g2 = new Gps();
                            g2.desativarGps(lat, lon, token, escola, Application.Current.Properties["CodigoGps"].ToString());
                        }

                        Application.Current.Properties.Remove("retirar");
                    }
                    return true;
                });

            }

            // Clearing SelectedItem fires ItemSelected again with null, which the guard returns
            // from, so rows never stay highlighted.
            list.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null) return;
                ((ListView)sender).SelectedItem = null;
            };
        }
    }
}
