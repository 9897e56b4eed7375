/*
 * Covers login and what Inicial shows and does. Login is tried with a wrong password, offline
 * through the connectivity stub and then correctly; a saved token is reused on restart and an
 * unknown one sends the user back to Login. Inicial's students, tiles and counts are checked,
 * switching student changes them, each tile opens its page, and the background service reports a
 * rising count as a toast.
 */
using System.IO;
using System.Linq;
using Android.Content;
using Xamarin.Forms;
using Xunit;
using static App1.Tests.Aparelho;

namespace App1.Tests
{
    [Collection("App")]
    public class InicialTest
    {
        [Fact]
        public void LoginRightReachesInicialWrongAndOfflineAlert()
        {
            var phone = Iniciar();
            try
            {
                Entrar(phone, Usuario, "errada");
                Responder(phone, "Senha ou Login Incorretos");
                // The connectivity stub is static and kept for the whole process, so it is turned
                // back on below, and Iniciar turns it on for the next test.
                Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;
                Entrar(phone);
                Responder(phone, "Verifique sua Conexão com a internet");
                Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
                Entrar(phone);
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Inicial));
                // The password travels in the LoginGet query string.
                Assert.Contains(Pedidos("LoginGet/json"), u => u.Query.Contains("senha=1234"));
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void FirstInicialShowsTheTutorialAndASecondStartWithTheSavedTokenOpensInicialWithoutIt()
        {
            var phone = Logado();
            // The first Inicial shows the tutorial; tapping imgCheck swaps checadoN.png for
            // checado.png, and OK hides it.
            Assert.True(Nome<View>(phone, "LaytutIni").IsVisible);
            Assert.Contains("Image imgCheck \"checadoN.png\"", phone.Tela());
            Tocar(phone, "imgCheck");
            Assert.Contains("Image imgCheck \"checado.png\"", phone.Tela());
            Clicar(phone, "OK");
            Assert.False(Nome<View>(phone, "LaytutIni").IsVisible);
            phone.Parar();
            // Launching directly instead of through Iniciar keeps ANDROID_DATA_DIR on the same
            // folder, so the app starts with what the first run saved.
            phone = Android.Host.Phone.Launch(typeof(App1.Droid.MainActivity).Assembly);
            try
            {
                // Reaching Inicial with a care count of 7 without passing Login proves the saved
                // token was used.
                var ok = phone.Esperar(() => phone.PaginaAtual is Inicial i && i.FindByName<Label>("txtnotCare").Text == "7");
                // On failure the message carries the screen dump and the recorded failures.
                Assert.True(ok, phone.Tela() + string.Join("\n", phone.Falhas));
                Assert.False(Nome<View>(phone, "LaytutIni").IsVisible);
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void UnknownTokenSaysInvalidAndReturnsToLogin()
        {
            var phone = Iniciar(pasta =>
            {
                Directory.CreateDirectory(pasta);
                File.WriteAllText(Path.Combine(pasta, "properties.json"), "{\"Token\":\"desconhecido\",\"Escola\":\"SYMELIA\",\"Codigo\":\"20261001\",\"variavelButtonEsconde\":\"1\",\"tutInicial\":1}");
            });
            try
            {
                // The app checks the token at start, says it is invalid and falls back to Login.
                Responder(phone, "O Token é inválido");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Login));
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void InicialShowsStudentsHeaderTilesCountsAndSwitchesStudent()
        {
            var phone = Logado();
            try
            {
                var tela = phone.Tela();
                // For the first student the care count is 7 and the notice count 1.
                Assert.Equal("7", Nome<Label>(phone, "txtnotCare").Text);
                Assert.Equal("1", Nome<Label>(phone, "txtnot").Text);
                // Each student appears in the menu as an ImageCell with name and code.
                Assert.Contains("ImageCell \"Ana Souza\" \"20261001\"", tela);
                Assert.Contains("ImageCell \"Bruno Souza\" \"20261002\"", tela);
                Assert.Contains("Label \"Ensino Fundamental II\"", tela);
                Assert.Contains("Label \"7º Ano A\"", tela);
                // The first student shows the report card tile and not the second classes tile.
                Assert.True(Nome<View>(phone, "lyBol").IsVisible);
                Assert.False(Nome<View>(phone, "lyAul1").IsVisible);

                EscolherAluno(phone, 1);
                // Picking the second student swaps those two tiles, shows its class and drops the
                // care count to 1.
                Assert.True(phone.Esperar(() => !Nome<View>(phone, "lyBol").IsVisible && Nome<View>(phone, "lyAul1").IsVisible
                    && phone.Tela().Contains("Label \"3º Ano B\"") && Nome<Label>(phone, "txtnotCare").Text == "1"), phone.Tela());
                var pref = Android.App.Application.Context.GetSharedPreferences("Codigo", FileCreationMode.Private);
                // The choice is saved to the Codigo preferences, and the next notices request
                // carries the school and that code.
                Assert.Equal("20261002", pref.GetString("Codigo", ""));
                Assert.Equal("SYMELIA", Android.App.Application.Context.GetSharedPreferences("Escola", FileCreationMode.Private).GetString("Escola", ""));
                Assert.Contains(Pedidos("AvisoComunicados"), u => u.Query.Contains("Escola=SYMELIA&Codigo=20261002"));
                SoHttps();

                // The menu's second child is the exit entry; its tap must end on Login.
                var sair = phone.NoMain(() => (StackLayout)phone.PaginaAtual.FindByName<StackLayout>("Menu").Children[1]);
                phone.NoMain(() => ((TapGestureRecognizer)sair.GestureRecognizers[0]).SendTapped(sair));
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Login));
            }
            finally { phone.Parar(); }
        }

