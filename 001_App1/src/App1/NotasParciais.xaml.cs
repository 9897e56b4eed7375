/*
 * Shows a student's partial grades for one grading phase and lets the user switch phase or
 * student. The constructor reads the session values (token, school, stage, course, student code)
 * from Application.Current.Properties, starts the phase and student requests, and wires the tap,
 * click and selection handlers. Both requests go through GetAsync, which downloads JSON and,
 * depending on its tipo tag, either fills the side menu with students or rebuilds the phase
 * buttons, descriFases and the discipline list. Phase and student changes call fases again with
 * the session values. The fetch methods are async void, so callers do not wait for them and
 * requests can overlap.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace App1
{
    public partial class NotasParciais : MasterDetailPage
    {
        /// <summary>
        /// Students returned by the "aluno" request. This list is the ItemsSource of the side-menu
        /// ListView, and GetAsync only adds to it.
        /// </summary>
        List<NomeAlunoFinan> AlunosListFinan = new List<NomeAlunoFinan>();
        /// <summary>
        /// Discipline rows for the phase currently shown. GetAsync clears and refills this list on
        /// each "Fase" response, then assigns it to the page ListView.
        /// </summary>
        List<DisciplinasNot> DisciplinasListNot = new List<DisciplinasNot>();
        /// <summary>
        /// Description and code pairs for the current phase set. The action sheet on btPrincipal
        /// shows the descriptions and maps the chosen text back to a phase code.
        /// </summary>
        List<DescriFases> descriFases = new List<DescriFases>();

        public NotasParciais()
        {
            {
                InitializeComponent();
                // On Windows, the activity indicator is stretched across the width.
                if (Device.OS == TargetPlatform.Windows)
                {
                    activ.HorizontalOptions = LayoutOptions.FillAndExpand;
                }


                // Tapping the privacy layout opens the policy in a Web page.
                var TapGestureRecognizer = new TapGestureRecognizer();
                TapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    await Navigation.PushAsync(new Web("http://empresa.example/politica-privacidade/"));
                };
                layPriv.GestureRecognizers.Add(TapGestureRecognizer);

                if (Device.OS == TargetPlatform.Android)
                {
                    NavigationPage.SetHasBackButton(this, false);

                }

               // Gives the tutorial OK button a fixed width on every platform except WinPhone.
               if (Device.OS != TargetPlatform.WinPhone)
                {
                    tutOk.WidthRequest = 50;
                }

                if (Device.OS == TargetPlatform.Windows)
                {
                    tutOk.IsVisible = false;
                    // On Windows, the tutorial overlay is hidden one second after construction and
                    // its OK button is hidden immediately. Returning false makes the timer fire
                    // only once.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        LaytutNot.IsVisible = false;
                        
                        return false; //retorne true se quiser repetir.
                    });
                }

                // These keys must already be in Properties. The indexer throws on a missing key,
                // and the ToString calls below throw on null values.
                var Escola = Application.Current.Properties["Escola"];
                var t = Application.Current.Properties["NomeAluno"];
                var Token = Application.Current.Properties["Token"];
                var Codigo = Application.Current.Properties["Codigo"];
                var Curso = Application.Current.Properties["Curso"];
                var Etapa = Application.Current.Properties["Etapa"];
                // Each page load starts on phase "1". The same value is passed to fases just
                // below.
                Application.Current.Properties["Fase"] = "1";
                var fase = Application.Current.Properties["Fase"].ToString();

                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    // The last argument "1" tells GetAsync to put the first returned phase
                    // description into btPrincipal.
                    fases(Token.ToString(), Escola.ToString(), Etapa.ToString(), Curso.ToString(), Codigo.ToString(), fase, "1");
                    alunos(Token.ToString(), Escola.ToString());
                }
                else
                {
                    DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                }

                // A tutNot value of "0" shows the tutorial overlay. A value of 1 hides it.
                // ToString makes the stored int 0 and the string "0" compare the same. On the
                // first run, the key is created as 0 and the overlay keeps its default visibility.
                if (Application.Current.Properties.ContainsKey("tutNot"))
                {
                    if (Application.Current.Properties["tutNot"].ToString() == "0")
                    {
                        LaytutNot.IsVisible = true;
                    }
                    else
                    {
                        LaytutNot.IsVisible = false;
                    }
                }
                else
                {
                    Application.Current.Properties["tutNot"] = 0;
                    Application.Current.SavePropertiesAsync();
                }

                var imgCheckTap = new TapGestureRecognizer();
                // The check image toggles tutNot between 0 and 1 and persists it, so the choice
                // applies on the next visit. The icon changes to match.
                imgCheckTap.Tapped += async (sender, e) =>
                {
                    if (Application.Current.Properties["tutNot"].ToString() == "0")
                    {
                        imgCheck.Source = "checado.png";
                        Application.Current.Properties["tutNot"] = 1;
                        await Application.Current.SavePropertiesAsync();
                    }
                    else
                    {
                        imgCheck.Source = "checadoN.png";
                        Application.Current.Properties["tutNot"] = 0;
                        await Application.Current.SavePropertiesAsync();
                    }
                };
                imgCheck.GestureRecognizers.Add(imgCheckTap);

                // The OK button hides the overlay only for this visit. It does not change tutNot.
                tutOk.Clicked += async (sender, e) =>
                {
                    LaytutNot.IsVisible = false;

                };




                txtRodape.Text = t.ToString();

                #region btFase

                btPrincipal.Clicked += async (sender, e) =>
                {
                    // DisplayActionSheet returns the cancel text "Cancelar" when Cancel is
                    // pressed, and null when the sheet is dismissed some other way. Both cases are
                    // handled below.
                    var result = await DisplayActionSheet("Escolha a Fase", "Cancelar", null, descriFases.Select(descriFases => descriFases.Descricao).ToArray());
                    if (result == null)
                    {
                        return;
                    }
                    if (result != null)
                    {
                        string id = "";
                        // Finds the phase code for the chosen description. If two phases share a
                        // description, the last match wins.
                        foreach(DescriFases des in descriFases)
                        {
                            if(des.Descricao == result)
                            {
                                id = des.Fase;
                                Application.Current.Properties["Fase"] = des.Fase;

                            }
                        }


                        if (result != "Cancelar")
                        {
                            btPrincipal.Text = result;
                            // Passing "0" keeps the chosen description in btPrincipal, instead of
                            // overwriting it with the first phase.
                            fases(Token.ToString(), Escola.ToString(), Etapa.ToString(), Curso.ToString(), Codigo.ToString(), id, "0");
                        }
                    }
                };

                #endregion

                // Rows whose Notas is empty are message or placeholder rows, so tapping one shows
                // an alert instead of opening the detail page. Real grade rows always have a
                // non-empty Notas, because GetAsync turns blank grades into "-".
                list.ItemSelected += async (sender, e) =>
                {

                    var item = e.SelectedItem as DisciplinasNot;

                    // Checked before item is used. A null selection also arrives when the handler
                    // clears SelectedItem below.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }

                    var Position = item.Position;


                    if (item.Notas == "")
                    {
                        DisplayAlert("", "Não existem informações para esta fase", "OK");
                    }
                    else
                    {
                        try
                        {
                            // Position is the row's index in the discipline array of the response.
                            // NotasDetalhadas receives it together with the discipline name.
                            await Navigation.PushAsync(new NotasDetalhadas(Position, item.Descricao));
                        }
                        catch { };
                    }
                    ((ListView)sender).SelectedItem = null;
                };


                
                // Animation sequence: the detail image is scaled to 0 at once, the hand animation
                // runs after 4 seconds, and the detail image grows back after 7 seconds. Each
                // timer fires once.
                ntDetalhadas();
               Device.StartTimer(TimeSpan.FromSeconds(4), () =>
                {
                    arrasteMao();
                   
                    return false; //retorne true se quiser repetir.
                });

                Device.StartTimer(TimeSpan.FromSeconds(7), () =>
                {
                    imgNotasDetalhadas();
                  
                    return false; //retorne true se quiser repetir.
                });
            }
        }


public async void ntDetalhadas()
{
    await imgcelDetalhadas.ScaleTo(0);
}

public async void arrasteMao()
{
    // Moves the hand 100 right and 100 up over 2000 ms. Then it shrinks to half size in 200 ms and
    // returns to full size in 100 ms, like a tap.
    await imgMao.TranslateTo(100, -100, 2000);
    await imgMao.ScaleTo(.5, 200);
    await imgMao.ScaleTo(1, 100);
 
}

public async void imgNotasDetalhadas()
{
    // Restores the detail image to full size over 300 ms, reversing ntDetalhadas.
    await imgcelDetalhadas.ScaleTo(1, 300);
}



        /// <summary>
        /// The student list request. The "aluno" tag makes GetAsync parse the body as a JSON array
        /// and build the side menu.
        /// </summary>
        public async void alunos(string token, string escola)
        {
            await GetAsync("aluno", "", $"https://api.escola.example/EscolaAPI/Aluno/Lista/json?token={token}&escola=" + escola);
        }


        /// <summary>
        /// Loads the grades for one phase. botao is passed through to GetAsync: "1" sets
        /// btPrincipal to the first phase description, and any other value leaves it unchanged. The
        /// indicator is hidden again after the request, whether it succeeded or failed.
        /// </summary>
        public async void fases(string token, string colegio, string etapa, string curso, string codigo, string fase, string botao)
        {
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;
            try
            {
                await GetAsync("Fase", botao, $"https://api.escola.example/EscolaAPI/Aluno/NotasParciais?token={token}&escola="
                + colegio + "&etapa=" + etapa+ "&curso=" + curso + "&codigo=" + codigo + "&fase=" + fase);
            }
            catch { }

            activ.IsRunning = false;
            ActivityIndicatorLayout.IsVisible = false;
        }


        /// <summary>
        /// Downloads endereco and applies the result to the page according to tipo: "aluno",
        /// "fasebt" or "Fase". The returned list is never filled; the results go into the page's
        /// lists and controls. Any exception in download, parsing or UI building shows an error
        /// alert and pops to the root page.
        /// </summary>
        public async Task<List<string>> GetAsync(string tipo, string botao, string endereco)
        {
            List<string> repositories = new List<string>();

            try
            {
                var uri = string.Format(endereco);
                // A new HttpClient is created for each call. The response body is read without
                // checking the status code, so an error body ends up in the JSON parser.
                HttpClient client = new HttpClient();
                var response = new HttpResponseMessage();
                client.DefaultRequestHeaders.Add("User-Agent", "Other");

                string conteudo = await (await client.GetAsync(uri)).Content.ReadAsStringAsync();
                var conteudo1 = conteudo;

                // Grade responses are one JSON object, so they are wrapped in brackets to parse as
                // a one-element array. For example, {"fases":[...]} becomes [{"fases":[...]}]. The
                // student response is already an array.
                if (tipo != "aluno")
                {
                    conteudo1 = "[" + conteudo + "]";
                }
                var json = JArray.Parse(conteudo1);

                int cont = 0;

                if (tipo == "aluno")
                {

                    foreach (var an in json)
                    {

                        string NomeCompleto = an.Value<string>("nome");
                        string Codigo = an.Value<string>("codigo");
                        // The photo address is the photo endpoint plus the record's encryptURL
                        // value. It is shown as the ImageCell image.
                        String EncryptUrl = "http://api.escola.example/EscolaAPI/AlunoFoto/appFoto?encryptURL=" + an.Value<string>("encryptURL");
                        string Etapa = an.Value<string>("etapa");
                        string Curso = an.Value<string>("curso");
                        string Turma = an.Value<string>("turma");
                        string nomeCurso = an.Value<string>("nomeCurso");
                        string nomeTurma = an.Value<string>("nomeTurma");


                        AlunosListFinan.Add(new
                          NomeAlunoFinan(NomeCompleto,
                          Codigo,
                          EncryptUrl,
                          Etapa,
                          Curso,
                          Turma,
                          nomeCurso,
                          nomeTurma));

                    }

                    // ImageCell derives from TextCell, so TextCell properties can be bound on it.
                    // Name, Codigo and Image must match the NomeAlunoFinan property names.
                    var templateFin = new DataTemplate(typeof(ImageCell));
                    templateFin.SetBinding(TextCell.TextProperty, "Name");
                    templateFin.SetBinding(TextCell.DetailProperty, "Codigo");
                    templateFin.SetValue(TextCell.TextColorProperty, Color.White);
                    templateFin.SetValue(TextCell.DetailColorProperty, Color.White);
                    templateFin.SetBinding(ImageCell.ImageSourceProperty, "Image");

                    var listFin = new ListView
                    {
                        ItemsSource = AlunosListFinan,
                        ItemTemplate = templateFin,
                        BackgroundColor = Color.FromHex("#3C4250")
                    };

                    var imgSair = new Image
                    {
                        Source = "sair",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = 15
                    };


                    var layRodape = new StackLayout
                    {
                        Padding = new Thickness(10, 10, 10, 10),
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Color.FromHex("#3C4250"),
                        Spacing = 50,
                        Orientation = StackOrientation.Horizontal,
                        Children = { imgSair }
                    };

                    Menu.Children.Add(listFin);
                    Menu.Children.Add(layRodape);

                    var layoutRodapeQuadros = new TapGestureRecognizer();
                    // Logout: clears and saves the session properties and stops geolocation. It
                    // then inserts a Login page below the current root and pops to root, so Login
                    // becomes the only page.
                    layoutRodapeQuadros.Tapped += async (sender, e) =>
                    {
                        Application.Current.Properties.Clear();
                        Application.Current.SavePropertiesAsync();
                        CrossGeolocator.Current.StopListeningAsync();
                        try
                        {
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            await Navigation.PopToRootAsync(true);
                        }
                        catch { };
                    };
                    imgSair.GestureRecognizers.Add(layoutRodapeQuadros);



                    listFin.ItemSelected += async (sender, e) =>
                    {
                        if (e.SelectedItem == null)
                        {
                            return;
                        }

                        var item = e.SelectedItem as NomeAlunoFinan;


                        // Replaces the session with the chosen student's data. Later phase reloads
                        // read the student from these properties.
                        Application.Current.Properties["NomeAluno"] = item.Name;
                        Application.Current.Properties["Codigo"] = item.Codigo;
                        Application.Current.Properties["Curso"] = item.Curso;
                        Application.Current.Properties["Etapa"] = item.Etapa;
                        Application.Current.Properties["Turma"] = item.Turma;
                        Application.Current.Properties["Foto"] = item.Image;
                        Application.Current.Properties["NomeCurso"] = item.NomeCurso;
                        Application.Current.Properties["NomeTurma"] = item.NomeTurma;
                        Application.Current.Properties["Fase"] = "1";

                        // Reloads phase 1 for the new student with botao "1", so btPrincipal shows
                        // that student's first phase description.
                        fases(Application.Current.Properties["Token"].ToString(),
                            Application.Current.Properties["Escola"].ToString(),
                            Application.Current.Properties["Etapa"].ToString(),
                            Application.Current.Properties["Curso"].ToString(),
                            Application.Current.Properties["Codigo"].ToString(),
                            "1", "1");


                        base.OnAppearing();
                        // Closes the side menu after a student is chosen.
                        IsPresented = false;

                        txtRodape.Text = item.Name;

                        ((ListView)sender).SelectedItem = null;
                    };


                    // Only the first record's tokenValido is checked. The alert has only a cancel
                    // button, so answer is false once OK is pressed. The session is then cleared
                    // and the user is sent back to Login.
                    if (json.First?.Value<string>("tokenValido") == "False")
                    {

                        bool answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                        if (answer) { }
                        else
                        {
                            Application.Current.Properties.Clear();
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            Navigation.PopToRootAsync(true);

                        }
                    }
                }
                if (tipo == "fasebt")
                {
                    // conteudo still holds the raw body, so wrapping it again gives the same
                    // one-element array as json.
                    conteudo = "[" + conteudo + "]";
                    json = JArray.Parse(conteudo);
                    foreach (var an in json)
                    {

                        layoutBotoes.Children.Clear();

                        var fasesJson = an["fases"];

                        string tokenValido = an.Value<string>("tokenValido");

                        foreach (var b in fasesJson)
                        {
                            string Descricao = b.Value<string>("descricao");
                            string Fase = b.Value<string>("fase");

                            // Reloads the grades for the phase whose description equals botao,
                            // using the phase code from the response.
                            if (botao == Descricao)
                            {
                                fases(Application.Current.Properties["Token"].ToString(),
                                Application.Current.Properties["Escola"].ToString(),
                                Application.Current.Properties["Etapa"].ToString(),
                                Application.Current.Properties["Curso"].ToString(),
                                Application.Current.Properties["Codigo"].ToString(),
                                Fase, "0");
                            }
                        }
                    }

                   
                }
                if (tipo == "Fase")
                {
                    // The phase buttons and descriFases are rebuilt from scratch on each response,
                    // so they always reflect the latest phase set.
                    layoutBotoes.Children.Clear();

                    foreach (var an in json)
                    {
                        var fases = an["fases"];
                        descriFases.Clear();
                        foreach (var b in fases)
                        {
                            string Descricao = b.Value<string>("descricao");
                            string Fase = b.Value<string>("fase");


                            descriFases.Add(new DescriFases(Descricao, Fase));

                            // cont is used only to spot the first phase. Its description becomes
                            // the btPrincipal label when botao is "1", that is, on the first load
                            // or after a student change.
                            if (cont == 0)
                            {
                                if (botao == "1")
                                {
                                    btPrincipal.Text = Descricao;
                                }
                                cont = cont + 1;
                            }

                            // The phase code is stored in CommandParameter, so Botoes_Clicked can
                            // reload that phase without looking it up.
                            var btn = new Button { CommandParameter = Fase, Text = Descricao, BackgroundColor = Color.FromHex("#565E71"), FontSize = 12, TextColor = Color.White, BorderColor = Color.FromHex("#355D90"), BorderWidth = 1 };

                            if (Device.OS != TargetPlatform.WinPhone)
                            {
                                btn.HeightRequest = 30;
                            }
                            else
                            {
                                // On WinPhone, named font sizes are used and the button row
                                // spacing becomes -22. These values are set again for each button,
                                // with the same result each time.
                                notasText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                                disciplinaText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                                btn.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                                btPrincipal.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                                layoutBotoes.Spacing = -22;
                            }

                            btn.Clicked += new EventHandler(Botoes_Clicked);

                            layoutBotoes.Children.Add(btn);
                        }




                        DisciplinasListNot.Clear();
                        // If there are no phases, the response's mensagem is shown as a single row
                        // with empty Notas, so tapping it shows the no-information alert.
                        if (fases.HasValues)
                        {
                            DisciplinasListNot.Clear();
                            var disciplina = an["disciplinas"];
                            int Position = 0;
                            foreach (var c in disciplina)
                            {
                                string Descricao1 = c.Value<string>("descricao");
                                string Notas1 = c.Value<string>("nota");
                                

                                if (Notas1 == "")
                                {
                                    // Blank grades are shown as "-". This also keeps the row
                                    // navigable, because only an empty Notas blocks opening the
                                    // details.
                                    Notas1 = "-";
                                }
                                DisciplinasListNot.Add(new DisciplinasNot(Descricao1, Notas1, Position));
                                Position++;
                            }
                        }
                        else
                        {
                            DisciplinasListNot.Add(new DisciplinasNot(an.Value<string>("mensagem"), "", 0));
                        }


                        // Placeholder row for a response that has phases but no disciplines.
                        if (DisciplinasListNot.Count == 0)
                        {
                            DisciplinasListNot.Add(new DisciplinasNot("Não existem informações para esta fase", "", 0));
                        }

                        BindingContext = DisciplinasListNot;
                        list.ItemsSource = DisciplinasListNot;
                        list.VerticalOptions = LayoutOptions.FillAndExpand;
                        // Each row is drawn with the notasParciaisLayout cell.
                        list.ItemTemplate = new DataTemplate(typeof(notasParciaisLayout));

                    }

                    

                    // On WinPhone, an invalid token removes the top page from the navigation stack
                    // once the alert is dismissed with OK.
                    if (Device.OS == TargetPlatform.WinPhone && json[0].Value<string>("tokenValido") == "False")
                    {
                        bool answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");

                        if (!answer)
                        {

                            Application.Current.Properties.Clear();
                            var page = Navigation.NavigationStack.Count();
                            var pagina = Navigation.NavigationStack[page - 1];
                            Navigation.RemovePage(pagina);
                        }
                    }
                }
            }
            catch
            {
                // This alert is not awaited, so popping to root starts while it is still showing.
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
                Navigation.PopToRootAsync();
            }


            return repositories;
        }

        /// <summary>
        /// Handles a tap on a phase button created in GetAsync. The phase code is stored in Fase,
        /// then the phase is reloaded with botao "0", so the tapped text set below is not
        /// overwritten. The button row is hidden afterwards.
        /// </summary>
        void Botoes_Clicked(object sender, System.EventArgs e)
        {
            var Fase = ((Button)sender).CommandParameter;
            var clickedBotao = ((Button)sender).Text;
            Application.Current.Properties["Fase"] = Fase;

            fases(Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Escola"].ToString(),
                Application.Current.Properties["Etapa"].ToString(), Application.Current.Properties["Curso"].ToString(),
                Application.Current.Properties["Codigo"].ToString(), Fase.ToString(), "0");
            btPrincipal.Text = clickedBotao.ToString();
            layoutBotoes.IsVisible = false;
        }

        /// <summary>
        /// One student entry in the side menu. Image holds the photo address, and the other values
        /// are copied into Properties when the student is chosen.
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
        /// One discipline row. Notas is "" only for message or placeholder rows, and Position is
        /// the row's index in the response.
        /// </summary>
        public class DisciplinasNot
        {
            public DisciplinasNot(string descricao, string notas, int position)
            {
                Descricao = descricao;
                Notas = notas;
                Position = position;
            }

            public string Descricao { get; private set; }
            public string Notas { get; private set; }
            public int Position { get; private set; }
        }

        /// <summary>
        /// Pairs a phase description with its code, so a chosen description can be turned back into
        /// the code to request.
        /// </summary>
        public class DescriFases
        {
            public DescriFases(string descricao, string fase)
            {
                Descricao = descricao;
                Fase = fase;
            }

            public string Descricao { get; private set; }
            public string Fase { get; private set; }
        }
    }
}
