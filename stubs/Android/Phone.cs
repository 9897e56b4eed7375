// Stand-in for the phone itself: the host that does what Android does at launch (creates the
// head's MainLauncher activity on the main looper and calls OnCreate), and the screen, which here
// is the console: it prints what the phone would show and reads a person's touches as commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Host
{
    /// <summary>An alert or action sheet shown and waiting for one of its buttons.</summary>
    public class Alerta
    {
        readonly Action<string> responder;

        internal Alerta(string titulo, string mensagem, IEnumerable<string> botoes, Action<string> responder)
        {
            Titulo = titulo;
            Mensagem = mensagem;
            Botoes = botoes.Where(b => b != null).ToList();
            this.responder = responder;
        }

        public string Titulo { get; }
        public string Mensagem { get; }
        public IReadOnlyList<string> Botoes { get; }

        internal void Responder(string botao) => responder(botao);
    }

    public class Phone
    {
        static bool alertasAssinados;

        readonly List<Alerta> pendentes = new List<Alerta>();
        readonly List<VisualElement> numerados = new List<VisualElement>();
        List<MenuItem> acoes = new List<MenuItem>();
        readonly Looper looper;
        Timer redesenho;

        public static Phone Current { get; private set; }

        /// <summary>The app's data folder: the setting ANDROID_DATA_DIR, or ./android-data.</summary>
        public static string DataDir => Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? Path.GetFullPath("android-data");

        public Application App { get; private set; }
        public object Servico { get; private set; }
        public bool Console { get; set; }

        /// <summary>All that the screen showed besides the pages: alerts, toasts, URIs, copies.</summary>
        public List<string> Saida { get; } = new List<string>();
        public List<Exception> Falhas { get; } = new List<Exception>();

        Phone()
        {
            looper = new Looper("main");
        }

        /// <summary>Starts the main looper and launches the MainLauncher activity of the head.</summary>
        public static Phone Launch(Assembly head, bool console = false)
        {
            Current?.Parar();
            var phone = new Phone { Console = console };
            Current = phone;
            Looper.MainLooper = phone.looper;
            phone.looper.Start();
            // Single throws when the head has no MainLauncher activity or more than one, unlike
            // Android, which allows several launcher activities.
            var atividade = head.GetTypes().Single(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            phone.NoMain(() =>
            {
                var activity = (Android.App.Activity)Activator.CreateInstance(atividade);
                Android.App.Application.Context = activity;
                activity.Create(null);
            });
            return phone;
        }

        public void Parar()
        {
            redesenho?.Dispose();
            looper.Quit();
        }

        internal void Falha(Exception e)
        {
            lock (Falhas)
                Falhas.Add(e);
            System.Console.Error.WriteLine("Erro no aplicativo: " + e);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void NoMain(Action acao) => NoMain(() => { acao(); return 0; });

        public T NoMain<T>(Func<T> funcao)
        {
            if (Thread.CurrentThread == looper.Thread)
                return funcao();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            looper.Post(() =>
            {
                try { tcs.SetResult(funcao()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until the condition, checked on the main thread, holds.</summary>
        public bool Esperar(Func<bool> condicao, int segundos = 20)
        {
            var limite = DateTime.UtcNow.AddSeconds(segundos);
            while (DateTime.UtcNow < limite)
            {
                if (NoMain(() => { try { return condicao(); } catch { return false; } }))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        internal void Mostrar(string linha)
        {
            lock (Saida)
                Saida.Add(linha);
            if (Console)
                System.Console.WriteLine(linha);
        }

        internal void AbrirUri(Uri uri) => Mostrar("Abrindo no navegador: " + uri);

        internal void IniciarServico(Android.Content.Intent intent)
        {
            if (Servico == null)
            {
                Servico = Activator.CreateInstance(intent.Component);
                ((Android.App.Service)Servico).OnCreate();
            }
            ((Android.App.Service)Servico).OnStartCommand(intent, 0, 1);
        }

        internal void AssinarAlertas()
        {
            if (alertasAssinados)
                return;
            alertasAssinados = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (pagina, a) =>
                Current.Alertar(new Alerta(a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.SetResult(b == a.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Phone), Page.ActionSheetSignalName, (pagina, a) =>
                Current.Alertar(new Alerta(a.Title, null, new[] { a.Cancel, a.Destruction }.Concat(a.Buttons ?? new string[0]), a.SetResult)));
        }

        void Alertar(Alerta alerta)
        {
            lock (pendentes)
                pendentes.Add(alerta);
            Mostrar("Alerta: " + alerta.Titulo + (alerta.Mensagem == null ? "" : " - " + alerta.Mensagem)
                + " [" + string.Join("] [", alerta.Botoes) + "]");
        }

        /// <summary>The oldest alert or action sheet still waiting for an answer.</summary>
        public Alerta Pendente
        {
            get { lock (pendentes) return pendentes.FirstOrDefault(); }
        }

        /// <summary>Answers the pending alert or action sheet with one of its buttons.</summary>
        public void Responder(string botao)
        {
            var alerta = Pendente;
            if (alerta == null || !alerta.Botoes.Contains(botao))
                throw new InvalidOperationException("Nenhum alerta com o botão " + botao);
            lock (pendentes)
                pendentes.Remove(alerta);
            NoMain(() => alerta.Responder(botao));
        }

        internal void Carregar(Application app)
        {
            App = app;
            Habilitar(app);
            app.DescendantAdded += (s, e) =>
            {
                Habilitar(e.Element);
                Redesenhar();
            };
        }

        /// <summary>What a renderer does for each page and view: marks it as shown on the platform.</summary>
        static void Habilitar(Element elemento)
        {
            if (elemento is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (elemento is NavigationPage navegacao)
            {
                navegacao.Pushed += (s, e) => Current?.Redesenhar();
                navegacao.Popped += (s, e) => Current?.Redesenhar();
            }
            if (elemento is ListView lista)
                lista.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                        Current?.Redesenhar();
                };
            foreach (var filho in ((IElementController)elemento).LogicalChildren.ToList())
                Habilitar(filho);
        }

        /// <summary>Prints the screen once things have settled, a moment after the last change.</summary>
        void Redesenhar()
        {
            if (!Console)
                return;
            redesenho?.Dispose();
            redesenho = new Timer(_ => looper.Post(() => System.Console.Write(Tela())), null, 400, Timeout.Infinite);
        }

        public Page PaginaAtual
        {
            get
            {
                Page pagina = App?.MainPage;
                while (pagina is NavigationPage navegacao && navegacao.CurrentPage != null)
                    pagina = navegacao.CurrentPage;
                return pagina;
            }
        }

        /// <summary>The top page's visible views, numbered as the commands name them.</summary>
        public string Tela()
        {
            return NoMain(() =>
            {
                numerados.Clear();
                var texto = new StringBuilder();
                var pagina = PaginaAtual;
                texto.AppendLine("==== " + pagina?.GetType().Name + (string.IsNullOrEmpty(pagina?.Title) ? "" : " \"" + pagina.Title + "\""));
                if (pagina is MasterDetailPage md)
                {
                    if (md.Master != null)
                    {
                        // The menu is printed even when closed, with "(aberto)" added only when
                        // open, unlike Android, which shows it only while open.
                        texto.AppendLine("-- Menu" + (md.IsPresented ? " (aberto)" : ""));
                        Escrever(md.Master, pagina, texto, 1);
                    }
                    texto.AppendLine("-- Detalhe");
                    Escrever(md.Detail, pagina, texto, 1);
                }
                else if (pagina != null)
                    Escrever(pagina, pagina, texto, 1);
                if (acoes.Count > 0)
                {
                    texto.AppendLine("-- Ações");
                    foreach (var acao in acoes)
                    {
                        numerados.Add(null);
                        texto.AppendLine("  [" + numerados.Count + "] MenuItem \"" + acao.Text + "\"");
                    }
                }
                var alerta = Pendente;
                if (alerta != null)
                    texto.AppendLine("-- Alerta: " + alerta.Titulo + (alerta.Mensagem == null ? "" : " - " + alerta.Mensagem) + " [" + string.Join("] [", alerta.Botoes) + "]");
                return texto.ToString();
            });
        }

        static string Nome(Element elemento, Element pagina)
        {
            var campo = pagina?.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(pagina), elemento));
            return campo == null ? "" : " " + campo.Name;
        }

        static string Mostra(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text ?? l.FormattedText?.ToString();
                case Button b: return b.Text;
                case Entry en: return en.Text;
                case Editor ed: return ed.Text;
                case Image i: return Fonte(i.Source);
                case Switch s: return s.IsToggled ? "ligado" : "desligado";
                case WebView w: return (w.Source as UrlWebViewSource)?.Url;
                case ActivityIndicator a: return a.IsRunning ? "carregando" : null;
                default: return null;
            }
        }

        static string Fonte(ImageSource fonte)
        {
            switch (fonte)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                default: return null;
            }
        }

        static bool Tocavel(View v) => v.GestureRecognizers.Any(g => g is TapGestureRecognizer);

        void Escrever(Element elemento, Element pagina, StringBuilder texto, int nivel)
        {
            if (elemento is VisualElement visual && !visual.IsVisible)
                return;
            if (elemento is ListView lista)
            {
                numerados.Add(lista);
                texto.AppendLine(new string(' ', nivel * 2) + "[" + numerados.Count + "] ListView" + Nome(lista, pagina));
                // Every row is printed, however many there are, unlike Android, which shows only
                // the rows that fit on the screen.
                var celulas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
                for (int i = 0; i < celulas.Count; i++)
                {
                    texto.AppendLine(new string(' ', nivel * 2 + 2) + "row " + i + ":");
                    Celula(celulas[i], pagina, texto, nivel + 2);
                }
                return;
            }
            var mostra = Mostra(elemento);
            var proximo = nivel;
            if (elemento is View view && (mostra != null || Tocavel(view) || view is Button || view is Entry || view is Switch || view is Editor))
            {
                numerados.Add(view);
                texto.AppendLine(new string(' ', nivel * 2) + "[" + numerados.Count + "] " + view.GetType().Name + Nome(view, pagina)
                    + (mostra == null ? "" : " \"" + mostra + "\""));
                proximo++;
            }
            if (elemento is ScrollView || elemento is Layout || elemento is ContentPage || elemento is Frame || elemento is ContentView)
                foreach (var filho in ((IElementController)elemento).LogicalChildren)
                    Escrever(filho, pagina, texto, proximo);
        }

        void Celula(Cell celula, Element pagina, StringBuilder texto, int nivel)
        {
            var margem = new string(' ', nivel * 2);
            switch (celula)
            {
                case ViewCell vc:
                    if (vc.View != null)
                    {
                        Habilitar(vc.View);
                        Escrever(vc.View, pagina, texto, nivel);
                    }
                    break;
                case ImageCell ic:
                    texto.AppendLine(margem + "ImageCell \"" + ic.Text + "\" \"" + ic.Detail + "\" " + Fonte(ic.ImageSource));
                    break;
                case TextCell tc:
                    texto.AppendLine(margem + "TextCell \"" + tc.Text + "\" \"" + tc.Detail + "\"");
                    break;
                case SwitchCell sc:
                    texto.AppendLine(margem + "SwitchCell \"" + sc.Text + "\" " + (sc.On ? "ligado" : "desligado"));
                    break;
            }
        }

        VisualElement Numerado(string n)
        {
            if (numerados.Count == 0)
                Tela();
            var i = int.Parse(n) - 1;
            if (i < 0 || i >= numerados.Count)
                throw new ArgumentException("Não há o item " + n);
            return numerados[i];
        }

        /// <summary>A person's touch on the screen, as a console command.</summary>
        public void Comando(string linha)
        {
            var partes = linha.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 0)
                return;
            switch (partes[0])
            {
                case "show":
                    System.Console.Write(Tela());
                    return;
                case "quit":
                    Parar();
                    return;
                case "answer":
                    Responder(linha.Trim().Substring(6).Trim());
                    break;
                case "back":
                    // The result of SendBackButtonPressed is ignored, so an unhandled back leaves
                    // the app as it is, unlike Android, where the activity then closes.
                    NoMain(() => App.MainPage.SendBackButtonPressed());
                    break;
                case "type":
                    NoMain(() => ((Entry)Numerado(partes[1])).Text = partes.Length > 2 ? partes[2] : "");
                    break;
                case "switch":
                    NoMain(() => { var s = (Switch)Numerado(partes[1]); s.IsToggled = !s.IsToggled; });
                    break;
                case "tap":
                    NoMain(() => Tocar(partes[1]));
                    break;
                case "row":
                    NoMain(() => ((ListView)Numerado(partes[1])).NotifyRowTapped(int.Parse(partes[2]), null));
                    break;
                case "hold":
                    NoMain(() =>
                    {
                        var celulas = ((ITemplatedItemsView<Cell>)Numerado(partes[1])).TemplatedItems;
                        acoes = celulas[int.Parse(partes[2])].ContextActions.ToList();
                    });
                    break;
                default:
                    throw new ArgumentException("Comando desconhecido: " + partes[0]);
            }
            if (partes[0] != "hold")
                acoes = new List<MenuItem>();
            Redesenhar();
        }

        void Tocar(string n)
        {
            var i = int.Parse(n) - 1;
            if (i >= 0 && i < numerados.Count && numerados[i] == null)
            {
                var primeira = numerados.IndexOf(null);
                var acao = acoes[i - primeira];
                acoes = new List<MenuItem>();
                ((IMenuItemController)acao).Activate();
                return;
            }
            var view = Numerado(n);
            if (view is Button botao)
            {
                ((IButtonController)botao).SendClicked();
                return;
            }
            for (Element e = view; e != null; e = e.Parent)
                if (e is View v && Tocavel(v))
                {
                    // Each tap recognizer fires on one tap whatever its NumberOfTapsRequired,
                    // unlike Android, which waits for that many taps.
                    foreach (var gesto in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesto.SendTapped(v);
                    return;
                }
        }

        /// <summary>The host's loop: reads commands from standard input until quit or its end.</summary>
        public void Executar()
        {
            Redesenhar();
            string linha;
            while (!looper.IsStopped && (linha = System.Console.ReadLine()) != null)
            {
                try { Comando(linha); }
                catch (Exception e) { System.Console.WriteLine("? " + e.Message); }
            }
            Parar();
        }
    }
}
