using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(App1.Droid.ClipBoard))]
namespace App1.Droid
{
    /// <summary>
    /// IClipBoard on Android: the system clipboard, the eight student values that SimpleService
    /// reads (each in its own preferences file named as its key, the files MainActivity resets)
    /// and the screen height.
    /// </summary>
    public class ClipBoard : IClipBoard
    {
        public void Cut(string selectedtext)
        {
            var clipboard = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewPlainText("", selectedtext);
        }

        public string dados(string escola, string nomeAluno, string codigo, string foto, string curso, string token, string etapa, string turma)
        {
            gravar("Escola", escola);
            gravar("NomeAluno", nomeAluno);
            gravar("Codigo", codigo);
            gravar("Foto", foto);
            gravar("Curso", curso);
            gravar("Token", token);
            gravar("Etapa", etapa);
            gravar("Turma", turma);
            return "";
        }

        // The screen height in dp, as text.
        public string dispositivoSize()
        {
            var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            return ((int)(metrics.HeightPixels / metrics.Density)).ToString();
        }

        static void gravar(string chave, string valor)
        {
            var pref = Android.App.Application.Context.GetSharedPreferences(chave, FileCreationMode.Private);
            var prefEdit = pref.Edit();
            prefEdit.PutString(chave, valor);
            prefEdit.Commit();
        }
    }
}
