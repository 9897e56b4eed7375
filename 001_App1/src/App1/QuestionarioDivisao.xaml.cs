/*
 * Lists the questions of one questionnaire block for a student under a chosen phase and opens the
 * question the user taps. The constructor fills the header from its arguments and starts GetAsync
 * without awaiting it. GetAsync downloads a JSON array of questions, wraps each one in
 * DadosQuestionarioDivisao and binds the list, or shows the semDados view when nothing comes back.
 * A tap forwards the page's context, plus the row's IdBloco and IdQuestao, to
 * QuestionarioResposta.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
	public partial class QuestionarioDivisao : ContentPage
	{

		/// <summary>
		/// Filled once by GetAsync in response order and then used as the list's ItemsSource.
		/// </summary>
		List<DadosQuestionarioDivisao> dadosList = new List<DadosQuestionarioDivisao>();


		public QuestionarioDivisao(string tituloRelatorio, string titulo, string token, string escola, string etpa, string curso, string serie, string turma, string codigo, string nomeAluno, string fotoAluno, string idQuestionario, string idBloco, string indImg, string indTexto, string fase,string descriFase,string pg)
		{

			InitializeComponent();
			activ.IsRunning = true;
			ActivityIndicatorLayout.IsVisible = true;

			Title = titulo;
			NomeAluno.Text = "Nome: " + nomeAluno;
			TurmaAluno.Text = "Turma: " + turma;
			tituloQuest.Text = tituloRelatorio;
			imgFoto.Source = fotoAluno;
			txtDescriFase.Text = descriFase;
			// pg goes into the query and is also forwarded unchanged to each QuestionarioResposta
			// opened from here.
			GetAsync(token, escola, etpa, codigo, idQuestionario, idBloco, fase,pg);


			list.ItemSelected += async (sender, e) =>
			{
				var Itens = e.SelectedItem as DadosQuestionarioDivisao;

				if (e.SelectedItem == null)
					return;

				// Rows with an empty IdQuestao are not opened, but a null IdQuestao is not equal
				// to "" and still navigates. This call passes "0" and the question id in the
				// positions where QuestionarioDados passes "1" and "0".
				if (Itens.IdQuestao != "") { 
				await Navigation.PushAsync(new QuestionarioResposta(tituloRelatorio, titulo, token, escola, etpa, curso, serie, turma, codigo, nomeAluno, fotoAluno, idQuestionario, Itens.IdBloco, "0", Itens.IdQuestao, indImg, indTexto, fase,descriFase,pg));
}
				
				((ListView)sender).SelectedItem = null;
			};
		}

		/// <summary>
		/// Sends divisao=1 and relativo=0 with an empty token value, because the token argument is
		/// not put into the query. A non-success status throws from EnsureSuccessStatusCode, so the
		/// lines after it do not run and the indicator stays visible.
		/// </summary>
		public async void GetAsync(string token, string escola, string etapa, string codigo, string idQuestionario, string idBloc, string fase,string pg)
		{

			var uri = string.Format("https://api.schoolportal.example/SchoolPortalAPI/questionario/Questoes/json?" +
				"token=&escola=" + escola + "&idQuestionario=" + idQuestionario + "&idBloco=" + idBloc + "&divisao=1&relativo=0" +
				"&codigo=" + codigo + "&etapa=" + etapa + "&fase=" + fase + "&pg="+pg);

			HttpClient httpClient = new HttpClient();
			HttpResponseMessage response = new HttpResponseMessage();
			httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
			response = await httpClient.GetAsync(uri);
			HttpStatusCode statusCode = response.StatusCode;
			response.EnsureSuccessStatusCode();

			JArray o = JArray.Parse(await response.Content.ReadAsStringAsync());
			foreach (var item in o)
			{
				string tokenValido = item.Value<string>("tokenValido");
				string idQuestao = item.Value<string>("idQuestao");
				string idBlock = item.Value<string>("idBloco");
				string titulo = item.Value<string>("titulo");
				string indDivisao = item.Value<string>("indDivisao");
				string descricao = item.Value<string>("descricao");
				string relativoID = item.Value<string>("relativoID");
				string tituloResp = item.Value<string>("tituloResp");
				string imagemResp = item.Value<string>("imagemResp");


				dadosList.Add(new DadosQuestionarioDivisao(tokenValido, idQuestao, titulo, descricao, relativoID, tituloResp, idBlock, imagemResp, indDivisao));


			}
			// An empty response hides the list and shows semDados; the list is still given the
			// empty source, and the indicator is still stopped.
			if (dadosList.Count == 0)
			{
				dadosList.Clear();
				list.IsVisible = false;
				semDados.IsVisible = true;
			}
			list.ItemsSource = dadosList;
			list.HasUnevenRows = true;
			list.ItemTemplate = new DataTemplate(typeof(DadosLayout));

			activ.IsRunning = false;
			ActivityIndicatorLayout.IsVisible = false;
		}

		/// <summary>
		/// Question row: only IdQuestao, IdBloco and Descricao can be read back, while the other
		/// values sit in private fields behind setter-only properties.
		/// </summary>
		public class DadosQuestionarioDivisao
		{
			private string tokenValido;
			private string titulo;
			private string descricao;
			private string relativoId;
			private string tituloResp;
			private string imagemResp;
			private string indDivisao;

			public DadosQuestionarioDivisao(string tokenValidoP, string idQuestaoP, string tituloP, string DescricaoP,
				string RelativoIDP, string TituloRespP, string IdBlocoP, string ImagemRespP, string IndDivisaoP)
			{
				TokenValido = tokenValidoP;
				IdQuestao = idQuestaoP;
				Titulo = tituloP;
				Descricao = DescricaoP;
				RelativoId = RelativoIDP;
				TituloResp = TituloRespP;
				ImagemResp = ImagemRespP;
				IdBloco = IdBlocoP;
				IndDivisao = IndDivisaoP;

			}



			private string TokenValido
			{
				set { tokenValido = value; }
			}
			public string IdQuestao
			{
				get; private set;

			}
			private string Titulo
			{
				set { titulo = value; }

			}
			public string Descricao
			{
				get { return descricao; }
				set { descricao = value; }

			}
			private string RelativoId
			{
				set { relativoId = value; }

			}
			private string TituloResp
			{
				set { tituloResp = value; }

			}
			public string IdBloco
			{
				 get; private set;

			}
			private string ImagemResp
			{
				set { imagemResp = value; }

			}
			private string IndDivisao
			{
				set { indDivisao = value; }

			}




		}
	}
}
