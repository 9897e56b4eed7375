/*
 * Shows one student's questionnaire blocks and lets the user pick a phase before opening a block.
 * The constructor starts GetAsync without awaiting it. GetAsync downloads a JSON array and turns
 * each element into a DadosQuestionario row for the list. It reads the phase options only from the
 * first element into descriFases, and the first phase also seeds the button text. The phase button
 * rewrites its own text from an action sheet, and a list tap maps that text back to a phase code
 * before pushing QuestionarioDivisao or QuestionarioResposta with fase and descriFase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
	public partial class QuestionarioDados : ContentPage
	{
		List<DadosQuestionario> dadosList = new List<DadosQuestionario>();
		/// <summary>
		/// Phase options from the first response element only. The action sheet lists their
		/// Descricao values, and a list tap finds Fase by matching Descricao against the button
		/// text.
		/// </summary>
		List<DescriFases> descriFases = new List<DescriFases>();

		/// <summary>
		/// Phase code and label handed to the next page; they keep their earlier values until a tap
		/// finds a phase whose Descricao equals the button text.
		/// </summary>
		private string fase = "0";
		private string descriFase = "";
	
		public QuestionarioDados(string token, string escola, string etpa, string curso, string serie, string turma, string codigo, string nomeAluno, string fotoAluno)
		{

			InitializeComponent();
			btPrincipal.HeightRequest = 30;
			txtRodape.Text = nomeAluno;
			activ.IsRunning = true;
			ActivityIndicatorLayout.IsVisible = true;

			// Not awaited, so the constructor returns while the request runs and the list and
			// phase button fill in later; a tap before then finds descriFases empty.
			GetAsync(token, escola, etpa, curso, codigo, turma);


			list.ItemSelected += async (sender, e) =>
			{
				var Itens = e.SelectedItem as DadosQuestionario;


				// The loop has no break, so if two phases share a description the last one wins;
				// if none matches, fase and descriFase keep what they held before.
				foreach (DescriFases faseItem in descriFases)
				{

					if (faseItem.Descricao == btPrincipal.Text)
					{

						fase = faseItem.Fase;
						descriFase = faseItem.Descricao;
					}

				}

				if (e.SelectedItem == null)
					return;
				// Case-sensitive string test against "True"; any other value, null included, opens
				// QuestionarioResposta instead of the division list.
				if (Itens.IndDivisao == "True")

					await Navigation.PushAsync(new QuestionarioDivisao(Itens.DescricaoBloco, Itens.Titulo, token, escola, etpa, curso, serie, turma, codigo, nomeAluno, fotoAluno, Itens.IdQuestionario, Itens.IdBloco, Itens.IndImagem, Itens.IndTexto, fase, descriFase,"1"));
				else
					await Navigation.PushAsync(new QuestionarioResposta(Itens.DescricaoBloco, Itens.Titulo, token, escola, etpa, curso, serie, turma, codigo, nomeAluno, fotoAluno, Itens.IdQuestionario, Itens.IdBloco, "1", "0", Itens.IndImagem, Itens.IndTexto, fase, descriFase, "0"));


				((ListView)sender).SelectedItem = null;
			};


			btPrincipal.Clicked += async (sender, e) =>
			{

				// Every phase description becomes a choice; choosing cancel returns the cancel
				// text "Cancelar", and dismissing the sheet any other way returns null.
				var action = await DisplayActionSheet(
				   "Escolha a Fase",
				   "Cancelar",
				   null,
				   descriFases.Select(descriFases => descriFases.Descricao).ToArray());
				if (action == null) return;

				switch (action)
				{

					case "Cancelar":                                              // Cancel
						break;

					default:

						// The choice is kept only while a connection is reported; the button text
						// is the sole record of the chosen phase and is read later by the list tap
						// handler.
						if (CrossConnectivity.Current.IsConnected)
						{

							btPrincipal.Text = action;
						}

						else
						{

							DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
						}

						break;
				}
			};
		}

		/// <summary>
		/// Builds the query from the page arguments, with serie left empty and codigo sent as both
		/// mat and aluno, then fills the page from the returned array.
		/// </summary>
		public async void GetAsync(string token, string escola, string etapa, string curso, string codigo, string turma)
		{
			try
			{

			var uri = string.Format("https://api.schoolportal.example/SchoolPortalAPI/questionario/dadosQuestionario/json?" +
				"token=" + token + "&escola=" + escola + "&etapa=" + etapa + "&curso=" + curso +
				"&serie=&mat=" + codigo + "&turma=" + turma + "&req=0&aluno=" + codigo);
			HttpClient httpClient = new HttpClient();
			HttpResponseMessage response = new HttpResponseMessage();
			httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
			response = await httpClient.GetAsync(uri);
			HttpStatusCode statusCode = response.StatusCode;
			response.EnsureSuccessStatusCode();

			JArray o = JArray.Parse(await response.Content.ReadAsStringAsync());

			int i = 0, j = 0;
			foreach (var item in o)
			{
				JToken fases = item["fases"];
				string titulo = item.Value<string>("titulo");
				string descricao = item.Value<string>("descricao");
				string tokenValido = item.Value<string>("tokenValido");
				string idQuestionario = item.Value<string>("idQuestionario");
				string indImagem = item.Value<string>("indImagem");
				string textoResp = item.Value<string>("textoResp");
				string indPeriodo = item.Value<string>("indPeriodo");
				string idBloco = item.Value<string>("idBloco");
				string tituloBloco = item.Value<string>("tituloBloco");
				string descricaoBloco = item.Value<string>("descricaoBloco");
				string indDivisao = item.Value<string>("indDivisao");

				// Only the first element's fases array is read; the fases of later elements are
				// never used.
				if (i == 0)
				{
					foreach (var item2 in fases)
					{
						string descrFases = item2.Value<string>("descricao");
						string fase = item2.Value<string>("fase");

						// After the loop descriFase holds the last phase's label while the button
						// shows the first one; a later tap matches on the button text to bring
						// them back in line.
						descriFase = descrFases;


						descriFases.Add(new DescriFases(descrFases, fase));
						// j makes the first phase the default: for fases [A, B] the button shows
						// A, and the title and description come from that same first element.
						if (j == 0)
						{
							btPrincipal.Text = descrFases;
							tituloQuest.Text = titulo;
							descricaoTitulo.Text = descricao;
							j++;
						}
					}
				}


				i++;
				dadosList.Add(new DadosQuestionario(tokenValido, idQuestionario, titulo, descricao, indImagem, textoResp, indPeriodo, idBloco, tituloBloco, descricaoBloco, indDivisao));


			}
			list.ItemsSource = dadosList;
			list.HasUnevenRows = true;
			list.ItemTemplate = new DataTemplate(typeof(QuestionarioDadosLayout));

			// Reached only on success; on any exception the catch shows the alert and the activity
			// indicator keeps running.
			activ.IsRunning = false;
			ActivityIndicatorLayout.IsVisible = false;
			}
			catch
			{
				await DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
			}

		}
		/// <summary>
		/// One list row. Setter-only properties store their values in private fields that cannot be
		/// read from outside. IndTexto is filled from the response's textoResp value.
		/// </summary>
		public class DadosQuestionario
		{
			private string tokenValido;
			private string descricao;
			private string indPeriodo;
			private string tituloBloco;

			public DadosQuestionario(string tokenValidoP, string idQuestionarioP, string tituloP, string DescricaoP,
				string IndImagemP, string IndTextoP, string IndPeriodoP, string IdBlocoP, string TituloBlocoP, string DescricaoBlocoP, string IndDivisaoP)
			{
				TokenValido = tokenValidoP;
				IdQuestionario = idQuestionarioP;
				Titulo = tituloP;
				Descricao = DescricaoP;
				IndImagem = IndImagemP;
				IndTexto = IndTextoP;
				IndPeriodo = IndPeriodoP;
				IdBloco = IdBlocoP;
				TituloBloco = TituloBlocoP;
				DescricaoBloco = DescricaoBlocoP;
				IndDivisao = IndDivisaoP;

			}



			private string TokenValido
			{
				set { tokenValido = value; }
			}
			public string IdQuestionario
			{
				get; private set;

			}
			public string Titulo
			{
				get; private set;

			}
			private string Descricao
			{
				set { descricao = value; }

			}
			public string IndImagem
			{
				get; private set;

			}
			public string IndTexto
			{
				get; private set;

			}
			private string IndPeriodo
			{
				set { indPeriodo = value; }

			}
			public string IdBloco
			{
				get; private set;

			}
			private string TituloBloco
			{
				set { tituloBloco = value; }

			}
			public string DescricaoBloco
			{
				 get; private set;

			}
			public string IndDivisao
			{
				get; private set;

			}

		}
		public class DescriFases
		{

			public DescriFases(string descricaoP, string faseP)
			{
				Descricao = descricaoP;
				Fase = faseP;
			}



			public string Descricao
			{
				get;
				private set;
			}
			public string Fase
			{
				get; private set;
			}
		}

	}
	/// <summary>
	/// Row cell that rebuilds its whole view on each binding change and shows only DescricaoBloco,
	/// as a small bold gray label.
	/// </summary>
	public class QuestionarioDadosLayout : ViewCell
	{
		protected override void OnBindingContextChanged()
		{

			base.OnBindingContextChanged();
			// dynamic defers the property lookup to run time, so any bound object with a
			// DescricaoBloco property works, and one without it throws when the cell binds.
			var item = (dynamic)BindingContext;

			var descricaoBloco1 = new Label
			{

				Text = item.DescricaoBloco,

				TextColor = Color.Gray,
				FontFamily = "HelveticaNeue-Medium",
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,

			};

			var layout = (new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(5, 10, 5, 10),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { descricaoBloco1 }
			});
			descricaoBloco1.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

			layout.Padding = new Thickness(5, 10, 5, 10);

			View = layout;
		}


	}
}
