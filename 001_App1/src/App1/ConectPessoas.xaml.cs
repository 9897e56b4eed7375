/*
 * Lists the teachers a student can message, read from the portal's listarPessoas service, and
 * opens a Conect page for the one tapped. The constructor fills the header, sets the row template
 * and the tap handler, then starts montarLista without awaiting it. montarLista adds one
 * PessoasList per entry of the reply's lista to the ListPessoas field and binds that list. A
 * retorno of "False" sends the user to Login instead. Each row keeps its JSON entry, which the tap
 * handler reads to build Conect.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Layout;

namespace App1
{
    /// <summary>
    /// Lista os professores com quem o aluno pode conversar; um toque abre a conversa (Conect).
    /// </summary>
    public partial class ConectPessoas : ContentPage
    {
        /// <summary>
        /// Image holds the entry's sexo value, not a file name; Pessoa keeps the whole entry for
        /// the tap handler.
        /// </summary>
        public class PessoasList
        {
            public PessoasList(string title, string image, JToken pessoa)
            {
                Title = title;
                Image = image;
                Pessoa = pessoa;
            }
            public string Title { get; private set; }
            public string Image { get; private set; }
            public JToken Pessoa { get; private set; }
        }

        List<PessoasList> ListPessoas = new List<PessoasList>();

        public ConectPessoas(string escola, string nomeAluno, string codigo, string foto, string curso, string token)
        {
            InitializeComponent();
            if (Device.OS != TargetPlatform.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            txtNome.Text = nomeAluno;
            txtCurso.Text = curso;
            imgFoto.Source = foto;
            // Throws KeyNotFoundException when no "tur" property has been stored.
            var turma = Application.Current.Properties["tur"].ToString();

            list.ItemTemplate = new DataTemplate(typeof(LayoutDinamico));
            list.ItemSelected += async (sender, e) =>
            {
                var item = e.SelectedItem as PessoasList;
                // Clearing SelectedItem below raises ItemSelected again with null; this return
                // ends that second call.
                if (item == null)
                    return;
                var p = item.Pessoa;
                await Navigation.PushAsync(new Conect(nomeAluno, codigo, foto, curso, token, p.Value<string>("professor_nome"), p.Value<string>("sexo"), escola, turma, p.Value<string>("coddis"), p.Value<string>("subdis"), p.Value<int>("idProfessor"), p.Value<int>("idUsuario"), p.Value<string>("disciplina_nome"), p.Value<string>("indResposta")));
                ((ListView)sender).SelectedItem = null;
            };

            montarLista(escola, codigo, token, removerAcentos.remover(turma), removerAcentos.remover(curso));
        }

        public async void montarLista(string escola, string codigo, string token, string turma, string curso)
        {
            string retorno = "";
            ActivityIndicatorLayout.IsVisible = true;
            activ.IsRunning = true;
            try
            {
                var url = "https://api.portal-escolar.example/PortalAPI/Mensagens/listarPessoas/json?" + "token=" + token + "&escola=" + escola + "&codigo=" + codigo + "&turma=" + turma + "&curso=" + curso;
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                var response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                // Wrapping the reply object in brackets makes a one-element array, so the loop
                // body runs once.
                foreach (JToken conteudo in JArray.Parse("[" + content + "]"))
                {
                    retorno = conteudo["resultado"].Value<string>("retorno");
                    if (retorno != "False")
                    {
                        foreach (JToken pessoa in conteudo["lista"])
                        {
                            var qtde = pessoa.Value<string>("qtde");
                            // Professor "P", discipline "D" and qtde "3" give "P - D (3)"; a qtde
                            // of null or "0" adds no count.
                            var title = pessoa.Value<string>("professor_nome") + " - " + pessoa.Value<string>("disciplina_nome") + (qtde != null && qtde != "0" ? " (" + qtde + ")" : "");
                            ListPessoas.Add(new PessoasList(title, pessoa.Value<string>("sexo"), pessoa));
                        }
                        // ListPessoas is never cleared, so each call appends to the rows already
                        // there.
                        list.ItemsSource = ListPessoas;
                    }
                }
                if (retorno == "False")
                {
                    // The alert's only button, OK, returns false, so Login is inserted beneath
                    // this page and the pop shows it.
                    if (await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK") == false)
                    {
                        Navigation.InsertPageBefore(new Login("1"), this);
                        await Navigation.PopAsync();
                    }
                }
            }
            catch
            {
            }
            // Reached after success or after any swallowed failure, so the indicator is hidden
            // either way.
            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;
        }
    }
}
