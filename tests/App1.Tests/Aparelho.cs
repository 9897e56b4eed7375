using System;
using System.IO;
using System.Linq;
using Android.Host;
using EscolaApi;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace App1.Tests
{
    /// <summary>Tests that start the app share Forms' static state, so they run one at a time.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    public static class Aparelho
    {
        public const string Usuario = "20261001", Senha = "1234";

        static readonly Lazy<Servidor> api = new Lazy<Servidor>(() =>
        {
            var servidor = new Servidor().Iniciar();
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + servidor.Porta);
            Environment.SetEnvironmentVariable("HTTPS_PROXY", "http://127.0.0.1:" + servidor.Porta);
            return servidor;
        });

        /// <summary>The school API stand-in, started once on a free port as the process's proxy.</summary>
        public static Servidor Api => api.Value;

        /// <summary>Starts the program as the host does, from a fresh data folder.</summary>
        public static Phone Iniciar(Action<string> antes = null)
        {
            _ = Api;
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
            var pasta = Path.Combine(Path.GetTempPath(), "app1-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", pasta);
            antes?.Invoke(pasta);
            return Phone.Launch(typeof(App1.Droid.MainActivity).Assembly);
        }

        /// <summary>Types the login and password into Login and taps Entrar.</summary>
        public static void Entrar(Phone phone, string login = Usuario, string senha = Senha)
        {
            Assert.True(phone.Esperar(() => phone.PaginaAtual is App1.Login));
            phone.NoMain(() =>
            {
                var pagina = phone.PaginaAtual;
                pagina.FindByName<Entry>("txtLogin").Text = login;
                pagina.FindByName<Entry>("txtSenha").Text = senha;
                ((IButtonController)pagina.FindByName<Button>("entrar")).SendClicked();
            });
        }

        /// <summary>Logs in and waits for Inicial with its students loaded.</summary>
        public static Phone Logado()
        {
            var phone = Iniciar();
            Entrar(phone);
            Assert.True(phone.Esperar(() => phone.PaginaAtual is Inicial i && !string.IsNullOrEmpty(i.FindByName<Label>("txtnotCare").Text) && !string.IsNullOrEmpty(i.FindByName<Label>("txtnot").Text)));
            return phone;
        }

        public static T Nome<T>(Phone phone, string nome) where T : Element => phone.NoMain(() => phone.PaginaAtual.FindByName<T>(nome));

        /// <summary>Taps a named view as a finger does, through its tap gesture.</summary>
        public static void Tocar(Phone phone, string nome)
        {
            var view = Nome<View>(phone, nome);
            phone.NoMain(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));
        }

        /// <summary>Picks student i in the page's side menu.</summary>
        public static void EscolherAluno(Phone phone, int i)
        {
            var menu = phone.NoMain(() => phone.PaginaAtual.FindByName<StackLayout>("Menu").Children.OfType<ListView>().First());
            phone.NoMain(() => menu.SelectedItem = ((System.Collections.IList)menu.ItemsSource)[i]);
        }

        /// <summary>Taps row i of the page's list.</summary>
        public static void TocarLinha(Phone phone, int i, string lista = "list")
            => phone.NoMain(() => Nome<ListView>(phone, lista).NotifyRowTapped(i, null));

        /// <summary>Clicks the page's button that shows that text, as long as it is on the screen.</summary>
        public static void Clicar(Phone phone, string texto)
            => phone.NoMain(() => ((IButtonController)phone.PaginaAtual.Descendants().OfType<Button>().First(b => b.Text == texto && Visivel(b))).SendClicked());

        static bool Visivel(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && Visivel(e.Parent);

        /// <summary>Waits for an alert with that message and answers it.</summary>
        public static void Responder(Phone phone, string mensagem, string botao = "OK")
        {
            Assert.True(phone.Esperar(() => phone.Pendente != null && (phone.Pendente.Mensagem == mensagem || phone.Pendente.Titulo == mensagem)), "sem alerta " + mensagem);
            phone.Responder(botao);
        }

        /// <summary>The requests that the API stand-in has answered so far on that route.</summary>
        public static Uri[] Pedidos(string rota)
        {
            lock (Api.Pedidos)
                return Api.Pedidos.Where(u => u.AbsolutePath.EndsWith(rota, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>Checks that the app has sent every request to the API over https.</summary>
        public static void SoHttps() => Assert.DoesNotContain(Pedidos(""), u => u.Scheme != "https");

        public static bool Mostrou(Phone phone, string texto)
        {
            lock (phone.Saida)
                return phone.Saida.Any(l => l.Contains(texto));
        }
    }
}
