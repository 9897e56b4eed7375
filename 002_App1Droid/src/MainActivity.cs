/*
 * Starts the Xamarin.Forms app on Android, then blanks eight string values, each stored in its own
 * private shared-preference file under a key of the same name, and finally starts SimpleService.
 * The blanking runs after LoadApplication and before the service starts, so code reading these
 * keys afterwards finds empty strings, not values from an earlier run, until something writes them
 * again.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace App1.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges makes Android keep this activity
    /// on those changes instead of recreating it, so OnCreate and the resets below do not rerun
    /// then.
    /// </summary>
    [Activity(Label = "Escola Exemplo App", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait,Theme = "@style/CustomTheme")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Forms.Init has to run before LoadApplication, which builds the shared App.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
            var prefEscola = Android.App.Application.Context.GetSharedPreferences("Escola", FileCreationMode.Private);
            var prefEditEscola = prefEscola.Edit();
            prefEditEscola.PutString("Escola", "");
            // Commit writes to storage synchronously; the same edit, put and commit steps repeat
            // for each remaining file.
            prefEditEscola.Commit();
            var prefNome = Android.App.Application.Context.GetSharedPreferences("NomeAluno", FileCreationMode.Private);
            var prefEditNome = prefNome.Edit();
            prefEditNome.PutString("NomeAluno", "");
            prefEditNome.Commit();
            var prefCodigo = Android.App.Application.Context.GetSharedPreferences("Codigo", FileCreationMode.Private);
            var prefEditCodigo = prefCodigo.Edit();
            prefEditCodigo.PutString("Codigo", "");
            prefEditCodigo.Commit();
            var prefFoto = Android.App.Application.Context.GetSharedPreferences("Foto", FileCreationMode.Private);
            var prefEditFoto = prefFoto.Edit();
            prefEditFoto.PutString("Foto", "");
            prefEditFoto.Commit();
            var prefCurso = Android.App.Application.Context.GetSharedPreferences("Curso", FileCreationMode.Private);
            var prefEditCurso = prefCurso.Edit();
            prefEditCurso.PutString("Curso", "");
            prefEditCurso.Commit();
            var prefToken = Android.App.Application.Context.GetSharedPreferences("Token", FileCreationMode.Private);
            var prefEditToken = prefToken.Edit();
            prefEditToken.PutString("Token", "");
            prefEditToken.Commit();
            var prefEtapa = Android.App.Application.Context.GetSharedPreferences("Etapa", FileCreationMode.Private);
            var prefEditEtapa = prefEtapa.Edit();
            prefEditEtapa.PutString("Etapa", "");
            prefEditEtapa.Commit();
            var prefTurma = Android.App.Application.Context.GetSharedPreferences("Turma", FileCreationMode.Private);
            var prefEditTurma = prefTurma.Edit();
            prefEditTurma.PutString("Turma", "");
            prefEditTurma.Commit();
            // Started last, once every key has been cleared.
            StartService(new Android.Content.Intent(this, typeof(SimpleService)));

        }
    }
}
