using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static App1.Tests.Aparelho;

namespace App1.Tests
{
    [Collection("App")]
    public class PaginasTest
    {
        static void Tocar(Android.Host.Phone phone, string nome)
        {
            var view = Nome<View>(phone, nome);
            phone.NoMain(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));
        }

        /// <summary>Opens Aulas from Inicial's tile, then one of its two images.</summary>
        static void AbrirPorAulas(Android.Host.Phone phone, string imagem)
        {
            Tocar(phone, "lyAul");
            Assert.True(phone.Esperar(() => phone.PaginaAtual is Aulas));
            Tocar(phone, imagem);
        }

        [Fact]
        public void EstouChegandoSendsHabWithThePositionThenDesAndStopsListening()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyEst");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is EstouChegando && phone.Tela().Contains("Switch")));
                var lista = Nome<ListView>(phone, "list");
                var chave = phone.NoMain(() => ((ViewCell)((ITemplatedItemsView<Cell>)lista).TemplatedItems[0]).View.Descendants().OfType<Switch>().First());
                phone.NoMain(() => chave.IsToggled = true);
                Assert.True(phone.Esperar(() => Api.Localizacoes.Any(l => l.Situacao == "HAB" && l.Alunos == "20261001," && l.Latitude == "-23.5505")));
                Assert.True(Plugin.Geolocator.CrossGeolocator.Current.IsListening);
                phone.NoMain(() => chave.IsToggled = false);
                Assert.True(phone.Esperar(() => Api.Localizacoes.Any(l => l.Situacao == "DES")));
                Assert.False(Plugin.Geolocator.CrossGeolocator.Current.IsListening);
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void SalaVirtualRowsShowDeadlinesAndOpenWeb()
        {
            var phone = Logado();
            try
            {
                AbrirPorAulas(phone, "salaVirtualbt");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is SalaVirtual && phone.Tela().Contains("Trabalho de Ciências")), phone.Tela() + string.Join("\n", phone.Falhas));
                var tela = phone.Tela();
                Assert.Contains("\"20\"", tela);
                Assert.Contains("Vídeo sobre o ciclo da água", tela);
                phone.NoMain(() => Nome<ListView>(phone, "list").NotifyRowTapped(0, null));
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Web && phone.Tela().Contains("http://docs.school-portal.example/sv/1.html")));
            }
            finally { phone.Parar(); }
        }
    
        [Fact]
        public void ConteudoRowOpensConteudoPageWithTheWholeContentAndHomework()
        {
            var phone = Logado();
            try
            {
                AbrirPorAulas(phone, "conteudobt");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is pgConteudo && phone.Tela().Contains("Frações equivalentes e simplificação de ...")));
                phone.NoMain(() => Nome<ListView>(phone, "list").NotifyRowTapped(0, null));
                Assert.True(phone.Esperar(() => phone.PaginaAtual is ConteudoPage));
                var tela = phone.Tela();
                Assert.Contains("\"11/12 - Matemática\"", tela);
                Assert.Contains("simplificação de frações.\r\nExercícios da página 42.", tela);
                Assert.Contains("\"Lista de exercícios 5\"", tela);
            }
            finally { phone.Parar(); }
        }
    }
}
