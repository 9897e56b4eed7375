/*
 * Builds a master-detail page for one logged-in session: the side menu lists the session's
 * students and the detail list shows content items for the student currently stored in
 * Application.Current.Properties. The constructor reads the stored student fields and, when
 * online, starts two unawaited requests, alunos and sVirtual, which both funnel into GetAsync; its
 * tipo argument picks either the student branch or the content branch. Each branch parses the
 * reply as a JSON array, fills one of the two page-level lists and wires selection handlers.
 * Picking a student overwrites the stored fields and calls sVirtual again. Picking a content row
 * with a URL pushes a Web page, and the logout image clears all stored properties and returns to a
 * fresh Login page.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Linq;
using System.Net.Http.Headers;
using Plugin.Geolocator;

namespace App1
{
    public partial class SalaVirtual : MasterDetailPage
    {




        /// <summary>
        /// One content row: Title is shown as the heading, Description as the text, and Url, when
        /// not empty, is the address opened on selection.
        /// </summary>
        public class SalaVirtualList
        {

            string title, description, prazo;
            public SalaVirtualList(string title, string description, string url, string prazo)
            {

                this.Title = title;
                this.Description = description;
                this.Url = url;
                this.Prazo = prazo;
            }

            public string Title
            {
                get { return title; }
                set { title = value; }

            }

            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public string Url
            {
                get;
                private set;
            }
            public string Prazo
            {
                get { return prazo; }
                set { prazo = value; }
            }

        }

        /// <summary>
        /// Immutable record of one student from the "aluno" reply; its fields are copied into the
        /// stored properties when the student is picked in the menu.
        /// </summary>
        public class NomeAlunoSalaV
        {
            public NomeAlunoSalaV(string name, string codigo, string image, string etapa, string curso, string turma, string nomeCurso, string nomeTurma)
            {
                this.Name = name;
                this.Codigo = codigo;
                this.Image = image;
                this.Etapa = etapa;
                this.Curso = curso;
                this.Turma = turma;
                this.NomeCurso = nomeCurso;
                this.NomeTurma = nomeTurma;
            }


            public string Name
            {
                get;
                private set;
            }
            public string Codigo
            {
                get;
                private set;
            }
            public string Image
            {
                get;
                private set;
            }
            public string Etapa
            {
                get;
                private set;
            }
            public string Curso
            {
                get;
                private set;
            }
            public string Turma
            {
                get;
                private set;
            }
            public string NomeCurso
            {
                get;
                private set;
            }
            public string NomeTurma
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Filled by the "aluno" branch of GetAsync and never cleared here, so every run of that
        /// branch appends to it.
        /// </summary>
        List<NomeAlunoSalaV> AlunosListConteudo = new List<NomeAlunoSalaV>();
        /// <summary>
        /// Cleared and refilled by every "SalaVirtual" reply, then bound as the detail list's
        /// ItemsSource.
        /// </summary>
        List<SalaVirtualList> salavirtualListCont = new List<SalaVirtualList>();
        /// <summary>
        /// Makes sure the content list's ItemSelected handler is attached only once, even though
        /// sVirtual runs again after each student selection; without it every reload would add a
        /// handler and one tap would push several Web pages.
        /// </summary>
        bool selecaoConteudoRegistrada;

        public SalaVirtual(string token)
        {
            InitializeComponent();
            // Keeps the master menu closed when the page first opens.
            base.OnAppearing();
            base.IsPresented = false;

            if (Device.OS == TargetPlatform.Android){

                NavigationPage.SetHasBackButton(this, false);
            }

            // Every key read here must already be stored: a missing key makes the indexer throw,
            // and a null value makes the later ToString calls throw.
            object nome = Application.Current.Properties["NomeAluno"];
            object codigo = Application.Current.Properties["Codigo"];
            object escola = Application.Current.Properties["Escola"];
            object etapa = Application.Current.Properties["Etapa"];
            object turma = Application.Current.Properties["Turma"];

            // When offline only the alert is shown, so both lists and the menu stay empty until
            // the page is rebuilt.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                // Both calls are async void and are not awaited, so the two requests run at the
                // same time while the constructor goes on to set the footer.
                alunos(token, escola.ToString());
                sVirtual(token, escola.ToString(), etapa.ToString(), turma.ToString(), codigo.ToString());
            }
            else
            {
                DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");

            }

            txtRodape.Text = nome.ToString();

        }



        /// <summary>
        /// Puts the token and school straight into the query string and lets the "aluno" branch of
        /// GetAsync build the menu.
        /// </summary>
        public async void alunos(string token, string escola)
        {

            await GetAsync("aluno", "https://api.portalescolar.example/PortalEscolarAPI/Aluno/Lista/json?token=" + token + "&escola=" + escola + "");
        }

        /// <summary>
        /// Shows the spinner only for the duration of the fetch; GetAsync catches its own errors,
        /// so the spinner is hidden again even when the request fails.
        /// </summary>
        public async void sVirtual(string token, string escola, string etapa, string turma, string codigo)
        {
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;
            await GetAsync("SalaVirtual", "https://api.portalescolar.example/PortalEscolarAPI/Aluno/SalaVirtual/json?token=" + token + "&escola=" + escola + "&etapa=" + etapa + "&turma=" + turma + "&codigo=" + codigo + "&qtde=5&pagina=1");
            activ.IsRunning = false;
            ActivityIndicatorLayout.IsVisible = false;



        }


        /// <summary>
        /// Downloads endereco, parses the reply as a JSON array and, depending on tipo being
        /// "aluno" or "SalaVirtual", updates this page's lists and controls; any other tipo only
        /// does the download and parse.
        /// </summary>
        public async Task<List<string>> GetAsync(string tipo, string endereco)
        {
            List<string> repositories = new List<string>();

            try
            {

                var address = String.Format(endereco);
                var client = new HttpClient();
                var data = new HttpResponseMessage();
                client.DefaultRequestHeaders.Add("User-Agent", "Other");

                var response = await client.GetAsync(address);
                var content = await response.Content.ReadAsStringAsync();
                /*vai varrer toda a minha classe json*/
                var json = JArray.Parse(content);
                if (tipo == "aluno")
                {

                    foreach (var item in json)
                    {
                        string nome = item.Value<string>("nome");
                        string codigo = item.Value<string>("codigo");
                        // The photo address is made from the item's encryptURL value and bound to
                        // each menu cell's image.
                        string foto = "http://api.portalescolar.example/PortalEscolarAPI/AlunoFoto/appFoto?encryptURL=" + item.Value<string>("encryptURL");
                        string etapa = item.Value<string>("etapa");
                        string curso = item.Value<string>("curso");
                        string turma = item.Value<string>("turma");
                        string nomeCurso = item.Value<string>("nomeCurso");
                        string nomeTurma = item.Value<string>("nomeTurma");

                        NomeAlunoSalaV user = new NomeAlunoSalaV(nome, codigo, foto, etapa, curso, turma, nomeCurso, nomeTurma);
                        AlunosListConteudo.Add(user);
                    }

                    // ImageCell derives from TextCell, so the TextCell properties bound here apply
                    // to it and show Name over Codigo in white.
                    var listaAlunos = new DataTemplate(typeof(ImageCell));
                    listaAlunos.SetBinding(TextCell.TextProperty, "Name");
                    listaAlunos.SetBinding(TextCell.DetailProperty, "Codigo");
                    listaAlunos.SetValue(TextCell.TextColorProperty, Color.White);
                    listaAlunos.SetValue(TextCell.DetailColorProperty, Color.White);
                    listaAlunos.SetBinding(ImageCell.ImageSourceProperty, "Image");
                    var listView = new ListView { ItemsSource = AlunosListConteudo, ItemTemplate = listaAlunos, BackgroundColor = Color.FromHex("#A56501") };
                    var sair = new Image { Source = "sair", HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 15 };
                    StackLayout dadosAluno = new StackLayout { Padding = new Thickness(10), Spacing = 50, VerticalOptions = LayoutOptions.EndAndExpand, BackgroundColor = Color.FromHex("#A56501"), Orientation = StackOrientation.Horizontal,
                        Children = {
					
					sair
				}};

                    // Each "aluno" reply adds another list and another logout bar to Menu.
                    Menu.Children.Add(listView);
                    Menu.Children.Add(dadosAluno);

                    var tap = new TapGestureRecognizer();
                    // Logout: wipes and saves all stored properties, stops location listening and
                    // then replaces the navigation stack with a new Login page; navigation errors
                    // are swallowed.
                    tap.Tapped += async (sender, e) =>
                    {
                        Application.Current.Properties.Clear();
                        Application.Current.SavePropertiesAsync();
                        CrossGeolocator.Current.StopListeningAsync();
                        try
                        {
                            // Placing Login before the current first page makes it the new root,
                            // so PopToRootAsync lands on it.
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            await Navigation.PopToRootAsync(true);

                        }
                        catch
                        {

                        }
                    };
                    sair.GestureRecognizers.Add(tap);
                    listView.ItemSelected += async (sender, e) =>
                    {

                        // Null arrives when the handler below resets SelectedItem, which raises
                        // ItemSelected again; returning early stops that second pass.
                        if (e.SelectedItem == null)
                        {
                            return;
                        }
                        //se tiver clicado no aluno
                        NomeAlunoSalaV alunoSelecionado = e.SelectedItem as NomeAlunoSalaV;
                        // Overwrites the stored student fields so that this page, and anything
                        // that later reads these keys, use the newly picked student.
                        Application.Current.Properties["NomeAluno"] = alunoSelecionado.Name;
                        Application.Current.Properties["Codigo"] = alunoSelecionado.Codigo;
                        Application.Current.Properties["Curso"] = alunoSelecionado.Curso;
                        Application.Current.Properties["Etapa"] = alunoSelecionado.Etapa;
                        Application.Current.Properties["Turma"] = alunoSelecionado.Turma;
                        Application.Current.Properties["Foto"] = alunoSelecionado.Image;
                        Application.Current.Properties["NomeCurso"] = alunoSelecionado.NomeCurso;
                        Application.Current.Properties["NomeTurma"] = alunoSelecionado.NomeTurma;
                        // Reloads the content list for the new student; Token and Escola must
                        // already be stored or this line throws.
                        sVirtual(Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Escola"].ToString(), alunoSelecionado.Etapa.ToString(), alunoSelecionado.Turma.ToString(), alunoSelecionado.Codigo.ToString());
                        txtRodape.Text = alunoSelecionado.Name;

                        // Closes the menu once a student is chosen.
                        base.OnAppearing();
                        base.IsPresented = false;

                        ((ListView)sender).SelectedItem = null;
                    };

                    // Only the first array element is checked; First? yields null for an empty
                    // array, so no alert is shown in that case.
                    var tokenValido = json.First?.Value<string>("tokenValido");
                    if (tokenValido == "False")
                    {
                        // With a null accept button and "OK" as cancel, pressing OK returns false,
                        // so the branch below runs.
                        bool answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                        if (!answer)
                        {
                            Application.Current.Properties.Clear();
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            Navigation.PopToRootAsync(true);

                        }
                    }
                }

                if (tipo == "SalaVirtual")
                {
                    // Clearing first keeps the previous student's rows from staying in the list.
                    salavirtualListCont.Clear();
                    foreach (var item in json)
                    {

                        string dataPublicacao = item.Value<string>("dataPublicacao");
                        string titulo = item.Value<string>("titulo");
                        string nomeDisciplina = item.Value<string>("nomeDisciplina");
                        string url = item.Value<string>("url");
                        string descricao = item.Value<string>("titulo") ?? "";
                        string prazo = item.Value<string>("prazo");

                        // Items without a publication date are skipped entirely.
                        if (dataPublicacao != "" && dataPublicacao != null)
                        {
                            // The heading takes the first five characters of the date, so
                            // "01/02/2003" with discipline "X" gives "01/02 - X"; a date shorter
                            // than five characters throws and reaches the catch.
                            salavirtualListCont.Add(new SalaVirtualList(dataPublicacao.Substring(0, 5) + " - " + nomeDisciplina, titulo, url, prazo));
                        }
                    }
                    // The placeholder row has an empty Url, so tapping it never navigates.
                    if (salavirtualListCont.Count == 0)
                    {
                        salavirtualListCont.Add(new SalaVirtualList("", "Nenhum conteúdo encontrado", "", ""));
                    }


                    list.ItemsSource = salavirtualListCont;
                    list.HasUnevenRows = true;
                    list.ItemTemplate = new DataTemplate(typeof(salaVirtualLayout));
                    if (!selecaoConteudoRegistrada)
                    {
                        selecaoConteudoRegistrada = true;
                        list.ItemSelected += async (sender, e) =>
                        {
                            // Null selection comes from the reset at the end of this handler and
                            // is ignored.
                            SalaVirtualList conteudo = e.SelectedItem as SalaVirtualList;
                            if (e.SelectedItem == null)
                            {
                                return;
                            }

                            // Rows with an empty Url are only deselected; all others open their
                            // address in a Web page.
                            if (conteudo.Url != "")
                            {
                                await Navigation.PushAsync(new Web(conteudo.Url));
                            }
                            ((ListView)sender).SelectedItem = null;
                        };
                    }

                    // On Windows Phone the token check is also made on the content reply.
                    if (Device.OS == TargetPlatform.WinPhone)
                    {
                        var tokenValido = json.First?.Value<string>("tokenValido");
                        if (tokenValido == "False")
                        {
                            bool answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                            if (!answer)
                            {
                                Application.Current.Properties.Clear();
                                // Removes the page currently on top of the navigation stack.
                                int indexlast = Navigation.NavigationStack.Count();
                                Navigation.RemovePage(Navigation.NavigationStack[indexlast - 1]);

                            }
                        }
                    }

                }

            }
            catch
            {
                // Any failure in download, parsing or building the UI shows this alert and returns
                // to the root page; neither call is awaited.
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
                Navigation.PopToRootAsync();
            }
            return repositories;

        }


    }
}