        /// <summary>
        /// Each row starts its own app and logs in, then taps one tile and waits for that page
        /// type.
        /// </summary>
        [Theory]
        [InlineData("lyCom", typeof(Comunicados))]
        [InlineData("lyAul", typeof(Aulas))]
        [InlineData("lyEst", typeof(EstouChegando))]
        [InlineData("lyFin", typeof(Financeiro))]
        [InlineData("lyNot", typeof(NotasParciais))]
        [InlineData("lyRel", typeof(QuestionarioDados))]
        [InlineData("lyBol", typeof(Boletin))]
        [InlineData("layCare", typeof(ConectList))]
        public void EachTileOpensItsPage(string tile, System.Type pagina)
        {
            var phone = Logado();
            try
            {
                Tocar(phone, tile);
                Assert.True(phone.Esperar(() => pagina.IsInstanceOfType(phone.PaginaAtual)));
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void SimpleServiceTellsTheCountWhenItRises()
        {
            var phone = Logado();
            try
            {
                var contexto = Android.App.Application.Context;
                // The service is started only after the token has been saved.
                Assert.True(phone.Esperar(() => contexto.GetSharedPreferences("Token", FileCreationMode.Private).GetString("Token", "") != ""));
                contexto.StartService(new Intent(contexto, typeof(App1.Droid.SimpleService)));
                // Each start of the service toasts the first student's count: 7 at first, then 8
                // once a new message is added.
                Assert.True(phone.Esperar(() => Mostrou(phone, "Toast: Ana Souza: 7 notificações")));
                var nova = Api.NovaMensagem(Usuario, "MAT", "0", "11", "501", "Nova tarefa");
                contexto.StartService(new Intent(contexto, typeof(App1.Droid.SimpleService)));
                Assert.True(phone.Esperar(() => Mostrou(phone, "Toast: Ana Souza: 8 notificações")));
                // Removes the injected message from the shared list so later tests see the
                // original count.
                nova.Remove();
            }
            finally { phone.Parar(); }
        }
    }
}
