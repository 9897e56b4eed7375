/*
 * Checks the Android side of launch and the platform clipboard service: a fresh launch lands on
 * Login with the background service running and blanks the eight stored values, even over a stale
 * saved token, and IClipBoard copies text, stores the values and reports a height.
 */
using System.IO;
using System.Linq;
using Android.Content;
using Xamarin.Forms;
using Xunit;

namespace App1.Tests
{
    [Collection("App")]
    public class AndroidTest
    {
        /// <summary>
        /// The eight preference names, in the order dados takes its arguments; each value lives in
        /// a preferences file named after its own key.
        /// </summary>
        static readonly string[] Chaves = { "Escola", "NomeAluno", "Codigo", "Foto", "Curso", "Token", "Etapa", "Turma" };

        /// <summary>
        /// Reads the key from the file of the same name; null means never written, so "" means the
        /// app wrote an empty value.
        /// </summary>
        static string Pref(string chave) => Android.App.Application.Context.GetSharedPreferences(chave, FileCreationMode.Private).GetString(chave, null);

        [Fact]
        public void LaunchShowsLoginResetsTheEightValuesAndStartsTheService()
        {
            var phone = Aparelho.Iniciar(pasta =>
            {
                Directory.CreateDirectory(Path.Combine(pasta, "shared_prefs"));
                // Seeds a stale token before launch, so the blank check below proves launch
                // overwrites it rather than keeping it.
                File.WriteAllText(Path.Combine(pasta, "shared_prefs", "Token.json"), "{\"Token\":\"antigo\"}");
            });
            try
            {
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Login && phone.Servico is App1.Droid.SimpleService));
                Assert.All(Chaves, c => Assert.Equal("", Pref(c)));
                Assert.Contains("Entry txtLogin", phone.Tela());
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void ClipBoardCopiesStoresTheValuesAndGivesTheHeight()
        {
            var phone = Aparelho.Iniciar();
            try
            {
                // The service is fetched on the main thread through NoMain; its methods are then
                // called from the test thread.
                var clip = phone.NoMain(() => DependencyService.Get<IClipBoard>());
                clip.Cut("0001 2345");
                var manager = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
                Assert.Equal("0001 2345", manager.PrimaryClip.Text);

                // Arguments follow Chaves, so each lands under its key, for example "Cu" under
                // Curso and "Tu" under Turma.
                Assert.Equal("", clip.dados("E", "N", "C", "F", "Cu", "T", "Et", "Tu"));
                Assert.Equal(new[] { "E", "N", "C", "F", "Cu", "T", "Et", "Tu" }, Chaves.Select(Pref));

                // The height comes back as text and must parse as a positive integer.
                Assert.True(int.Parse(clip.dispositivoSize()) > 0);
            }
            finally { phone.Parar(); }
        }
    }
}
