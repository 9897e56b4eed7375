/*
 * Shows a student's grade report fetched from a web API, plus a side menu listing the students
 * returned for the session token. The constructor reads session values from
 * Application.Current.Properties, sets the phase to "1" and, when online, requests both the
 * student list and the phase-1 report. GetAsync performs each HTTP GET and branches on its tipo
 * string: "aluno" builds the menu, "boletim" rebuilds the phase buttons, the header columns and
 * the grade rows, and "fase" maps a chosen phase description to its id. The action sheet, the
 * phase buttons and a student tap all end in componentes. The descriFases list links the two
 * halves: the "boletim" branch fills it and the action sheet reads it.
 */
using Plugin.Connectivity;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App1
{
    public partial class Boletin : MasterDetailPage
    {
        /// <summary>
        /// Students parsed from the "aluno" response and used as the menu ListView's ItemsSource;
        /// entries are only appended here, never removed.
        /// </summary>
        List<NomeAlunoFinan> AlunosListFinan = new List<NomeAlunoFinan>();
        /// <summary>
        /// Phase descriptions from the latest "boletim" response. They are the options of the
        /// btPrincipal action sheet, so the sheet lists no phases until a report has arrived.
        /// </summary>
        List<DescriFases> descriFases = new List<DescriFases>();
        /// <summary>
        /// One row per discipline of the report on screen. It is cleared at the start of every
        /// "boletim" parse and bound to the page's list.
        /// </summary>
        List<BolNot> NotList = new List<BolNot>();

        public Boletin()
        {
            // Must run first: the XAML-named elements used below (activ, layPriv, layoutBotoes,
            // txtRodape, list, btPrincipal) are only assigned by InitializeComponent.
            InitializeComponent();
            if (Device.OS == TargetPlatform.iOS)
            {
                activ.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            // Tapping the privacy layout pushes a Web page with the privacy policy address.
            var ClickPriv = new TapGestureRecognizer();
            ClickPriv.Tapped += async (sender, e) =>
            {
                Navigation.PushAsync(new Web("http://www.software-house.example/politica-privacidade/"));
            };
            layPriv.GestureRecognizers.Add(ClickPriv);

            if (Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            if (Device.OS == TargetPlatform.iOS)
            {
                layoutBotoes.Spacing = -5;
            }

            // The indexer throws KeyNotFoundException for an absent key, so the page needs all six
            // of these keys stored before it is built.
            var Escola = Application.Current.Properties["Escola"];
            var login = Application.Current.Properties["NomeAluno"];
            var Token = Application.Current.Properties["Token"];
            var Codigo = Application.Current.Properties["Codigo"];
            var Curso = Application.Current.Properties["Curso"];
            var Etapa = Application.Current.Properties["Etapa"];

            txtRodape.Text = login.ToString();
            // The page always opens on phase "1". The value is stored under "Fase" and read back,
            // so other readers of that key see the same phase.
            Application.Current.Properties["Fase"] = "1";
            var Fase1 = Application.Current.Properties["Fase"].ToString();

            // alunos and componentes are async void and not awaited, so both requests run
            // concurrently and the constructor returns before either finishes. The last argument
            // "1" tells the "boletim" branch to copy the first phase description onto btPrincipal.
            if (CrossConnectivity.Current.IsConnected) { alunos(Token.ToString(), Escola.ToString()); componentes(Token.ToString(), Fase1, Escola.ToString(), Etapa.ToString(), Curso.ToString(), Codigo.ToString(), "1"); }
            else { DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK"); }

            // Clears the selection on the report list, so no row stays highlighted after a tap.
            list.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null) return;
                ((ListView)sender).SelectedItem = null;
            };
   
            btPrincipal.Clicked += async (sender, e) =>
            {
                // The cancel button returns the string "Cancelar". Dismissing the sheet without a
                // choice returns null.
                var action = await DisplayActionSheet("Escolha a Fase", "Cancelar", null, descriFases.Select(descriFases => descriFases.Descricao).ToArray());

                if (action == null) return;

                    if (action != null)
                    {
                        if (action != "Cancelar")
                        {
                            // The chosen description is passed to Fase as botao. The "fase" branch
                            // looks it up among the phase descriptions to find the matching phase
                            // id before the report is reloaded.
                            if (CrossConnectivity.Current.IsConnected) { btPrincipal.Text = action; Fase(Token.ToString(), Escola.ToString(), Etapa.ToString(), Curso.ToString(), Codigo.ToString(), action); }
                            else { DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK"); }
                        }
                    }
            };
        }

        /// <summary>
        /// Requests the students for this token and school. All handling happens in the "aluno"
        /// branch of GetAsync.
        /// </summary>
        public async void alunos(string token, string escola)
        {
            await GetAsync("aluno", "", "https://api.school-service.example/SchoolServiceAPI/Aluno/Lista/json?token=" + token + "&escola=" + escola + "");
        }
        /// <summary>
        /// Shows the activity indicator while the report for one phase is fetched. botao "1" makes
        /// the "boletim" branch put the first phase description on btPrincipal; "0" leaves the
        /// button text alone.
        /// </summary>
        public async void componentes(string token, string fase, string escola, string etapa, string curso, string codigo, string botao)
        {
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;
            await GetAsync("boletim", botao, "https://api.school-service.example/SchoolServiceAPI/Aluno/Boletim?token=" + token + "&escola=" + escola + "&etapa=" + etapa + "&curso=" + curso + "&codigo=" + codigo + "&fase=" + fase + "");
            activ.IsRunning = false;
            ActivityIndicatorLayout.IsVisible = false;
        }
        /// <summary>
        /// Fetches the report without a fase parameter, only to read its phase list. The chosen
        /// description travels as botao, and the "fase" branch matches it.
        /// </summary>
        public async void Fase(string token, string escola, string etapa, string curso, string codigo, string botao)
        {
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;
            await GetAsync("fase", botao, "https://api.school-service.example/SchoolServiceAPI/Aluno/Boletim?token=" + token + "&escola=" + escola + "&etapa=" + etapa + "&curso=" + curso + "&codigo=" + codigo + "");
            activ.IsRunning = false;
            ActivityIndicatorLayout.IsVisible = false;
        }
        /// <summary>
        /// One request routine for all three responses, chosen by tipo. Any exception inside the
        /// try (network failure, non-success status, malformed JSON, a missing property key) ends
        /// in the catch below.
        /// </summary>
        public async Task<List<string>> GetAsync(string tipo, string botao, string endereco)
        {
            var repositories = new List<string>();
            try
            {
                var url = string.Format(endereco);

                var client = new HttpClient();
                var response = new HttpResponseMessage();
                client.DefaultRequestHeaders.Add("User-Agent", "Other");
                response = await client.GetAsync(url);
                var statuscode = response.StatusCode;
                // Throws HttpRequestException for a non-2xx status, which sends control to the
                // catch block before any parsing.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                if (tipo == "aluno")
                {
                    // The "aluno" response is a top-level JSON array with one object per student.
                    JArray o = JArray.Parse(content);
                    foreach (JToken root in o)
                    {
                        var nome = root.Value<string>("nome");
                        var codigo = root.Value<string>("codigo");
                        var fotoSTR = root.Value<string>("encryptURL");
                        // The photo address is built by appending the encryptURL value unchanged
                        // as a query parameter.
                        var foto = "http://api.school-service.example/SchoolServiceAPI/AlunoFoto/appFoto?encryptURL=" + fotoSTR + "";
                        var etapa = root.Value<string>("etapa");
                        var curso = root.Value<string>("curso");
                        var turma = root.Value<string>("turma");
                        var txtNomeCurso = root.Value<string>("nomeCurso");
                        var txtNomeTurma = root.Value<string>("nomeTurma");
                        AlunosListFinan.Add(new NomeAlunoFinan(nome, codigo, foto, etapa, curso, turma, txtNomeCurso, txtNomeTurma));
                    }

                    // ImageCell derives from TextCell, so the TextCell properties apply to it. The
                    // binding paths Name, Codigo and Image are properties of NomeAlunoFinan.
                    var cell = new DataTemplate(typeof(ImageCell));
                    cell.SetBinding(TextCell.TextProperty, "Name");
                    cell.SetBinding(TextCell.DetailProperty, "Codigo");
                    cell.SetValue(TextCell.TextColorProperty, Color.White);
                    cell.SetValue(TextCell.DetailColorProperty, Color.White);
                    cell.SetBinding(ImageCell.ImageSourceProperty, "Image");

                    // This local list is a new ListView for the side menu and hides the page's
                    // XAML list inside this branch.
                    var list = new ListView
                    {
                        ItemsSource = AlunosListFinan,
                        ItemTemplate = cell,
                        BackgroundColor = Color.FromHex("#3D1C27"),
                    };

                    // The "sair" image acts as the logout control. On WinPhone it is hidden, so no
                    // logout tap is available there.
                    var img1 = new Image() { Source = "sair", HorizontalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 15 };
                    if(Device.OS == TargetPlatform.WinPhone)
                    {
                        img1.IsVisible = false;
                    }
                    var layBottom = new StackLayout() { Spacing = 50 };
                    layBottom.Padding = new Thickness(10, 10, 10, 10);
                    layBottom.VerticalOptions = LayoutOptions.EndAndExpand;
                    layBottom.BackgroundColor = Color.FromHex("#3D1C27");
                    layBottom.Orientation = StackOrientation.Horizontal;
                    layBottom.Children.Add(img1);

                    // Each time this branch runs, the menu list and the logout bar are appended to
                    // Menu.
                    Menu.Children.Add(list);
                    Menu.Children.Add(layBottom);

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += async (sender, e) =>
                    {
                        // Logout clears every stored property, persists the empty set and stops
                        // the geolocator before navigating. Neither async call is awaited.
                        Application.Current.Properties.Clear();
                        Application.Current.SavePropertiesAsync();
                        CrossGeolocator.Current.StopListeningAsync();
                        try
                        {
                            // Inserting Login before the first page and then popping to root makes
                            // Login the new root and removes every page above it, this one
                            // included. Navigation exceptions are ignored.
                            this.Navigation.InsertPageBefore(new Login("0"), this.Navigation.NavigationStack.First());
                            await this.Navigation.PopToRootAsync(animated: true);
                        }
                        catch
                        { }
                    };
                    img1.GestureRecognizers.Add(tapGestureRecognizer);



                    // Selecting a student stores that student's fields under the keys the page
                    // reads elsewhere, then reloads that student's phase-1 report with botao "1"
                    // so btPrincipal shows the first phase again.
                    list.ItemSelected += async (sender, e) =>
                    {
                        if (e.SelectedItem == null) return;

                        var selectedValue = e.SelectedItem as NomeAlunoFinan;
                        Application.Current.Properties["NomeAluno"] = selectedValue.Name;
                        Application.Current.Properties["Codigo"] = selectedValue.Codigo;
                        Application.Current.Properties["Curso"] = selectedValue.Curso;
                        Application.Current.Properties["Etapa"] = selectedValue.Etapa;
                        Application.Current.Properties["Turma"] = selectedValue.Turma;
                        Application.Current.Properties["Foto"] = selectedValue.Image;
                        Application.Current.Properties["NomeCurso"] = selectedValue.NomeCurso;
                        Application.Current.Properties["NomeTurma"] = selectedValue.NomeTurma;


                        // Etapa, Curso and Codigo come straight from the selected item rather than
                        // being read back from Properties.
                        componentes(Application.Current.Properties["Token"].ToString(), "1", Application.Current.Properties["Escola"].ToString(), selectedValue.Etapa.ToString(), selectedValue.Curso.ToString(), selectedValue.Codigo.ToString(), "1");

                        // IsPresented = false closes the side menu after the switch.
                        this.OnAppearing();
                        IsPresented = false;
                        txtRodape.Text = selectedValue.Name;
                        ((ListView)sender).SelectedItem = null;
                    };


                    // For an empty array, o.First is null, so ?. yields null and the check is
                    // skipped. Only the exact string "False" counts as an invalid token.
                    if (o.First?.Value<string>("tokenValido") == "False")
                    {
                        // With accept set to null only the "OK" button is shown, and it returns
                        // false, so the else branch clears the session and returns to a fresh
                        // Login root.
                        if (await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK")) { }
                        else
                        {
                            Application.Current.Properties.Clear();
                            this.Navigation.InsertPageBefore(new Login("0"), this.Navigation.NavigationStack.First());
                            this.Navigation.PopToRootAsync(animated: true);
                        }
                    }
                }
                // The "fase" response is a single JSON object, wrapped in brackets so JArray.Parse
                // accepts it. Each phase whose descricao equals botao starts componentes with that
                // phase id and botao "0", because the caller has already set the button text. With
                // no match, nothing is reloaded.
                if (tipo == "fase")
                {
                    JArray o = JArray.Parse("[" + content + "]");
                    foreach (var item in o)
                    {
                        // The phase buttons are removed here and rebuilt when the triggered
                        // "boletim" response is parsed.
                        layoutBotoes.Children.Clear();
                        var fases = item["fases"];
                        var tokenValidoSTR = item.Value<string>("tokenValido");
                        foreach (var fase in fases)
                        {
                            var faseTXT = fase.Value<string>("descricao");
                            var faseID = fase.Value<string>("fase");
                            if (botao == faseTXT)
                            {
                                componentes(Application.Current.Properties["Token"].ToString(), faseID, Application.Current.Properties["Escola"].ToString(), Application.Current.Properties["Etapa"].ToString(), Application.Current.Properties["Curso"].ToString(), Application.Current.Properties["Codigo"].ToString(), "0");
                            }
                        }
                    }
                }

                // Rebuilds the whole report: header row, phase buttons, description list and grade
                // rows. Each of these is cleared first, so repeated loads do not stack up.
                if (tipo == "boletim")
                {
                    JArray o = JArray.Parse("[" + content + "]");
                    // aux is declared outside the loops, so only the first phase of the whole
                    // response can set btPrincipal's text, and only when botao is "1".
                    int aux = 0;
                    cabecalho.Children.Clear();
                    NotList.Clear();

                    // The fixed 150-wide "Disciplina" label is the first header column. The
                    // per-component columns added below sit to its right.
                    var disciplinaBOLL = new Label { Text = "Disciplina" };
                    disciplinaBOLL.HorizontalOptions = LayoutOptions.StartAndExpand;
                    disciplinaBOLL.WidthRequest = 150f;
                    disciplinaBOLL.VerticalOptions = LayoutOptions.Center;
                    disciplinaBOLL.TextColor = Color.Black;
                    disciplinaBOLL.FontSize = 11;

                    cabecalho.Children.Add(disciplinaBOLL);
                    if (Device.OS == TargetPlatform.WinPhone) { disciplinaBOLL.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)); }

                    foreach (var item in o)
                    {
                        layoutBotoes.Children.Clear();
                        var fases = item["fases"];
                        var tokenValidoSTR = item.Value<string>("tokenValido");
                        // Cleared for each item, so descriFases ends up holding the phases of the
                        // last element. With the bracket-wrapped single object, that is the only
                        // element.
                        descriFases.Clear();
                        foreach (var fase in fases)
                        {
                            var faseTXT = fase.Value<string>("descricao");
                            var faseID = fase.Value<string>("fase");
                            descriFases.Add(new DescriFases(faseTXT));
                            if (aux == 0)
                            { 
                                if (botao == "1")
                                {
                                    btPrincipal.Text = faseTXT;
                                }
                                aux++;
                            }
                            // CommandParameter carries the phase id that Botoes_Clicked sends to
                            // componentes. Text carries the description shown on btPrincipal.
                            var listfase = new Button { CommandParameter = faseID, Text = faseTXT, BackgroundColor = Color.FromHex("#542837"), FontSize = 12, TextColor = Color.White, BorderColor = Color.FromHex("#754C5A"), BorderWidth = 1 };
                            if (Device.OS != TargetPlatform.WinPhone)
                            {
                                listfase.HeightRequest = 30;
                            }
                            else
                            {
                                listfase.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                                btPrincipal.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                                layoutBotoes.Spacing = -22;
                            }
                            listfase.Clicked += Botoes_Clicked;
                            layoutBotoes.Children.Add(listfase);
                        }
                        var disciplinas = item["componentes"];
                        // The first entry of componentes gets no header cell, because the
                        // "Disciplina" label stands in that position. Example: three entries give
                        // "Disciplina" plus two 38-wide columns.
                        int contComponente = 0;
                        foreach (var componente in disciplinas)
                        {
                            if (contComponente != 0)
                            {
                                var stackCab = new StackLayout();
                                stackCab.HorizontalOptions = LayoutOptions.EndAndExpand;
                                stackCab.Spacing = 0;
                                stackCab.WidthRequest = 38;
                                stackCab.Padding = new Thickness(5, 5, 5, 5);

                                var disciplinaLabelCab = new Label { Text = componente.Value<string>("componente") };
                                disciplinaLabelCab.HorizontalOptions = LayoutOptions.Center;
                                disciplinaLabelCab.VerticalOptions = LayoutOptions.Center;
                                disciplinaLabelCab.TextColor = Color.Black;
                                disciplinaLabelCab.FontSize = 11;

                                if (Device.OS == TargetPlatform.WinPhone) { disciplinaLabelCab.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)); }

                                stackCab.Children.Add(disciplinaLabelCab);

                                cabecalho.Children.Add(stackCab);
                            }
                            contComponente++;
                        }
                    }
                        // A second pass over the same array builds one BolNot per entry of
                        // disciplinas.
                        foreach (var item in o)
                        {
                            var valores = item["disciplinas"];
                            foreach (var BOL in valores)
                            {
                                // Up to seven grades are copied in array order, and any entries
                                // past the seventh are not shown. An empty string becomes "-",
                                // while missing positions stay "". Example: valores ["8.0", ""]
                                // gives Not1 "8.0", Not2 "-" and Not3 through Not7 "".
                                int qtdeNotas = 0;
                                string not1 = "";
                                string not2 = "";
                                string not3 = "";
                                string not4 = "";
                                string not5 = "";
                                string not6 = "";
                                string not7 = "";
                                string descricao = BOL.Value<string>("descricao");

                                var not = BOL["valores"];
                                foreach (var Nota in not)
                                {
                                    qtdeNotas++;
                                }

                                if (0 < qtdeNotas)
                                {
                                    if (not[0].Value<string>("valor") == "")
                                    {
                                        not1 = "-";
                                    }
                                    else
                                    {
                                        not1 = not[0].Value<string>("valor");
                                    }
                                }
                                if (1 < qtdeNotas)
                                {
                                    if (not[1].Value<string>("valor") == "")
                                    {
                                        not2 = "-";
                                    }
                                    else
                                    {
                                        not2 = not[1].Value<string>("valor");
                                    }
                                }
                                if (2 < qtdeNotas)
                                {
                                    if (not[2].Value<string>("valor") == "")
                                    {
                                        not3 = "-";
                                    }
                                    else
                                    {
                                        not3 = not[2].Value<string>("valor");
                                    }
                                }
                                if (3 < qtdeNotas)
                                {
                                    if (not[3].Value<string>("valor") == "")
                                    {
                                        not4 = "-";
                                    }
                                    else
                                    {
                                        not4 = not[3].Value<string>("valor");
                                    }
                                }
                                if (4 < qtdeNotas)
                                {
                                    if (not[4].Value<string>("valor") == "")
                                    {
                                        not5 = "-";
                                    }
                                    else
                                    {
                                        not5 = not[4].Value<string>("valor");
                                    }
                                }
                                if (5 < qtdeNotas)
                                {
                                    if (not[5].Value<string>("valor") == "")
                                    {
                                        not6 = "-";
                                    }
                                    else
                                    {
                                        not6 = not[5].Value<string>("valor");
                                    }
                                }
                                if (6 < qtdeNotas)
                                {
                                    if (not[6].Value<string>("valor") == "")
                                    {
                                        not7 = "-";
                                    }
                                    else
                                    {
                                        not7 = not[6].Value<string>("valor");
                                    }
                                }
                                NotList.Add(new BolNot(descricao, not1, not2, not3, not4, not5, not6, not7));
                            }
                            // With no disciplines, one blank row is added, so the list still
                            // renders a row instead of being empty.
                            if(NotList.Count == 0)
                            {
                                NotList.Add(new BolNot("", "", "", "", "", "", "", ""));
                            }
                            // Rows are rendered with the bolLayout template. HasUnevenRows lets
                            // each row take its own height.
                            this.BindingContext = NotList;
                            list.ItemsSource = NotList;

                            list.HasUnevenRows = true;
                            list.VerticalOptions = LayoutOptions.FillAndExpand;
                            list.ItemTemplate = new DataTemplate(typeof(bolLayout));
                        }
                        // In this branch the token check happens only on WinPhone. After "OK", the
                        // session is cleared and the top page of the navigation stack is removed.
                        // On an empty array, o[0] throws and lands in the catch.
                        if (Device.OS == TargetPlatform.WinPhone && o[0].Value<string>("tokenValido") == "False")
                    {
                        if (await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK")) { }
                        else
                        {
                            Application.Current.Properties.Clear();
                            int cont = this.Navigation.NavigationStack.Count();
                            this.Navigation.RemovePage(this.Navigation.NavigationStack[cont - 1]);
                        }
                    }
                }
            }
            catch
            {
                // Neither the alert nor the pop to root is awaited; the method returns right after
                // starting them.
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
                this.Navigation.PopToRootAsync();
            }
            return repositories;
        }

        /// <summary>
        /// Stores the tapped button's phase id under "Fase" and reloads with botao "0".
        /// btPrincipal's text is set here instead, from the button's own text.
        /// </summary>
        private void Botoes_Clicked(object sender, EventArgs e)
        {
            var param = ((Button)sender).CommandParameter;
            var text = ((Button)sender).Text;
            Application.Current.Properties["Fase"] = param;
            componentes(Application.Current.Properties["Token"].ToString(), param.ToString(), Application.Current.Properties["Escola"].ToString(), Application.Current.Properties["Etapa"].ToString(), Application.Current.Properties["Curso"].ToString(), Application.Current.Properties["Codigo"].ToString(), "0");
            btPrincipal.Text = text.ToString();
        }

        /// <summary>
        /// One phase description, kept only so the action sheet can list phases by Descricao.
        /// </summary>
        public class DescriFases
        {
            public DescriFases(string descricao)
            {
                Descricao = descricao;
            }

            public string Descricao { get; private set; }
        }

        /// <summary>
        /// One student from the "aluno" response. Its property names are the binding paths of the
        /// menu cell, and its values are copied into Properties when the student is selected.
        /// </summary>
        public class NomeAlunoFinan
        {
            public NomeAlunoFinan(string name, string codigo, string image, string etapa, string curso, string turma, string nomeCurso, string nomeTurma)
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

        /// <summary>
        /// One report row: a discipline description plus up to seven grade strings, Not1 to Not7,
        /// in the order of that discipline's valores array. Unused positions hold "".
        /// </summary>
        public class BolNot
        {
            private string descricao;
            private string not1;
            private string not2;
            private string not3;
            private string not4;
            private string not5;
            private string not6;
            private string not7;

            public BolNot(string descricao, string not1, string not2, string not3, string not4, string not5, string not6, string not7)
            {
                Descricao = descricao;
                Not1 = not1;
                Not2 = not2;
                Not3 = not3;
                Not4 = not4;
                Not5 = not5;
                Not6 = not6;
                Not7 = not7;
            }

            public string Descricao { get { return descricao; } set { descricao = value; } }
            public string Not1 { get { return not1; } set { not1 = value; } }
            public string Not2 { get { return not2; } set { not2 = value; } }
            public string Not3 { get { return not3; } set { not3 = value; } }
            public string Not4 { get { return not4; } set { not4 = value; } }
            public string Not5 { get { return not5; } set { not5 = value; } }
            public string Not6 { get { return not6; } set { not6 = value; } }
            public string Not7 { get { return not7; } set { not7 = value; } }

        }
    }
}
