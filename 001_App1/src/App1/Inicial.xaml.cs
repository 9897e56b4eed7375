/*
 * Builds the main master-detail screen for a logged-in user. On construction it plays a first-run
 * swipe tutorial, wires tap handlers that open feature pages, and starts requests for the student
 * list and the notification counts. Most shared state lives in Application.Current.Properties: the
 * handlers and timers read keys such as Token, Codigo, NomeAluno and Foto, and those keys are
 * rewritten whenever a student is chosen. GetAsync fetches and dispatches, while the small
 * wrappers alunos, acesso, notificacoes and notificacoesCare build a URL and pass a tipo string
 * that selects how the JSON reply updates the screen. Recurring timers refresh the header and
 * re-run acesso when the stored code changes, and GetFinanc handles the separate finance request
 * and pushes the finance page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    public partial class Inicial : MasterDetailPage
    {
        /// <summary>
        /// Row model for the side-menu student list. The DataTemplate built in GetAsync binds to
        /// Name, Codigo and Image by their string names, so renaming these properties breaks the
        /// bindings without a compile error. Values can be set only through the constructor.
        /// </summary>
        public class NomeAlunoInicial
        {
            /// <summary>
            /// Arguments map one-to-one to the properties in the same order. The caller in GetAsync
            /// passes image as an already-built photo URL, not the raw JSON value.
            /// </summary>
            public NomeAlunoInicial(string name, string codigo, string image, string etapa, string curso, string turma, string nomeCurso, string nomeTurma)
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
        /// Pairs a total with an unread count. Both are set only by the constructor, and its second
        /// parameter feeds naoLidas.
        /// </summary>
        public class Notif
        {
            public int total { get; private set; }
            public int naoLidas { get; private set; }
            public Notif(int total, int naolidas)
            {
                this.total = total;
                naoLidas = naolidas;
            }
        }

        /// <summary>
        /// Source of the side-menu ListView. The "aluno" branch of GetAsync clears and refills it,
        /// and assigns this same instance as ItemsSource.
        /// </summary>
        List<NomeAlunoInicial> AlunosListInicial = new List<NomeAlunoInicial>();
        /// <summary>
        /// Reused by GetFinanc on every finance request. It is cleared, refilled with the open
        /// entries, and then the same instance is handed to the Financeiro page.
        /// </summary>
        List<Financeiro.FinanceiroList> ListFinanceiroIni = new List<Financeiro.FinanceiroList>();
        List<Notif> qtdNotf = new List<Notif>();
        /// <summary>
        /// Offline mark for GetAsync, which holds it at 0 or 1. An offline call raises it to 1, and
        /// while it stays 1 later calls skip the request entirely. The first call that finds a
        /// connection resets it to 0.
        /// </summary>
        int conexao;
        /// <summary>
        /// Code for which acesso last ran; the one-second timer compares it with
        /// Properties["Codigo"]. Because it starts empty, the first tick that passes the
        /// navigation-stack check triggers acesso.
        /// </summary>
        string cod = "";
        /// <summary>
        /// Counts the invalid-token replies that have been handled. Once it reaches 1, this page
        /// instance does not show the token alert again.
        /// </summary>
        int contToken;
        /// <summary>
        /// Expects Properties to already hold "variavelButtonEsconde", "Token" and "Codigo".
        /// Reading a missing key through the indexer throws, which makes construction fail. escola
        /// is forwarded to the student and notification requests and is captured by the timers and
        /// handlers.
        /// </summary>
        public Inicial(string escola)
        {
            InitializeComponent();
            // On iOS a platform service supplies the device size, which is stored under
            // "alturaDispositivo" where other code can read it.
            if (Device.OS == TargetPlatform.iOS)
            {                
                var dispositivoSize = DependencyService.Get<IClipBoard>().dispositivoSize();
                Application.Current.Properties["alturaDispositivo"] = dispositivoSize;
            }
            // The ToString comparison works whether the stored value is a string or a number,
            // since both render as "0". With "0" the button is shown and each click hides the Com
            // view; any other value hides the button.
            if (Application.Current.Properties["variavelButtonEsconde"].ToString() == "0")
            {
                variavelButtonEsconde.IsVisible = true;
                variavelButtonEsconde.Clicked += (object e, EventArgs s) =>
                {
                    Com.IsVisible = false;
                };
            }
            else
            {
                variavelButtonEsconde.IsVisible = false;
            }
            // On Android the navigation back button is removed from this page.
            if (Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
                tutOk.WidthRequest = 50;
            }
            if (Device.OS != TargetPlatform.WinPhone)
            {
                tutOk.WidthRequest = 50;
            }
            if (Device.OS == TargetPlatform.iOS)
            {
                txtTut.Text = "Arraste em qualquer tela para poder ver a barra lateral";
            }
            // On first run "tutInicial" is absent, so it is created as the integer 0 and saved.
            // The check below then treats the tutorial as not yet dismissed.
            if (Application.Current.Properties.ContainsKey("tutInicial"))
            {
                if (Application.Current.Properties["tutInicial"].ToString() == "0")
                {
                    LaytutIni.IsVisible = true;
                }
                else
                {
                    LaytutIni.IsVisible = false;
                }
            }
            else
            {
                Application.Current.Properties["tutInicial"] = 0;
                Application.Current.SavePropertiesAsync();
            }
            // While "tutInicial" is 0, the tutorial images are set and the swipe animations start.
            // The three arraste methods are async void, so they run concurrently on different
            // views (tarja, imgMao, imgMenu) rather than one after another.
            if (Application.Current.Properties["tutInicial"].ToString() == "0")
            {
                imgFundo.Source = "celIOS1.png";
                imgMenu.Source = "celIOS2.png";
                imgCell.Source = "celIOS.png";
                imgMao.Source = "mao.png";
                arrasteTarja();
                arrasteMao();
                arrasteMenu();

                // Replays the demo once after five seconds, because the callback returns false. On
                // Android the nested timers start when the 1100 ms timer fires. Measured from
                // construction, the menu slides at about 6.1 s, folds at about 7.6 s and reopens
                // at about 9.1 s, while the hand animation restarts at 5 s.
                Device.StartTimer(TimeSpan.FromSeconds(5), () => {
                    if (Device.OS == TargetPlatform.iOS)
                    {

                        Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                        {
                            arrasteMenu();
                            return false;
                        });
                    }
                    else if (Device.OS == TargetPlatform.Android)
                    {

                        Device.StartTimer(TimeSpan.FromMilliseconds(1100), () => {
                            arrasteMenu();
                            Device.StartTimer(TimeSpan.FromMilliseconds(1500), () => {
                                arrasteMenuAndroidRecolhe();
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(3000), () =>
                            {
                                arrasteMenuAndroid();
                                return false;
                            });
                            return false;
                        });
                    }
                    arrasteMao();
                    return false;
                });
            }

            // Tapping the check image flips "tutInicial" between 0 and 1, saves it, and swaps the
            // check icon to match. The stored value decides at the next construction whether the
            // tutorial appears.
            var tut = new TapGestureRecognizer();
            tut.Tapped += (object e, EventArgs s) =>
            {
                if (Application.Current.Properties["tutInicial"].ToString() == "0")
                {
                    imgCheck.Source = "checado.png";
                    Application.Current.Properties["tutInicial"] = 1;
                    Application.Current.SavePropertiesAsync();
                }
                else
                {
                    imgCheck.Source = "checadoN.png";
                    Application.Current.Properties["tutInicial"] = 0;
                    Application.Current.SavePropertiesAsync();
                }
            };
            imgCheck.GestureRecognizers.Add(tut);

            // OK only hides the overlay and leaves "tutInicial" unchanged.
            tutOk.Clicked += (object e, EventArgs s) =>
            {
                LaytutIni.IsVisible = false;
            };
            // The spinner is switched off again at the end of the constructor. alunos and
            // notificacoesCare are async void and return at their first await, so the spinner
            // usually disappears before their replies arrive.
            ActivityIndicatorLayout.IsVisible = true;
            activ.IsRunning = true;

            var Escola = escola;
            // The comunicado, aulas, salavirtual and questionario handlers capture this value and
            // therefore use the token read here. The financeiro and care handlers read Properties
            // at tap time instead.
            var token = Application.Current.Properties["Token"].ToString();
            alunos(token, Escola);
            notificacoesCare(token, escola, Application.Current.Properties["Codigo"].ToString(), "0");

            Device.StartTimer(TimeSpan.FromSeconds(5), () => {
                return true;
            });
            // Every three seconds, while the navigation stack holds more than two pages, copies
            // the stored "not" count into txtnot and rebuilds the header. Exceptions such as a
            // missing key are swallowed, and returning true keeps the timer running.
            Device.StartTimer(TimeSpan.FromSeconds(3), () => {
                try
                {
                    if (Navigation.NavigationStack.Count > 2)
                    {
                        txtnot.Text =Application.Current.Properties["not"].ToString();
                        topoApp();
                    }
                }
                catch { }
                return true;
            });
            // Every second, when the stored code differs from the cod field, reruns acesso for the
            // new code and records that code. A student change made anywhere therefore updates the
            // visible features within about a second. The list selection handler sets cod itself,
            // so its own change does not cause a second call.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                try
                {
                    if (Navigation.NavigationStack.Count > 2)
                    {
                        if (cod != Application.Current.Properties["Codigo"].ToString())
                        {
                            acesso(Application.Current.Properties["Token"].ToString(), Escola, Application.Current.Properties["Codigo"].ToString());
                            cod = Application.Current.Properties["Codigo"].ToString();
                        }
                    }
                }
                catch { }
                return true;
            });

            // The feature handlers below share one pattern: a short scale pulse, then the spinner
            // and sometimes the view disabled while a page is pushed. When offline, the
            // connectivity check shows an alert instead of navigating. Errors are swallowed so
            // that the spinner and view are always restored afterward.
            var comunicado = new TapGestureRecognizer();
            comunicado.Tapped += async (object sender, EventArgs e) =>
            {
                await Com.ScaleTo(.5, 100);
                await Com.ScaleTo(1, 100);
                Com.IsEnabled = false;
                ActivityIndicatorLayout.IsVisible = true;
                activ.IsRunning = true;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        // Comunicados receives the token captured when this page was constructed.
                        await Navigation.PushAsync(new Comunicados(token));
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
                Com.IsEnabled = true;
            };
            // One recognizer is shared by three views, so tapping any of them runs the same
            // handler.
            lyCom.GestureRecognizers.Add(comunicado);
            Com.GestureRecognizers.Add(comunicado);
            btCom.GestureRecognizers.Add(comunicado);

            var aulas = new TapGestureRecognizer();
            aulas.Tapped += async (object sender, EventArgs e) =>
            {
                await Aul.ScaleTo(.5, 100);
                await Aul.ScaleTo(1, 100);
                ActivityIndicatorLayout.IsVisible = true;
                activ.IsRunning = true;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        await Navigation.PushAsync(new Aulas(token));
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
            };
            lyAul.GestureRecognizers.Add(aulas);
            Aul.GestureRecognizers.Add(aulas);

            var salavirtual = new TapGestureRecognizer();
            salavirtual.Tapped += async (object sender, EventArgs e) =>
            {
                await Aul1.ScaleTo(.5, 100);
                await Aul1.ScaleTo(1, 100);
                ActivityIndicatorLayout.IsVisible = true;
                activ.IsRunning = true;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        await Navigation.PushAsync(new SalaVirtual(token));
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
            };
            lyAul1.GestureRecognizers.Add(salavirtual);
            Aul1.GestureRecognizers.Add(salavirtual);

            var estouchegando = new TapGestureRecognizer();
            estouchegando.Tapped += async (object sender, EventArgs e) =>
            {
                await Est.ScaleTo(.5, 100);
                await Est.ScaleTo(1, 100);
                ActivityIndicatorLayout.IsVisible = true;
                activ.IsRunning = true;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        await Navigation.PushAsync(new EstouChegando());
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
            };
            lyEst.GestureRecognizers.Add(estouchegando);
            Est.GestureRecognizers.Add(estouchegando);

            // This handler shows no spinner because financero shows and hides it around its own
            // request. The Properties values are read at tap time, so they reflect the currently
            // selected student.
            var financeiro = new TapGestureRecognizer();
            financeiro.Tapped += async (object sender, EventArgs e) =>
            {
                await Fin.ScaleTo(.5, 100);
                await Fin.ScaleTo(1, 100);
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        // Any Properties key missing here throws, and the surrounding catch
                        // silently ignores the tap.
                        financero(Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Escola"].ToString(), Application.Current.Properties["Codigo"].ToString());
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
            };
            lyFin.GestureRecognizers.Add(financeiro);
            Fin.GestureRecognizers.Add(financeiro);

            var notas = new TapGestureRecognizer();
            notas.Tapped += async (object sender, EventArgs e) =>
            {
                await Not.ScaleTo(.5, 100);
                await Not.ScaleTo(1, 100);
                Not.IsEnabled = false;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        await Navigation.PushAsync(new NotasParciais());
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
                Not.IsEnabled = true;
            };
            lyNot.GestureRecognizers.Add(notas);
            Not.GestureRecognizers.Add(notas);

            var questionario = new TapGestureRecognizer();
            questionario.Tapped += async (object sender, EventArgs e) =>
            {
                await Rel.ScaleTo(.5, 100);
                await Rel.ScaleTo(1, 100);
                Rel.IsEnabled = false;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        // Passes the stored student fields to the questionnaire page, with an
                        // empty string in the fifth position. A missing key throws and is
                        // swallowed, leaving the user on this page.
                        await Navigation.PushAsync(new QuestionarioDados(token, escola, Application.Current.Properties["Etapa"].ToString(), Application.Current.Properties["Curso"].ToString(), "", Application.Current.Properties["Turma"].ToString(), Application.Current.Properties["Codigo"].ToString(), Application.Current.Properties["NomeAluno"].ToString(), Application.Current.Properties["Foto"].ToString()));
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
                Rel.IsEnabled = true;
            };
            lyRel.GestureRecognizers.Add(questionario);
            Rel.GestureRecognizers.Add(questionario);

            var boletim = new TapGestureRecognizer();
            boletim.Tapped += async (object sender, EventArgs e) =>
            {
                await Bol.ScaleTo(.5, 100);
                await Bol.ScaleTo(1, 100);
                Bol.IsEnabled = false;
                ActivityIndicatorLayout.IsVisible = true;
                activ.IsRunning = true;
                try
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                    {
                        await Navigation.PushAsync(new Boletin());
                    }
                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
                catch { }
                ActivityIndicatorLayout.IsVisible = false;
                activ.IsRunning = false;
                Bol.IsEnabled = true;
            };
            lyBol.GestureRecognizers.Add(boletim);
            Bol.GestureRecognizers.Add(boletim);

            // Opens the list page with eight values read from Properties at tap time. This handler
            // has no connectivity check and no try block.
            var care = new TapGestureRecognizer();
            care.Tapped += async (object sender, EventArgs e) =>
            {
                await this.care.ScaleTo(.5, 100);
                await this.care.ScaleTo(1, 100);
                await Navigation.PushAsync(new ConectList(Application.Current.Properties["Escola"].ToString(), Application.Current.Properties["NomeAluno"].ToString(), Application.Current.Properties["Codigo"].ToString(), Application.Current.Properties["Foto"].ToString(), Application.Current.Properties["NomeCurso"].ToString(), Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Etapa"].ToString(), Application.Current.Properties["Turma"].ToString()));
            };
            this.care.GestureRecognizers.Add(care);
            layCare.GestureRecognizers.Add(care);

            // These taps only play the scale pulse; no navigation is attached.
            var msgclick = new TapGestureRecognizer();
            msgclick.Tapped += async (object sender, EventArgs e) =>
            {
                await msg.ScaleTo(.5, 200);
                await msg.ScaleTo(1, 100);
            };
            msg.GestureRecognizers.Add(msgclick);
            layMsg.GestureRecognizers.Add(msgclick);
            msgLay.GestureRecognizers.Add(msgclick);
            msgLayout.GestureRecognizers.Add(msgclick);

            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;
        }

        /// <summary>
        /// Moves tarja 250 units left with zero duration, so it jumps instantly instead of
        /// animating.
        /// </summary>
        public async void arrasteTarja()
        {
            await tarja.TranslateTo(-250, 0, 0);
        }
        /// <summary>
        /// Animates the hand image, and each await finishes one step before the next begins. On
        /// Android the hand returns to its origin over 1 s, slides 140 to the right over 0.5 s,
        /// moves to (35, -170) over 2 s, then pulses to half size and back. Callers cannot wait for
        /// it because the method is async void.
        /// </summary>
        public async void arrasteMao()
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                await imgMao.TranslateTo(0, 0, 1000);
                await imgMao.TranslateTo(140, 0, 500);
            }
            else if (Device.OS == TargetPlatform.Android)
            {
                await imgMao.TranslateTo(0, 0, 1000);
                await imgMao.TranslateTo(140, 0, 500);
                await imgMao.TranslateTo(35, -170, 2000);
                await imgMao.ScaleTo(0.5, 200);
                await imgMao.ScaleTo(1, 100);
            }
        }
        /// <summary>
        /// Slides the menu image 140 to the left and back: 1 s out and 0.5 s back on iOS, 0.2 s
        /// each way on Android.
        /// </summary>
        public async void arrasteMenu()
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                await imgMenu.TranslateTo(-140, 0, 1000);
                await imgMenu.TranslateTo(0, 0, 500);
            }
            else if (Device.OS == TargetPlatform.Android)
            {
                await imgMenu.TranslateTo(-140, 0, 200);
                await imgMenu.TranslateTo(0, 0, 200);
            }
        }
        /// <summary>
        /// Second half of the Android demo: brings the menu image back to its origin over 0.7 s
        /// after arrasteMenuAndroidRecolhe has moved it out.
        /// </summary>
        public async void arrasteMenuAndroid()
        {
            await imgMenu.TranslateTo(0, 0, 700);
        }
        /// <summary>
        /// Moves the menu image out to -140 over 0.2 s; the later arrasteMenuAndroid call returns
        /// it.
        /// </summary>
        public async void arrasteMenuAndroidRecolhe()
        {
            await imgMenu.TranslateTo(-140, 0, 200);
        }

        /// <summary>
        /// Wraps GetFinanc with the spinner. As async void it cannot be awaited, so the tap handler
        /// returns before the request finishes.
        /// </summary>
        public async void financero(string token, string escola, string codigo)
        {
            ActivityIndicatorLayout.IsVisible = true;
            activ.IsRunning = true;
            await GetFinanc("https://api.portalescolar.example/PortalEscolarAPI/Aluno/Financeiro/json?" + "token=" + token + "&" + "escola=" + escola + "&" + "codigo=" + codigo);
            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;
        }
        /// <summary>
        /// Fetches the feature permissions. The URL takes the code from Properties["Codigo"].
        /// Passing "1" as id means a failed request leaves the user on this page with no redirect.
        /// The spinner stays up until GetAsync completes.
        /// </summary>
        public async void acesso(string token, string escola, string codigo)
        {
            ActivityIndicatorLayout.IsVisible = true;
            activ.IsRunning = true;
            await GetAsync("acesso", escola, "1", "https://api.portalescolar.example/PortalEscolarAPI/Aluno/Acessos?" + "token=" + token + "&" + "codigo=" + Application.Current.Properties["Codigo"].ToString());
            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;
        }
        /// <summary>
        /// Starts the student-list request, whose reply drives most of the screen setup in the
        /// "aluno" branch of GetAsync. A failure of this request ends at the login page.
        /// </summary>
        public async void alunos(string token, string escola)
        {
            await GetAsync("aluno", escola, "0,", "https://api.portalescolar.example/PortalEscolarAPI/Aluno/Lista/json?" + "token=" + token + "&" + "escola=" + escola);
        }
        /// <summary>
        /// Requests the count shown in txtnot. Its id is "0", so a failed request sends the user
        /// back to a login page.
        /// </summary>
        public async void notificacoes(string token, string escola, string codigo)
        {
            await GetAsync("notificacoes", "", "0", "https://api.portalescolar.example/PortalEscolarAPI/Aluno/AvisoComunicados?" + "token=" + token + "&" + "Escola=" + escola + "&" + "Codigo=" + codigo);
        }
        /// <summary>
        /// Requests the care notification lists. GetAsync receives "1" from here, so failures are
        /// silent.
        /// </summary>
        public async void notificacoesCare(string token, string escola, string codigo, string id)
        {
            await GetAsync("notificacoesCare", "", "1", "https://api.portalescolar.example/PortalEscolarAPI/Mensagens/listarNotificacoes/json?token=" + token + "&escola=" + escola + "&codigo=" + codigo);
        }
        /// <summary>
        /// Fetches the finance entries and navigates to the Financeiro page itself; the returned
        /// list is always empty. A non-success status throws in EnsureSuccessStatusCode. Like
        /// network and parse errors, it ends in one generic alert with no navigation.
        /// </summary>
        public async Task<List<String>> GetFinanc(string endereco)
        {

            List<String> repositories = new List<String>();
            try
            {
                var uri = string.Format(endereco);
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = new HttpResponseMessage();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                response = await httpClient.GetAsync(uri);
                response.StatusCode.ToString();
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                // The reply must be a JSON array. An object or an empty body throws in Parse and
                // reaches the catch.
                JArray json = JArray.Parse(content);

                // Keeps only entries whose "situacao" is exactly "AB". For example, three entries
                // with situacao "AB", "PG" and "AB" produce two FinanceiroList rows, in reply
                // order.
                ListFinanceiroIni.Clear();
                foreach (var item in json)
                {
                    string status = item.Value<string>("situacao");
                    if (status == "AB")
                    {
                        string Tipo = item.Value<string>("tipo");
                        string Vencimento = item.Value<string>("vencimento");
                        string Valor = item.Value<string>("valor");
                        string ValorPago = item.Value<string>("valorPago");
                        string LinhaDigitavel = item.Value<string>("linhaDigitavel");
                        string Situacao = item.Value<string>("situacao");
                        ListFinanceiroIni.Add(new Financeiro.FinanceiroList(Tipo, Vencimento, Valor, ValorPago, LinhaDigitavel, Situacao));
                    }

                }
                // The page receives this field's list instance, which a later finance tap clears
                // and refills.
                await Navigation.PushAsync(new Financeiro(ListFinanceiroIni));
            }
            catch { await DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK"); }
            return repositories;
        }
        /// <summary>
        /// Sends one GET to endereco and applies the reply to the screen according to tipo.
        /// "acesso" toggles feature views, "aluno" builds the student menu, and "notificacoes" and
        /// "notificacoesCare" set counters. id decides whether a failure redirects to login: "1"
        /// suppresses the redirect. Every path returns an empty list and ends by hiding
        /// layoutCarregando and showing LayoutPrincipal.
        /// </summary>
        public async Task<List<String>> GetAsync(string tipo, string escola, string id, string endereco)
        {

            var uri = string.Format(endereco);
            List<String> repositories = new List<String>();
            int alert = 0;
            // A connection regained clears the mark that an offline load left.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                conexao = 0;
            // Trace of the offline mark. Offline with conexao at 0, the block is entered, the
            // inner check fails and conexao becomes 1. The next offline call skips the block and
            // only reveals the main layout. Once a call finds a connection, conexao is reset above
            // and the request goes out.
            if (conexao == 0)
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                {
                    try
                    {
                        HttpClient httpClient = new HttpClient();
                        HttpResponseMessage response = new HttpResponseMessage();
                        httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                        // Each call creates its own HttpClient with the same User-Agent header. A
                        // non-success status throws in EnsureSuccessStatusCode and lands in the
                        // catch below.
                        response = await httpClient.GetAsync(uri);
                        response.StatusCode.ToString();
                        response.EnsureSuccessStatusCode();
                        string content = await response.Content.ReadAsStringAsync();
                        // These two replies are wrapped in brackets so the body becomes the single
                        // element of a JArray. This lets the shared json[0] token check and the
                        // foreach loops below handle them like the array replies.
                        if (tipo == "notificacoes" || tipo == "notificacoesCare")
                        {
                            content = "[" + content + "]";
                        }
                        JArray json = JArray.Parse(content);
                        // The token check reads only the first element, so an empty array makes
                        // json[0] throw into the catch below. Value<string> renders a JSON boolean
                        // false as "False", which is what the comparison matches.
                        if (json[0].Value<string>("tokenValido") == "False")
                        {
                            if (contToken == 0)
                            {
                                contToken++;
                                // With accept null, the dialog's only button is OK passed as
                                // cancel. The await therefore returns false and the else branch
                                // runs: stored properties are cleared, a Login page is inserted
                                // below the root, and the stack is popped to it.
                                if (await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK"))
                                {
                                }
                                else
                                {
                                    Application.Current.Properties.Clear();
                                    Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                                    Navigation.PopToRootAsync(true);
                                    
                                    alert = 1;
                                }
                            }
                        }
                        else
                        {
                            // Each reply item pairs an "acesso" code with a boolean "permissao". A
                            // recognized code toggles a view and its companion layout, and codes
                            // that are unknown or absent leave their views as they were.
                            if (tipo == "acesso")
                            {
                                json = JArray.Parse(content);

                                foreach (var item in json)
                                {

                                    string acesso = item.Value<string>("acesso");
                                    bool permissao = item.Value<bool>("permissao");
                                    if (acesso == "COM")
                                    {
                                        if (permissao == false)
                                        {
                                            ComLayout.IsVisible = false;
                                            lyCom.IsVisible = false;
                                        }
                                        else
                                        {
                                            ComLayout.IsVisible = true;
                                            lyCom.IsVisible = true;
                                        }
                                    }
                                    else if (acesso == "ESC")
                                    {
                                        if (permissao == false)
                                        {
                                            Est.IsVisible = false;
                                            lyEst.IsVisible = false;
                                        }
                                        else
                                        {
                                            Est.IsVisible = true;
                                            lyEst.IsVisible = true;
                                        }
                                    }
                                    else if (acesso == "BOL")
                                    {
                                        if (permissao == false)
                                        {
                                            Bol.IsVisible = false;
                                            lyBol.IsVisible = false;
                                        }
                                        else
                                        {
                                            Bol.IsVisible = true;
                                            lyBol.IsVisible = true;
                                        }
                                    }
                                    else if (acesso == "REL")
                                    {
                                        if (permissao == false)
                                        {
                                            Rel.IsVisible = false;
                                            lyRel.IsVisible = false;
                                        }
                                        else
                                        {
                                            Rel.IsVisible = true;
                                            lyRel.IsVisible = true;
                                        }
                                    }
                                    else if (acesso == "AUL")
                                    {
                                        // AUL and SV both set Aul and Aul1, so reply order decides
                                        // the result. [AUL true, SV true] leaves Aul1 shown and
                                        // Aul hidden, while [SV true, AUL true] leaves Aul shown
                                        // and Aul1 hidden. AUL false hides both, and SV false
                                        // changes nothing.
                                        if (permissao == true)
                                        {
                                            Aul1.IsVisible = false;
                                            lyAul1.IsVisible = false;
                                            Aul.IsVisible = true;
                                            lyAul.IsVisible = true;

                                        }
                                        else
                                        {
                                            Aul1.IsVisible = false;
                                            lyAul1.IsVisible = false;
                                            Aul.IsVisible = false;
                                            lyAul.IsVisible = false;
                                        }
                                    }
                                    else if (acesso == "SV")
                                    {
                                        if (permissao == true)
                                        {
                                            Aul1.IsVisible = true;
                                            lyAul1.IsVisible = true;
                                            Aul.IsVisible = false;
                                            lyAul.IsVisible = false;
                                        }
                                    }
                                    else if (acesso == "NOP")
                                    {
                                        if (permissao == false)
                                        {
                                            Not.IsVisible = false;
                                            lyNot.IsVisible = false;
                                        }
                                        else
                                        {
                                            Not.IsVisible = true;
                                            lyNot.IsVisible = true;
                                        }
                                    }
                                    else if (acesso == "FIN")
                                    {
                                        if (permissao == false)
                                        {
                                            Fin.IsVisible = false;
                                            lyFin.IsVisible = false;
                                        }
                                        else
                                        {
                                            Fin.IsVisible = true;
                                            lyFin.IsVisible = true;
                                        }
                                    }
                                    else if (acesso == "CARE")
                                    {
                                        // Besides showing or hiding layCare, this entry changes
                                        // the footer padding: 30 on each side when care is hidden,
                                        // 5 when it is shown.
                                        if (permissao == false)
                                        {
                                            layCare.IsVisible = false;
                                            Rodape.Padding = new Thickness(30, 30, 30, 30);
                                        }
                                        else
                                        {
                                            layCare.IsVisible = true;
                                            Rodape.Padding = new Thickness(5, 5, 5, 5);
                                        }
                                    }
                                }
                            }
                            if (tipo == "aluno")
                            {
                                json = JArray.Parse(content);

                                int cont = 0;


                                // Clearing before the loop limits the list to exactly the items of
                                // this reply.
                                AlunosListInicial.Clear();

                                foreach (var item in json)
                                {
                                    // Only the first item whose codigo matches the stored code is
                                    // applied; cont blocks repeats. Its fields overwrite the
                                    // stored student properties, including Escola and a Foto URL
                                    // built from encryptURL, and then notifications, care counts,
                                    // header and access are refreshed. If no item matches, none of
                                    // this runs and Properties keep the previous student's values.
                                    if (Application.Current.Properties["Codigo"].ToString() == item.Value<string>("codigo"))
                                    {
                                        if (cont == 0)
                                        {
                                            Application.Current.Properties["NomeAluno"] = item.Value<string>("nome");
                                            Application.Current.Properties["Codigo"] = item.Value<string>("codigo");
                                            Application.Current.Properties["Curso"] = item.Value<string>("curso");
                                            Application.Current.Properties["Escola"] = item.Value<string>("escola");
                                            Application.Current.Properties["Etapa"] = item.Value<string>("etapa");
                                            Application.Current.Properties["NomeCurso"] = item.Value<string>("nomeCurso");
                                            Application.Current.Properties["NomeTurma"] = item.Value<string>("nomeTurma");
                                            Application.Current.Properties["Turma"] = item.Value<string>("turma");
                                            Application.Current.Properties["Foto"] = "http://api.portalescolar.example/PortalEscolarAPI/AlunoFoto/appFoto?" + "encryptURL=" + item.Value<string>("encryptURL");

                                            // This local cod shadows the field, so the field is
                                            // not updated here and the one-second timer will still
                                            // call acesso when it runs.
                                            var cod = Application.Current.Properties["Codigo"].ToString();
                                            var token = Application.Current.Properties["Token"].ToString();
                                            // On Android the student data is sent to the platform
                                            // service through dados. When "GravarDados" is absent
                                            // it is created as "0" and the data is sent; when
                                            // present, the data is sent only while its value is
                                            // "0".
                                            if (Device.OS == TargetPlatform.Android)
                                            {                                                
                                                if (Application.Current.Properties.ContainsKey("GravarDados"))
                                                {
                                                    if (Application.Current.Properties["GravarDados"].ToString() == "0")
                                                    {
                                                        DependencyService.Get<IClipBoard>().dados(item.Value<string>("escola"), item.Value<string>("nome"), item.Value<string>("codigo"), "http://api.portalescolar.example/PortalEscolarAPI/AlunoFoto/appFoto?" + "encryptURL=" + item.Value<string>("encryptURL"), item.Value<string>("nomeCurso"), token, item.Value<string>("etapa"), item.Value<string>("turma"));
                                                    }
                                                }
                                                else
                                                {
                                                    Application.Current.Properties["GravarDados"] = "0";
                                                    DependencyService.Get<IClipBoard>().dados(item.Value<string>("escola"), item.Value<string>("nome"), item.Value<string>("codigo"), "http://api.portalescolar.example/PortalEscolarAPI/AlunoFoto/appFoto?" + "encryptURL=" + item.Value<string>("encryptURL"), item.Value<string>("nomeCurso"), token, item.Value<string>("etapa"), item.Value<string>("turma"));
                                                }
                                            }
                                            // These calls are async void and run concurrently;
                                            // each one updates its own views when its reply
                                            // arrives.
                                            notificacoes(token, escola, cod);
                                            notificacoesCare(token, escola, item.Value<string>("codigo"), "1");
                                            topoApp();
                                            acesso(Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Escola"].ToString(), Application.Current.Properties["Codigo"].ToString());
                                            cont++;
                                        }
                                    }
                                    // Every item, matching or not, becomes a row of the side menu.
                                    string nome, codigo, image, etapa, curso, turma, nomeCurso, nomeTurma;
                                    nome = item.Value<string>("nome");
                                    codigo = item.Value<string>("codigo");
                                    image = "http://api.portalescolar.example/PortalEscolarAPI/AlunoFoto/appFoto?" + "encryptURL=" + item.Value<string>("encryptURL");
                                    etapa = item.Value<string>("etapa");
                                    curso = item.Value<string>("curso");
                                    turma = item.Value<string>("turma");
                                    nomeCurso = item.Value<string>("nomeCurso");
                                    nomeTurma = item.Value<string>("nomeTurma");
                                    AlunosListInicial.Add(new NomeAlunoInicial(nome, codigo, image, etapa, curso, turma, nomeCurso, nomeTurma));
                                }

                                // ImageCell derives from TextCell, so the TextCell text and detail
                                // properties can be bound on it. The binding paths name
                                // NomeAlunoInicial properties.
                                var cell = new DataTemplate(typeof(ImageCell));
                                cell.SetBinding(TextCell.TextProperty, "Name");
                                cell.SetValue(TextCell.TextColorProperty, Color.White);
                                cell.SetValue(TextCell.DetailColorProperty, Color.White);
                                cell.SetBinding(TextCell.DetailProperty, "Codigo");
                                cell.SetBinding(ImageCell.ImageSourceProperty, "Image");

                                var list = new ListView
                                {
                                    ItemsSource = AlunosListInicial,

                                    ItemTemplate = cell,
                                    BackgroundColor = Color.FromHex("#2A4A73")
                                };

                                var sair = new Image();
                                sair.Source = "sair.png";
                                sair.HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;
                                sair.HeightRequest = 15;
                                // On Windows Phone the exit icon is taller: 25 instead of 15.
                                if (Device.OS == TargetPlatform.WinPhone)
                                {
                                    sair.HeightRequest = 25;
                                }

                                var menusair = new StackLayout
                                {
                                    Spacing = 50,
                                    Padding = new Thickness(10, 15, 10, 15),
                                    VerticalOptions = LayoutOptions.EndAndExpand,
                                    BackgroundColor = Color.FromHex("#2A4A73"),
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                 {
                                     sair,
                                 }
                                };

                                // Each "aluno" reply appends a new list and exit bar to Menu, and
                                // children from an earlier call are not removed here.
                                Menu.Children.Add(list);
                                Menu.Children.Add(menusair);

                                // Logout blanks and saves the token and stops location listening.
                                // It then closes the side menu and returns to a new Login page
                                // placed below the root, ignoring navigation errors.
                                var sair1 = new TapGestureRecognizer();
                                sair1.Tapped += (object e, EventArgs s) =>
                                {
                                    Application.Current.Properties["Token"] = "";
                                    Application.Current.SavePropertiesAsync();
                                    CrossGeolocator.Current.StopListeningAsync();
                                    base.OnAppearing();
                                    IsPresented = false;

                                    try
                                    {
                                        Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                                        Navigation.PopToRootAsync(true);
                                    }
                                    catch { }
                                };
                                sair.GestureRecognizers.Add(sair1);
                                menusair.GestureRecognizers.Add(sair1);

                                // Selecting a student copies its fields into Properties, the state
                                // that the other handlers and timers read.
                                list.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) =>
                                {
                                    if (e.SelectedItem == null)
                                        return; // has been set to null, do not 'process' tapped event

                                    // Escola is not part of the row model, so the stored school
                                    // stays as it was; the requests below use the constructor's
                                    // escola.
                                    var nm = (NomeAlunoInicial)e.SelectedItem;
                                    Application.Current.Properties["NomeAluno"] = nm.Name;
                                    Application.Current.Properties["Codigo"] = nm.Codigo;
                                    Application.Current.Properties["Curso"] = nm.Curso;

                                    Application.Current.Properties["Etapa"] = nm.Etapa;
                                    Application.Current.Properties["Turma"] = nm.Turma;
                                    Application.Current.Properties["Foto"] = nm.Image;
                                    Application.Current.Properties["NomeCurso"] = nm.NomeCurso;
                                    Application.Current.Properties["NomeTurma"] = nm.NomeTurma;

                                    var nomeAluno = Application.Current.Properties["Codigo"].ToString();
                                    var token = Application.Current.Properties["Token"].ToString();
                                    // Setting cod to the new code keeps the one-second timer from
                                    // calling acesso a second time for this selection.
                                    cod = nomeAluno;
                                    notificacoes(token, escola, nomeAluno);
                                    notificacoesCare(token, escola, nm.Codigo, "0");
                                    acesso(Application.Current.Properties["Token"].ToString(), escola, Application.Current.Properties["Codigo"].ToString());

                                    // On Android, dados receives the same eight values as in the
                                    // first-load path, with escola taken from the constructor.
                                    if (Device.OS == TargetPlatform.Android)
                                    {

                                        DependencyService.Get<IClipBoard>().dados(escola, nm.Name, nm.Codigo, nm.Image, nm.NomeCurso, token, nm.Etapa, nm.Turma);
                                    }


                                    // Rebuilds the header from the new stored values; setting
                                    // IsPresented to false closes the side menu.
                                    topoApp();
                                    OnAppearing();
                                    IsPresented = false;
                                    // Manually deselect item.
                                    ((ListView)sender).SelectedItem = null;

                                    // On Windows Phone the top page is removed when the stack
                                    // holds more than two pages, and removal errors are ignored.
                                    if (Device.OS == TargetPlatform.WinPhone)
                                    {
                                        if (Navigation.NavigationStack.Count() > 2)
                                        {
                                            try
                                            {
                                                Navigation.RemovePage(Navigation.NavigationStack.Last());
                                            }
                                            catch { }
                                        }

                                    }
                                };
                            }
                            // Each item overwrites "not" with its qtde, so the last item wins; the
                            // bracket wrapping above leaves exactly one item.
                            if (tipo == "notificacoes")
                            {
                                foreach (var item in json)
                                {
                                    Application.Current.Properties["not"] = item.Value<string>("qtde");
                                    txtnot.Text = Application.Current.Properties["not"].ToString();
                                }
                            }
                            // Sums qtde over every entry of each element's "lista". For example,
                            // entries with qtde 2 and 3 give 5, which is shown in txtnotCare and
                            // makes btCare visible; a total of 0 hides it. A missing "lista" makes
                            // the inner loop throw into the catch.
                            if (tipo == "notificacoesCare")
                            {
                                var n = 0;
                                foreach (var ite in json)
                                {
                                    var lst = ite["lista"];
                                    foreach (var ret in lst)
                                    {
                                        var nn = ret.Value<int>("qtde");
                                        n = n + nn;
                                    }
                                        
                                }
                                txtnotCare.Text = n.ToString();
                                if (n == 0)
                                {
                                    btCare.IsVisible = false;
                                }
                                else
                                {
                                    btCare.IsVisible = true;
                                }


                            }
                        }
                    }
                    catch
                    {
                        // A failed student list shows an alert; this covers an empty reply, a bad
                        // status or a parse error. Its only button returns false, so properties
                        // are cleared, the app returns to login and alert becomes 1, which also
                        // skips the redirect below.
                        if (tipo == "aluno")
                        {
                            if (await DisplayAlert("Nenhuma informação encontrada", "Tente novamente ou entre em contato com a Instituição de ensino", null, "OK"))
                            {

                            }
                            else
                            {
                                Application.Current.Properties.Clear();
                                Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                                Navigation.PopToRootAsync(true);
                                
                                alert = 1;
                            }
                        }

                        // Any other failed request whose id is not "1" and that was not already
                        // handled returns the app to a new login page without clearing Properties.
                        // With id "1" (acesso, notificacoesCare) failures are silent.
                        if (alert == 0 && id != "1")
                        {
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.ElementAt(0));
                            Navigation.PopToRootAsync();
                        }

                    }
                }
                else
                {
                    conexao++;
                }
            }
            // Runs after every path, including offline and failed calls, so the loading layout
            // never stays up once a call finishes.
            layoutCarregando.IsVisible = false;
            LayoutPrincipal.IsVisible = true;
            return repositories;
        }

        /// <summary>
        /// Rebuilds the header row in topo from scratch. It adds a logo that opens the side menu
        /// when tapped. When a Token key exists, it also adds the stored photo and labels for name,
        /// course name, class name and code from Properties. An exception such as a missing key
        /// leaves only the logo. It is called at first load, after a student change and by the
        /// three-second timer.
        /// </summary>
        public void topoApp()
        {
            var logo = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 90,
                Source = "ftFundo"
            };
            var logoL = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                    {
                        logo,
                    },
            };
            try
            {
                // Clearing first keeps repeated calls from stacking header rows.
                topo.Children.Clear();

                var logotp = new TapGestureRecognizer();
                logotp.Tapped += (object e, EventArgs s) =>
                {
                    IsPresented = true;
                };
                logo.GestureRecognizers.Add(logotp);
                // Only the key's existence is checked, so a blank token after logout still takes
                // this branch.
                if (Application.Current.Properties.ContainsKey("Token"))
                {
                    var NomeAluno = new Label
                    {
                        Text = Application.Current.Properties["NomeAluno"].ToString(),
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        FontAttributes = FontAttributes.Bold
                    };

                    var Codigo = new Label
                    {
                        Text = Application.Current.Properties["Codigo"].ToString(),
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };

                    var CursoNome = new Label
                    {
                        Text = Application.Current.Properties["NomeCurso"].ToString(),
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };

                    lblNotMsg.Text = "9";
                    if (Convert.ToInt32(lblNotMsg.Text) > 10)
                    {
                        msgLayout.Spacing = -17;
                        msgLayout.Padding = new Thickness(0, 0, 14, 25);
                    }


                    var TurmaNome = new Label
                    {
                        Text = Application.Current.Properties["NomeTurma"].ToString(),
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };

                    // Stacks name, course name, class name and code with zero spacing beside the
                    // logo.
                    var logoUsuarioL = new StackLayout
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            NomeAluno,
                            CursoNome,
                            TurmaNome,
                            Codigo
                        }
                    };
                    // The default "ftFundo" source is replaced by the stored photo URL only in
                    // this branch.
                    logo.Source = Application.Current.Properties["Foto"].ToString();
                    topo.Children.Add(logoL);
                    topo.Children.Add(logoUsuarioL);
                }
                else
                {
                    topo.Children.Add(logoL);
                }
            }
            catch
            {
                // Also reached when a label's key is missing after topo was cleared, so the header
                // falls back to just the logo.
                topo.Children.Add(logoL);
            }
        }
    }
}
