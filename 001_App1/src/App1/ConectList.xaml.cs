/*
 * Builds a page that shows a student's name, course and photo, then fetches that student's
 * notification list from a web service and turns each entry into a tappable row in LayList. The
 * constructor fills the header, stores class and course in Application.Current.Properties, and
 * starts montarLista without awaiting it, so the page appears with the activity indicator running
 * while the request is in flight. montarLista parses the JSON reply, records each entry as a
 * notificacoesList, builds a row for it, and wires the row's tap to open a web page or a messaging
 * page depending on the entry's tipo. A reply whose retorno is "False" sends the user back to a
 * Login page instead.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Plugin.Connectivity;

using Xamarin.Forms.Xaml;

namespace App1
{
    public partial class ConectList : ContentPage
    {
        /// <summary>
        /// Holds one notificacoesList per entry received; montarLista appends to it and nothing
        /// here clears it.
        /// </summary>
        List<notificacoesList> ListNotificacoes = new List<notificacoesList>();
        /// <summary>
        /// Set to 1 when the server rejects the token and the user is sent to the login page.
        /// </summary>
        int page;
        /// <summary>
        /// Last retorno value read from the response; kept as a field so the check after the
        /// parsing loop sees the value from the final top-level object.
        /// </summary>
        string retorno = "";

        /// <summary>
        /// Fills the header from the arguments and starts loading the notification rows; the
        /// indicator shown here is switched off at the end of montarLista.
        /// </summary>
        public ConectList(string escola, string nome, string codigo, string foto, string curso, string token, string etapa, string turma)
        {
            try
            {
                InitializeComponent();

                ActivityIndicatorLayout.IsVisible = true;
                activ.IsVisible = true;
                activ.IsRunning = true;

                // On platforms other than iOS the navigation bar is hidden for this page.
                if (Device.OS != TargetPlatform.iOS)
                {
                    NavigationPage.SetHasNavigationBar(this, false);
                }

                txtNome.Text = nome;
                txtCurso.Text = curso;
                imgFoto.Source = foto;
                int PageNav = 0;

                // Stored as received, so the MSG tap handler later reads the course name in this
                // form rather than the value returned by removerAcentos.remover below.
                Application.Current.Properties["tur"] = turma;
                Application.Current.Properties["cur"] = curso;

                string TurmaSpace = removerAcentos.remover(turma);
                string CursoSpace = removerAcentos.remover(curso);

                // Not awaited: the constructor returns at once, and exceptions thrown inside
                // montarLista are handled by its own catch, not by the try around this call.
                montarLista(codigo, token, escola, nome, foto, CursoSpace, etapa, TurmaSpace);

                // Runs once after one second, because the callback returns false; it copies the
                // navigation stack depth into the local PageNav.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    try
                    {
                        PageNav = Navigation.NavigationStack.Count;

                    }
                    catch { }


                    return false; // return true to repeat counting, false to stop timer
                });
            }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// Downloads the notifications for the given student and adds one framed row per entry to
        /// LayList; its effect is on LayList, ListNotificacoes and retorno, and it hides the
        /// activity indicator when done.
        /// </summary>
        public async Task<List<string>> montarLista(string codigo, string token, string escola, string nomeAluno, string foto, string curso, string etapa, string turma)
        {
            List<string> repositories = new List<string>();
            try
            {
                // Token, school and student code are concatenated directly into the query string;
                // string.Format with an empty argument array returns the text unchanged while it
                // contains no braces.
                var url = string.Format(@"https://api.portal-escolar.example/PortalAPI/Mensagens/listarNotificacoes/json?" + "token=" + token + "&escola=" + escola + "&codigo=" + codigo + "", new object[0]);
                var httpClient = new HttpClient();
                HttpResponseMessage response = new HttpResponseMessage();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                response = await httpClient.GetAsync(url);
                var statusCode = response.StatusCode;
                // A non-success status throws here and lands in the catch, which shows the generic
                // error alert.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                // The body is wrapped in brackets so a single JSON object parses as a one-element
                // array and the loop runs once; each object is read as
                // {"resultado":{"retorno":...},"lista":[{"tipo","urlImagem","descricao","qtde"},...]}.
                foreach (JToken conteudo in JArray.Parse("[" + content + "]"))
                {
                    var resultado = conteudo["resultado"];
                    retorno = resultado.Value<string>("retorno");
                    // Any value other than the exact string "False", including null when retorno
                    // is absent, is treated as success and the list is rendered.
                    if (retorno != "False")
                    {
                        foreach (JToken posts in conteudo["lista"])
                        {

                            var tipo = posts.Value<string>("tipo");
                            var img = posts.Value<string>("urlImagem");
                            var texto = posts.Value<string>("descricao");
                            var tcont = posts.Value<string>("qtde");

                            // The raw strings are kept as received, before any view is built from
                            // them.
                            ListNotificacoes.Add(new notificacoesList(tipo, img, texto, tcont));

                            Image image = new Image
                            {
                                Source = img,
                                WidthRequest = 30


                            };
                            Label lblnome = new Label
                            {
                                Text = texto,

                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                TextColor = Color.Black,
                                VerticalOptions = LayoutOptions.Center,

                            };

                            StackLayout stckConter = new StackLayout
                            {
                                Spacing = 1,
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Center,
                                Children = {
                                       lblnome,
                                }
                            };

                            Image imgNot = new Image
                            {
                                Source = "not2.png",
                            };
                            Label numNot = new Label
                            {
                                Text = tcont,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.White,
                            };

                            StackLayout l = new StackLayout
                            {
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children = {
                                       imgNot
                                }
                            };
                            StackLayout l2 = new StackLayout
                            {
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children = {
                                       numNot
                                }
                            };

                            // Both children use proportional bounds (0,0,1,1) with all flags, so
                            // each fills the layout and the count label sits on top of the badge
                            // image.
                            AbsoluteLayout lay = new AbsoluteLayout
                            {
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children = {
                                     { l, new Rectangle(0, 0, 1, 1),AbsoluteLayoutFlags.All},
                                     { l2, new Rectangle(0, 0, 1, 1),AbsoluteLayoutFlags.All},

                                }
                            };
                            bool viz = true;
                            StackLayout stckD = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                IsVisible = viz,
                                Children = {
                                         lay
                                    }

                            };
                            // Row body: icon, description and badge side by side on a light grey
                            // background.
                            StackLayout BoxImagem = new StackLayout
                            {
                                BackgroundColor = Color.FromHex("#E6E6E6"),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Spacing = 15,
                                HeightRequest = 40,
                                Padding = new Thickness(15, 15, 15, 15),
                                Orientation = StackOrientation.Horizontal,
                                Children = {
                                                 image,
                                                 stckConter,
                                                 stckD

                                                 }
                            };

                            StackLayout BoxTodo = new StackLayout
                            {

                                BackgroundColor = Color.Gray,
                                Padding = 1,
                                Children = {

                                                  BoxImagem


                                 }
                            };

                            // Only boxFrame is added to LayList; it wraps BoxImagem in a
                            // grey-outlined frame with a 3-unit inset.
                            Frame boxFrame = new Frame
                            {
                                BackgroundColor = Color.FromHex("#E6E6E6"),
                                Content = new StackLayout
                                {
                                    Children = { BoxImagem }
                                },
                                OutlineColor = Color.Gray,
                                Padding = new Thickness(3, 3, 3, 3)

                            };

                            LayList.Children.Add(boxFrame);

                            // Each row gets its own recognizer whose lambda captures that row's
                            // tipo and numNot, so a tap acts on the entry it belongs to.
                            var grade = new TapGestureRecognizer();
                            grade.Tapped += async (sender, e) =>
                            {
                                // "ATV" entries open a Web page whose URL carries school, stage,
                                // course, class and student code from this method's arguments.
                                if (tipo == "ATV")
                                {
                                    try
                                    {
                                        await Navigation.PushAsync(new Web("http://atividades.portal-escolar.example/atividades/atividades_pais.html?" + "escola=" + escola + "&etapa=" + etapa + "&curso=" + curso + "&mat=" + curso + "&turma=" + turma + "&req=0&aluno=" + codigo + ""));
                                    }
                                    catch { }
                                }
                                else if (tipo == "MSG")
                                {
                                    // The badge reads 0 before the connectivity check, so it stays
                                    // at 0 even when navigation does not happen.
                                    numNot.Text = "0";
                                    try
                                    {
                                        if (CrossConnectivity.Current.IsConnected)
                                        {
                                            // Reads the course stored by the constructor, not this
                                            // method's curso argument.
                                            var nomeCurso = Application.Current.Properties["cur"].ToString();
                                            await Navigation.PushAsync(new ConectPessoas(escola, nomeAluno, codigo, foto, nomeCurso, token));

                                        }
                                        else
                                        {
                                            // Without a connection only this alert is shown and
                                            // the page stays where it is.
                                            await DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                                        }


                                    }
                                    catch { }
                                }
                            };
                            // Attached to BoxImagem, so a tap anywhere in the grey row area fires
                            // it.
                            BoxImagem.GestureRecognizers.Add(grade);



                        }
                    }


                }
                // Checked after the loop, so it reflects the retorno of the last parsed object.
                if (retorno == "False")
                {
                    
                    // With accept set to null only the "OK" cancel button is shown; tapping it
                    // makes DisplayAlert return false, so the branch below runs.
                    bool answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                    if (answer == false)
                    {
                        page = 1;
                        if (Device.OS != TargetPlatform.iOS)
                        {
                            // Inserting Login below this page and then popping it replaces this
                            // page with Login, so Back does not return to the rejected session.
                            Navigation.InsertPageBefore(new Login("1"), this);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            Navigation.InsertPageBefore(new Login("1"), this);
                            await Navigation.PopAsync();
                        }

                    }
                }
            }
            catch
            {
                // Not awaited, so execution goes straight on to hide the indicator while the alert
                // is still open.
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
            }

            // Reached after success and after the catch alike, since the catch does not rethrow.
            ActivityIndicatorLayout.IsVisible = false;
            activ.IsVisible = false;
            activ.IsRunning = false;
            return repositories;
        }

        /// <summary>
        /// Holds one notification's type, image URL, description and count; the properties are
        /// set-only, so the values are stored in private fields and can be read only from inside
        /// the class.
        /// </summary>
        public class notificacoesList
        {
            string tipo;
            string urlImagem;
            string descricao;
            string qtde;

            public notificacoesList(string tipo, string urlImagem, string descricao, string qtde)
            {
                Tipo = tipo;
                UrlImagem = urlImagem;
                Descricao = descricao;
                Qtde = qtde;
            }

            public string Tipo
            {
                set { tipo = value; }
            }
            public string UrlImagem
            {
                set { urlImagem = value; }
            }
            public string Descricao
            {
                set { descricao = value; }
            }
            public string Qtde
            {
                set { qtde = value; }
            }
        }
    }
}
