/*
 * Shows one student's questionnaire answers. The constructor fills the header labels and photo,
 * turns on the activity indicator and starts GetAsync without awaiting it. GetAsync builds a query
 * URL, downloads a JSON array and maps each element to a RespostaQuestionarioDivisao in respList.
 * It then binds that list to the ListView with RespLayout cells. When no element has a non-empty
 * answer title, the list is emptied and hidden and semDados is shown instead; any failure in the
 * request or parsing ends in an error alert.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace App1
{
    public partial class QuestionarioResposta : ContentPage
    {
       /// <summary>
       /// Filled by GetAsync and then used directly as the ListView's ItemsSource.
       /// </summary>
       List<RespostaQuestionarioDivisao> respList = new List<RespostaQuestionarioDivisao>();

       public QuestionarioResposta(string tituloRelatorio, string titulo ,string token, string escola, string etpa
               , string curso, string serie, string turma, string codigo, string nomeAluno, string fotoAluno
               ,string idQuestionario, string idBloco, string divisao, string relativo
               , string indImg, string indTexto, string fase, string descriFase, string pg
               )
        {
                InitializeComponent();

            // Turned off again at the end of a successful GetAsync run.
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;

            this.Title = titulo;

                NomeAluno.Text = "Nome: " + nomeAluno;


                    TurmaAluno.Text= "Turma: " + turma;


            tituloQuest.Text = tituloRelatorio;

            imgFoto.Source = fotoAluno;
            txtDescriFase.Text = descriFase;

          

            // Image and text modes exclude each other: "True" gives indTexto "False", and anything
            // else gives "True", including "true" because the comparison is case-sensitive. The
            // caller's indTexto value is therefore never used.
            if (indImg == "True")
            {
                indTexto = "False";
            }
            else { indTexto = "True"; }

            // Not awaited: GetAsync is async void, so the constructor returns while the request
            // runs, and its errors are handled by GetAsync's own try block.
            GetAsync(token, escola, idQuestionario, idBloco, divisao, relativo, codigo
                , etpa, fase, indImg, indTexto,pg);
         }

        public async void GetAsync(string token, string escola, string idQuestionario, string idBloco, string divisao, string relativo
                    ,  string codigo, string etapa, string fase, string indImg, string indTexo, string pg)
        {
   
            // Variável responsável por armazenar a URI que será utilizada na requisição
            var uri = string.Format("https://api.school-portal.example/PortalAPI/questionario/Questoes/json?token=&escola=" + escola +
                                                                                              "&idQuestionario=" + idQuestionario +
                                                                                              "&idBloco=" + idBloco +
                                                                                              "&divisao=1" +
                                                                                              "&relativo=" + relativo +
                                                                                              "&codigo=" + codigo +
                                                                                              "&etapa=" + etapa +
                                                                                              "&fase=" + fase+ "&pg="+ pg);

            // Cria um client
            HttpClient client = new HttpClient();
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
            // Adiciona um USER AGENTE para get da requisição (responsavel que quem esta fazendo a requisição
                client.DefaultRequestHeaders.Add("User-Agent", "Other");
                // A network failure throws here and ends in the alert shown by the catch block.
                response = await client.GetAsync(uri);
                var statuscode = response.StatusCode;


                // A non-2xx status throws here, so only successful bodies reach the JSON parser.
                response.EnsureSuccessStatusCode();
                string result = await response.Content.ReadAsStringAsync();

                // The body must be a JSON array; an object or invalid text throws and is handled
                // by the catch block.
                var jarray = JArray.Parse(result);
           
                // Counts rows that carry an answer title; below, it decides whether anything is
                // shown.
                var i = 0;
            


                foreach (var p in jarray)
                {
                   var tokenValido = p.Value<string>("tokenValido");
                   var idQuestao = p.Value<string>("idQuestao");
                    // Reassigned from each element, so every row keeps the block id returned for
                    // it rather than the requested one.
                    idBloco = p.Value<string>("idBloco");
                    var titulo = p.Value<string>("titulo");
                    var descricao = p.Value<string>("descricao");
                    var indDivisao = p.Value<string>("indDivisao");
                    var relativoID = p.Value<string>("relativoID");
                    var tituloResp = p.Value<string>("tituloResp");
                    // The image URL is the school folder plus the returned file name; a missing
                    // imagemResp key gives null, so the URL ends with the school id and a slash.
                    var imagemResp = "http://docs.school-portal.example/colegios/"+escola+"/"+ p.Value<string>("imagemResp");

                   // A missing tituloResp key gives null, which differs from "" and is counted.
                   if (tituloResp!="")
                    {
                        i = i + 1;
                    }

                   // Convert.ToBoolean reads "True"/"False" case-insensitively and maps null to
                   // false; other text throws FormatException. For example, indImg "True" with
                   // indTexo "False" gives IndImg true and IndTexto false.
                   respList.Add(new RespostaQuestionarioDivisao(tokenValido, idQuestao, titulo, descricao, relativoID, "Resposta: " +tituloResp, idBloco, imagemResp, indDivisao, Convert.ToBoolean(indImg), Convert.ToBoolean(indTexo)));

                }
                if (respList.Count == 0)
                {
                    respList.Clear();
                    list.IsVisible = false;
                    semDados.IsVisible = true;
                }
                // Rows exist but none has an answer: three rows all with tituloResp "" leave i at
                // 0, so the list is emptied and replaced by semDados.
                if (i == 0)
                {
                    respList.Clear();
                    list.IsVisible = false;
                    semDados.IsVisible = true;
                }
                // Runs even after clearing, so in the no-data case the hidden list is bound to an
                // empty source.
                list.ItemsSource = respList;
                list.HasUnevenRows = true;
                // Each row gets a new RespLayout cell; HasUnevenRows lets those cells size their
                // own height.
                list.ItemTemplate = new DataTemplate(typeof(RespLayout));
                list.SeparatorColor = Color.Black;

                System.GC.Collect(); //forçando garbage collector
                activ.IsRunning = false;
                ActivityIndicatorLayout.IsVisible = false;
            }
            catch
            {
                await DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
            }
            }

            /// <summary>
            /// Row model for the ListView. Only the public properties Titulo, TituloResp,
            /// ImagemResp, IndImg and IndTexto can be reached by Xamarin.Forms bindings; the
            /// private ones just hold the remaining fields.
            /// </summary>
            public class RespostaQuestionarioDivisao
            {
                public RespostaQuestionarioDivisao(string tokenValido, string idQuestao, string titulo, string descricao, string relativoID, string tituloResp, string idBloco, string imagemResp, string indDivisao, bool indImg, bool indTexto)
                {
                    TokenValido = tokenValido;
                    IdQuestao = idQuestao;
                    IdBloco = idBloco;
                    Titulo = titulo;
                    Descricao = descricao;
                    IndDivisao = indDivisao;
                    RelativoId = relativoID;
                    // Receives text already prefixed with "Resposta: " by GetAsync, so a row
                    // without an answer still shows that prefix.
                    TituloResp = tituloResp;
                    ImagemResp = imagemResp;
                    IndImg = indImg;
                    IndTexto = indTexto;
                }

                string TokenValido { set; get; }
                string IdQuestao { set; get; }
                public string Titulo { set; get; }
                string Descricao { set; get; }
                string RelativoId { set; get; }
                public string TituloResp { set; get; }
                string IdBloco { set; get; }
                public string ImagemResp { set; get; }
                string IndDivisao { set; get; }
                public bool IndImg { set; get; }
                public bool IndTexto { set; get; }
            }

        }
}
