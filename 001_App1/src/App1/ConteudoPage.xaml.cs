using Xamarin.Forms;

namespace App1
{
    /// <summary>
    /// Mostra o conteúdo completo de uma aula e a tarefa, abertos pela lista de pgConteudo.
    /// </summary>
    public partial class ConteudoPage : ContentPage
    {
        public ConteudoPage(string title, string contPage, string conteudo)
        {
            InitializeComponent();
            Title = title;
            txtConteudo.Text = contPage;
            txtTarefa.Text = conteudo;
        }
    }
}
