/*
 * Loads the signed-in student's lesson contents and a menu of the school's students from a web
 * API, and shows them on a master-detail page. The constructor reads the saved student from
 * Application.Current.Properties and starts two requests, through alunos and cont, that both end
 * in GetAsync. GetAsync parses the reply as a JSON array and branches on its tipo argument to
 * build the student menu or the contents list. Picking a student writes that student back into
 * Properties and calls cont again, so Properties is the state shared between this page, later
 * pages and the next construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Connectivity;

namespace App1
{
    public partial class pgConteudo : MasterDetailPage
    {
        /// <summary>
        /// Students added by each "aluno" load and bound as the menu list's ItemsSource; nothing
        /// here clears it.
        /// </summary>
        List<NomeAlunoConteudo> AlunosListConteudo = new List<NomeAlunoConteudo>();
        /// <summary>
        /// Cleared at the start of every "conteudo" load and then bound again, so each student
        /// change replaces the rows.
        /// </summary>
        List<conteudoList> conteudoListConteudo = new List<conteudoList>();
        // The row handler is added by the first load of the contents only.
        bool selecaoLigada;
        /// <summary>
        /// The keys NomeAluno, Codigo, Escola, Etapa and Turma must already be stored, because they
        /// are read with the indexer and then dereferenced with ToString.
        /// </summary>
        public pgConteudo(string token)
        {
            InitializeComponent();
            // On Android the back button is hidden, so the page is left only through the exit icon
            // or the token prompts.
            if(Xamarin.Forms.Device.OS == TargetPlatform.Android) NavigationPage.SetHasBackButton(this, false);
            var nome_aluno_guardado = Application.Current.Properties["NomeAluno"];
            var codigo_aluno = Application.Current.Properties["Codigo"];
            var cod_escola_aluno = Application.Current.Properties["Escola"];
            var etapa_aluno = Application.Current.Properties["Etapa"];
            var nome_turma = Application.Current.Properties["Turma"];
            // With no connection only the alert is shown and both lists stay empty, but the footer
            // is still filled.
            if (CrossConnectivity.Current.IsConnected)
            {
                // alunos and cont are async void and are not awaited, so both requests run at the
                // same time and the constructor returns before either finishes.
                alunos(token, cod_escola_aluno.ToString());
                cont(token, cod_escola_aluno.ToString(), etapa_aluno.ToString(), nome_turma.ToString(), codigo_aluno.ToString());
            }
            else
            {
                DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
            }

            txtRodape.Text = nome_aluno_guardado.ToString();
        }
        public async void alunos(string token, string escola)
        {
            await GetAsync("aluno", "https://api.portal-escolar.example/PortalAPI/Aluno/Lista/json?token=" + token + "" + "&escola=" + escola + "");
        }
        /// <summary>
        /// Shows the busy indicator only around the contents request; it is called from the
        /// constructor and again each time a student is picked.
        /// </summary>
        public async void cont(string token, string escola, string etapa, string turma, string codigo)
        {
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;
            await GetAsync("conteudo", "https://api.portal-escolar.example/PortalAPI/Aluno/Aulas/json?token=" + token + "" + "&escola=" + escola + "" + "&etapa=" + etapa + "" + "&turma=" + turma + "" + "&codigo=" + codigo + "" + "&qtde=50&pagina=1");
            activ.IsRunning = false;
            ActivityIndicatorLayout.IsVisible = false;
        }
        
        /// <summary>
        /// Any failure in the request, the JSON parse or the building of the views below goes to
        /// the catch at the end.
        /// </summary>
        public async Task<List<string>> GetAsync(string tipo, string endereco)
        {
            var repositories = new List<string>();

            try
            {
                var uri = string.Format(endereco);
                var client = new HttpClient();
                HttpResponseMessage response = new HttpResponseMessage();
                client.DefaultRequestHeaders.Add("User-Agent", "Other");
                var lista = await client.GetAsync(uri);
                var response1 = await lista.Content.ReadAsStringAsync();

                // JArray.Parse needs a top-level array; an object or an empty body throws and
                // lands in the catch.
                JArray json = JArray.Parse(response1);

                if (tipo == "aluno")
                {

                    
                    foreach (JToken item in json)
                    {
                        string Name = item.Value<string>("nome");
                        string Codigo = item.Value<string>("codigo");
                        // The photo address is the API endpoint with the reply's encryptURL value
                        // added as the query value.
                        string Image = "http://api.portal-escolar.example/PortalAPI/AlunoFoto/appFoto?encryptURL=" + item.Value<string>("encryptURL");
                        string Etapa = item.Value<string>("etapa");
                        string Curso = item.Value<string>("curso");
                        string Turma = item.Value<string>("turma");
                        string NomeCurso = item.Value<string>("nomeCurso");
                        string NomeTurma = item.Value<string>("nomeTurma");

                        AlunosListConteudo.Add(new NomeAlunoConteudo(
                           Name, Codigo, Image, Etapa, Curso, Turma, NomeCurso, NomeTurma));
                    }
                    // The cells bind to the Name, Codigo and Image properties of NomeAlunoConteudo
                    // and use white text on the orange list.
                    var dt = new DataTemplate(typeof(ImageCell));
                    dt.SetBinding(ImageCell.TextProperty, "Name");
                    dt.SetBinding(ImageCell.DetailProperty, "Codigo");
                    dt.SetValue(ImageCell.TextColorProperty, Color.White);
                    dt.SetValue(ImageCell.DetailColorProperty, Color.White);
                    dt.SetBinding(ImageCell.ImageSourceProperty, "Image");
                    var list4 = new ListView
                    {
                        ItemsSource = AlunosListConteudo,
                        ItemTemplate = dt,
                        BackgroundColor = Color.FromHex("#A56501")
                    };

                    Image aImg = new Image { Source = "sair", HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 15 };

                    StackLayout layout = new StackLayout()
                    {
                        Padding = new Thickness(10, 10, 10, 10),
                        Spacing = 50,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Xamarin.Forms.Color.FromHex("#A56501"),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                                {
                                aImg
                                }
                    };

                    // The student list goes in first, and the exit bar, set to EndAndExpand, stays
                    // below it.
                    Menu.Children.Add(list4);
                    Menu.Children.Add(layout);
                    TapGestureRecognizer onTap2 = new TapGestureRecognizer();
                    // Logging out clears every stored property, token included, and stops location
                    // listening. It then puts Login under the first page and pops to root, so
                    // Login is the only page left; navigation errors are ignored.
                    onTap2.Tapped += async (sender, e) =>
                     {
                         Application.Current.Properties.Clear();
                         Application.Current.SavePropertiesAsync();
                         CrossGeolocator.Current.StopListeningAsync();
                         try
                         {
                             Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                             await Navigation.PopToRootAsync(true);
                         }
                         catch { }
                     };


                    aImg.GestureRecognizers.Add(onTap2);

                    // Selecting a student stores all of its fields in Properties and reloads the
                    // contents with the stored token and school. It then closes the menu, shows
                    // the name in the footer and clears the selection so the same row can be
                    // tapped again.
                    list4.ItemSelected += async (sender, e) =>
                    {
                        if (e.SelectedItem == null)
                            return; // ItemSelected is called on deselection, which results in SelectedItem being set to null
                        var item2 = e.SelectedItem as NomeAlunoConteudo;


                        Application.Current.Properties["NomeAluno"] = item2.Name;
                        Application.Current.Properties["Codigo"] = item2.Codigo;
                        Application.Current.Properties["Curso"] = item2.Curso;
                        Application.Current.Properties["Etapa"] = item2.Etapa;
                        Application.Current.Properties["Turma"] = item2.Turma;
                        Application.Current.Properties["Foto"] = item2.Image;
                        Application.Current.Properties["NomeCurso"] = item2.NomeCurso;
                        Application.Current.Properties["NomeTurma"] = item2.NomeTurma;
                        cont(Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Escola"].ToString(), item2.Etapa.ToString(), item2.Turma.ToString(), item2.Codigo.ToString());
                        base.OnAppearing();
                        this.IsPresented = false;
                        txtRodape.Text = item2.Name;
                        ((ListView)sender).SelectedItem = null;
                    };

                    // The token flag is read from the first element as the string "False"; the
                    // null-conditional call lets an empty array skip the check.
                    if (json.First?.Value<string>("tokenValido") == "False")
                    {

                        // With a null accept button the only button is "OK", and tapping it
                        // returns false, which clears Properties and goes back to Login.
                        if (await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK") == false)
                        {
                            Application.Current.Properties.Clear();
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            Navigation.PopToRootAsync(true);
                        }

                    }
                }
                if (tipo == "conteudo")
                {
                    conteudoListConteudo.Clear();
                    foreach (JToken item in json)
                    {
                        string Name = item.Value<string>("data");
                        string Description = item.Value<string>("disciplina");
                        string Tarefa = item.Value<string>("tarefa");
                        string ContPage = item.Value<string>("conteudo");
                        // The preview keeps 40 characters. For a raw length over 40, CR-LF pairs
                        // and "<BR>" become spaces, which only shortens the text. A 60-character
                        // result is then cut to 40 plus "...", 43 in all. A 44-character raw text
                        // with two "<BR>" shrinks to 38 and is kept whole.
                        int ctContp = 0;
                        if (ContPage != null)
                        {
                            ctContp = item.Value<string>("conteudo").Length;
                        }
                        string ContCerto = "";
                        if (ctContp > 40)
                        {
                            ContCerto = item.Value<string>("conteudo").ToString().Replace("\r\n", " ").Replace("<BR>", " ");
                            ctContp = ContCerto.Length;
                            if (ctContp > 40)
                            {
                                ContCerto = ContCerto.Substring(0, 40) + "...";
                            }
                        }
                        else if (ContPage != null)
                        {
                            ContCerto = item.Value<string>("conteudo").ToString().Replace("\r\n", " ").Replace("<BR>", " ");
                        }
                        // Rows whose data field is null or empty are skipped.
                        if (Name != "" & Name != null)
                        {

                            // The title keeps at most five characters of data, so "abcdefgh" gives
                            // "abcde - " plus the discipline. The tarefa value goes into the
                            // Conteudo property, and the full text, with "<BR>" turned into line
                            // breaks and null turned into "", goes into ContPage.
                            conteudoListConteudo.Add(new conteudoList(Name.Substring(0, Math.Min(5, Name.Length)) + " - " + Description, ContCerto, Tarefa, (ContPage ?? "").Replace("<BR>", "\r\n")));
                        }
                    }

                    // With no rows, a placeholder with an empty Title is shown; the tap handler
                    // below ignores rows with an empty Title.
                    if (conteudoListConteudo.Count == 0)
                    {
                        conteudoListConteudo.Add(new conteudoList("", "Nenhum conteúdo encontrado", "", ""));

                    }

                    list.ItemsSource = conteudoListConteudo;
                    list.HasUnevenRows = true;
                    list.ItemTemplate = new DataTemplate(typeof(ConteudoLayout));

                    // The if covers only the handler subscription on the next statement, so
                    // selecaoLigada is set to true on every load.
                    if (!selecaoLigada)
                    list.ItemSelected += async (sender, e) =>
                    {
                        var item3 = e.SelectedItem as conteudoList;
                        if (e.SelectedItem == null)
                            return; // ItemSelected is called on deselection, which results in SelectedItem being set to null
                        if (item3.Title != "")
                        {
                            // ConteudoPage receives the title, the full text and the tarefa, in
                            // that order.
                            await Navigation.PushAsync(new ConteudoPage(item3.Title, item3.ContPage, item3.Conteudo));
                        }
                        ((ListView)sender).SelectedItem = null;
                    };
                    selecaoLigada = true;

                    // This check runs only on Windows Phone. If the token is invalid, tapping OK
                    // clears Properties and removes the last page in the navigation stack.
                    if (Device.OS == TargetPlatform.WinPhone && json[0].Value<string>("tokenValido") == "False")
                    {
                        if (await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK") == false)
                        {
                            Application.Current.Properties.Clear();
                            int pages = this.Navigation.NavigationStack.Count();
                            this.Navigation.RemovePage(this.Navigation.NavigationStack[pages - 1]);
                        }
                    }
                }


            }
            catch
            {
                // The error alert is not awaited, and the page returns to the root of the
                // navigation stack at once.
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
                Navigation.PopToRootAsync();
            }
            return repositories;
        }

        /// <summary>
        /// Row model for the contents list; Description has a public setter, while the other
        /// properties are set only by the constructor.
        /// </summary>
        public class conteudoList
        {
            private string _description;

            public conteudoList(string title, string description, string conteudo, string contPage)
            {
                Title = title;
                Description = description;
                Conteudo = conteudo;
                ContPage = contPage;
            }

            public string Title { get; private set; }
            public string Description { get { return _description; } set { _description = value; } }
            public string Conteudo { get; private set; }
            public string ContPage { get; private set; }
        }

        /// <summary>
        /// Student row for the menu; Image holds the full photo address built in GetAsync, and the
        /// other values are kept as the API sent them.
        /// </summary>
        public class NomeAlunoConteudo
        {
            public NomeAlunoConteudo(string name, string codigo, string image, string etapa, string curso, string turma, string nomeCurso, string nomeTurma)
            {
                Name = name;
                Codigo = codigo;
                Image = image;
                Etapa = etapa;
                Curso = curso;
                Turma = turma;
                NomeCurso = nomeCurso;
                NomeTurma = nomeTurma;
            }

            public string Name { get; private set; }
            public string Codigo { get; private set; }
            public string Image { get; private set; }
            public string Etapa { get; private set; }
            public string Curso { get; private set; }
            public string Turma { get; private set; }
            public string NomeCurso { get; private set; }
            public string NomeTurma { get; private set; }

        }
    }
}
