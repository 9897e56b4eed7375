/*
 * Shows one student's school records in a single list that switches between three feeds (absences,
 * occurrences and notices). Each feed is loaded over HTTP from a portal API, using the session
 * token and the student fields kept in Application.Current.Properties. The constructor styles the
 * tab buttons for each platform, starts loading the side-menu student list, the unread-notice
 * badge and the absences feed, then wires the handlers. Every feed load goes through conteudo,
 * which shows a busy overlay and awaits GetAsync. GetAsync branches on its tipo argument to build
 * the student menu, update the badge, or rebuild litsComunicado and rebind the ListView. Picking a
 * student in the menu rewrites the shared properties and reloads that student's absences and
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Layout;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Geolocator;
using System.Threading.Tasks;
using Plugin.Connectivity;


namespace App1
{
	public partial class Comunicados : MasterDetailPage
	{
		/// <summary>
		/// Backs the side-menu ListView. The "aluno" branch of GetAsync fills it, and this class
		/// only ever appends to it.
		/// </summary>
		List<NomeAluno> AlunosList = new List<NomeAluno>();
		/// <summary>
		/// The shared list behind list.ItemsSource for whichever feed is showing. GetAsync clears
		/// it when clear is "True", and every caller here passes "True", so each load replaces the
		/// previous feed.
		/// </summary>
		List<ComunicadosList>litsComunicado =new List<ComunicadosList>();
		/// <summary>
		/// Reset to 1 on each feed switch. The request URLs hard-code pagina=1 rather than reading
		/// this field.
		/// </summary>
		protected int pagina = 1;
		public Comunicados(string token)
		{
			// Properties is a dictionary, so these keys must be set before the page is built or
			// the indexer throws. The values are captured once; only the notices handler refreshes
			// them, and the other handlers read Properties directly.
			var NomeAluno = Application.Current.Properties["NomeAluno"];
			var Codigo = Application.Current.Properties["Codigo"];
			var Escola = Application.Current.Properties["Escola"];
			var Etapa = Application.Current.Properties["Etapa"];
			var Turma = Application.Current.Properties["Turma"];
		

			// Must run before any named XAML element such as btFaltas or testePage is touched.
			InitializeComponent();

			// On Android the navigation back button is hidden for this page. The three tabs are
			// sized 110 wide there, while iOS uses 100 for two of them.
			if (Device.OS == TargetPlatform.Android) {
				NavigationPage.SetHasBackButton (this, false);
				btComunicados.HeightRequest = 35;
				btComunicados.WidthRequest = 110;

				btFaltas.HeightRequest = 35;
				btFaltas.WidthRequest = 110;

				btOcorrencias.HeightRequest = 35;
				btOcorrencias.WidthRequest = 110;
			} else if (Device.OS == TargetPlatform.iOS) {
				btComunicados.HeightRequest = 35;
				btComunicados.WidthRequest = 100;

				btFaltas.HeightRequest = 35;
				btFaltas.WidthRequest = 100;

				btOcorrencias.HeightRequest = 35;
				btOcorrencias.WidthRequest = 110;
			}
			// Windows Phone gets negative spacing on three layouts; other platforms keep the XAML
			// values.
			if (Device.OS == TargetPlatform.WinPhone) {
				testePage.Spacing = -30;
				testePage2.Spacing = -35;
				testePage3.Spacing = -10;
			}

			txtRodape.Text = NomeAluno.ToString();

			// aluno is async void, so the constructor does not wait and the side menu fills in
			// later.
			aluno (token, Escola.ToString());

			// Absences is the initial tab: the selected tab is dark blue with white text, and the
			// others are inverted.
			btFaltas.BackgroundColor = Color.FromHex ("#355D90");
			btFaltas.TextColor = Color.White;
			btOcorrencias.BackgroundColor = Color.White;
			btOcorrencias.TextColor = Color.FromHex ("#355D90");
			btComunicados.BackgroundColor = Color.White;
			btComunicados.TextColor = Color.FromHex ("#355D90");

			// "Tipo" records the current feed; GetAsync may later overwrite it with "Fim".
			Application.Current.Properties ["Tipo"] = "Faltas";
			pagina = 1;
			// Connectivity is checked only here and in each tab handler. When offline no feed
			// loads, and the alert is not awaited.
			var Conexao = CrossConnectivity.Current.IsConnected;
			if (Conexao == true) {
				conteudo ("True", "Faltas", "https://api.portalescolar.example/PortalAPI/Aluno/Aulas/JSON?token=" + token + "&escola=" + Application.Current.Properties ["Escola"].ToString () +
				"&etapa=" + Application.Current.Properties ["Etapa"].ToString () + "&turma=" + Application.Current.Properties ["Turma"].ToString () + "&codigo=" + Application.Current.Properties ["Codigo"].ToString () + "&qtde=100&pagina=1");
			} else {
				DisplayAlert ("Erro", "Verifique sua Conexão com a internet", "OK");
			}
			// Runs whether or not the device is online; notificacoes swallows its own errors.
			notificacoes (token, Escola.ToString (), Codigo.ToString ());
			// Each tab handler first disables the other two tabs. conteudo re-enables all three
			// after GetAsync finishes or fails, so the other tabs cannot be pressed while a load
			// is running.
			btFaltas.Clicked+= async (sender, e) => {
				btOcorrencias.IsEnabled = false;
				btComunicados.IsEnabled = false;
				btFaltas.BackgroundColor = Color.FromHex ("#355D90");
				btFaltas.TextColor = Color.White;
				btOcorrencias.BackgroundColor = Color.White;
				btOcorrencias.TextColor = Color.FromHex ("#355D90");
				btComunicados.BackgroundColor = Color.White;
				btComunicados.TextColor = Color.FromHex ("#355D90");
				Application.Current.Properties ["Tipo"] = "Faltas";
				pagina = 1;
				Conexao = CrossConnectivity.Current.IsConnected;
				if (Conexao == true) {
				conteudo ("True", "Faltas", "https://api.portalescolar.example/PortalAPI/Aluno/Aulas/JSON?token=" + token + "&escola=" + Application.Current.Properties ["Escola"].ToString () +
				"&etapa=" + Application.Current.Properties ["Etapa"].ToString () + "&turma=" + Application.Current.Properties ["Turma"].ToString () + "&codigo=" + Application.Current.Properties ["Codigo"].ToString () + "&qtde=100&pagina=1");
				} else {
				DisplayAlert ("Erro", "Verifique sua Conexão com a internet", "OK");
				}
			};
			// The occurrences request asks for 30 items and, unlike absences, sends no turma.
			btOcorrencias.Clicked += async(sender, e) => {
				btFaltas.IsEnabled = false;
				btComunicados.IsEnabled = false;
				btFaltas.BackgroundColor = Color.White;
				btFaltas.TextColor = Color.FromHex ("#355D90");
				btOcorrencias.BackgroundColor = Color.FromHex ("#355D90");
				btOcorrencias.TextColor = Color.White;
				btComunicados.BackgroundColor = Color.White;
				btComunicados.TextColor = Color.FromHex ("#355D90");
				Application.Current.Properties ["Tipo"] = "Ocorrencias";
				pagina = 1;
				Conexao = CrossConnectivity.Current.IsConnected;
				if (Conexao == true) {
				
				conteudo ("True", "Ocorrencias", "https://api.portalescolar.example/PortalAPI/Aluno/Ocorrencias/json?token=" + token + "&escola=" + Application.Current.Properties ["Escola"].ToString () +
				"&etapa=" + Application.Current.Properties ["Etapa"].ToString () + "&codigo=" + Application.Current.Properties ["Codigo"].ToString () + "&qtde=30&pagina=1");
				} else {
				DisplayAlert ("Erro", "Verifique sua Conexão com a internet", "OK");
				}
			};

			// Re-reads the five captured values because choosing a student in the menu may have
			// changed these properties since construction; the URL below uses the fresh values.
			btComunicados.Clicked += async(sender, e) => {
				NomeAluno = Application.Current.Properties ["NomeAluno"];
				Codigo = Application.Current.Properties ["Codigo"];
				Escola = Application.Current.Properties ["Escola"];
				Etapa = Application.Current.Properties ["Etapa"];
				Turma = Application.Current.Properties ["Turma"];
				btFaltas.IsEnabled = false;
				btOcorrencias.IsEnabled = false;
				btFaltas.BackgroundColor = Color.White;
				btFaltas.TextColor = Color.FromHex ("#355D90");
				btOcorrencias.BackgroundColor = Color.White;
				btOcorrencias.TextColor = Color.FromHex ("#355D90");
				btComunicados.BackgroundColor = Color.FromHex ("#355D90");
				btComunicados.TextColor = Color.White;
				// GetAsync compares tipo only with "aluno", "notificacoes", "Faltas" and
				// "Ocorrencias", so this value takes its else branches and is parsed as titled
				// items with a url.
				Application.Current.Properties ["Tipo"] = "Comunidados";
				pagina = 1;
				Conexao = CrossConnectivity.Current.IsConnected;
				if (Conexao == true) {
				conteudo ("True", "Comunidados", "https://api.portalescolar.example/PortalAPI/Aluno/Comunicados/json?token=" + token + "&escola=" + Escola.ToString () +
				"&etapa=" + Etapa.ToString () + "&codigo=" + Codigo.ToString () + "&qtde=100&pagina=1");
				} else {
				DisplayAlert ("Erro", "Verifique sua Conexão com a internet", "OK");
				}
			};
			// Tapping a row opens its Url in a Web page when the Url is not empty. Absence rows
			// and the empty-feed placeholder carry an empty Url, so tapping them only deselects
			// the row.
			list.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) => {

				if (e.SelectedItem == null)
					return;

				string nome = Application.Current.Properties ["NomeAluno"].ToString ();
				string codigo = Application.Current.Properties ["Codigo"].ToString ();
				string escola = Application.Current.Properties ["Escola"].ToString ();
				string etapa = Application.Current.Properties ["Etapa"].ToString ();
				string turma = Application.Current.Properties ["Turma"].ToString ();
				string tokenComunicado = Application.Current.Properties ["Token"].ToString ();
				var varComunicadosList = e.SelectedItem as ComunicadosList;
				if (varComunicadosList.Url != "") {
					Navigation.PushAsync (new Web (varComunicadosList.Url));

					// An unread row (mail1.png) is marked read only on the device: the icon
					// changes and the badge count drops, but nothing is sent to the server here.
					if (varComunicadosList.Image == "mail1.png") {
						varComunicadosList.Image = "mail0.png";
						// ComunicadosList raises no change notifications, so the row is redrawn by
						// reassigning the source and, one second later, assigning a fresh
						// template. Returning false makes the timer fire only once.
						list.ItemsSource = litsComunicado;
						Xamarin.Forms.Device.StartTimer( TimeSpan.FromSeconds(1), () =>
						{
							this.list.ItemTemplate = new DataTemplate(typeof(LayoutDinamico));
							return false;
						});

						// Badge text is parsed as a number, so "3" becomes 2 and is stored back
						// under "not". If it was already 0, contNotAtu stays 0 and the badge is
						// hidden. Non-numeric text would make Convert.ToInt32 throw.
						var contNot = Convert.ToInt32 (notific.Text);
						var contNotAtu=0;
						if (contNot>0) {
							contNotAtu = contNot - 1;
						
							notific.Text = contNotAtu.ToString();
							Application.Current.Properties ["not"] = contNotAtu.ToString ();
						}
						if (contNotAtu == 0) {
							notific.IsVisible = false;
							imgNotif.IsVisible = false;
						} 
					} 
				}

				((ListView)sender).SelectedItem = null; // de-select the row
			};
		}
		/// <summary>
		/// Row model for the feed list. Image holds an icon file name, and Url is the page opened
		/// on tap.
		/// </summary>
		public class ComunicadosList
		{
			string title;
			string description;

			public ComunicadosList(string title,string description, string image ,string url)
			{
				Title = title;
				Description = description;
				Image = image;
				Url = url;
			}

			public string Title { get { return title; } set { title = value; } }
			/// <summary>
			/// Write-only, so a binding cannot read Description; only Title, Image and Url are
			/// readable.
			/// </summary>
			public string Description { set { description = value; } }
			public string Image { get; set; }


			public string Url { get; private set; }
		}
		/// <summary>
		/// Entry in the side-menu list. Image holds the photo URL that GetAsync builds from the
		/// record's encryptURL field.
		/// </summary>
		public class NomeAluno
		{
			public NomeAluno(string name,string codigo, string image, string etapa, string curso,string turma, string nomeCurso, string nomeTurma)
			{
				Name = name;
				Codigo = codigo;
				Image = image;
				Etapa = etapa;
				Curso = curso;
				Turma = turma;
				NomeCurso=nomeCurso;
				NomeTurma=nomeTurma;
			}

			public string Name { get; private set; }

			public string NomeCurso { get; private set; }

			public string NomeTurma { get; private set; }

			public string Codigo { get; private set; }

			public string Image { get; private set; }

			public string Etapa { get; private set; }

			public string Curso { get; private set; }

			public string Turma { get; private set; }
		}

		/// <summary>
		/// GetAsync catches its own exceptions, so this async void wrapper needs no handler of its
		/// own.
		/// </summary>
		public async void aluno(string token, string escola)
		{
			await GetAsync("True","aluno", "https://api.portalescolar.example/PortalAPI/Aluno/Lista/json?token="+token+"&escola="+escola+ "");

		}

		public async void notificacoes(string token,string escola, string codigo)
		{
			try {
				await GetAsync ("True", "notificacoes", "https://api.portalescolar.example/PortalAPI/Aluno/AvisoComunicados?token=" + token + "&Escola=" + escola + "&Codigo=" + codigo + "");

			} catch{
			}
		}
		/// <summary>
		/// When clear is "False" the overlay is transparent; otherwise it is black. Once GetAsync
		/// finishes or throws, all three tabs are re-enabled and the overlay is hidden.
		/// </summary>
		public async void conteudo(string clear, string tipo, string url)
		{
			if (clear == "False") {
				ActivityIndicatorLayout.BackgroundColor = Color.Transparent;
			} else {
				ActivityIndicatorLayout.BackgroundColor = Color.Black;
			}
			activ.IsRunning = true;
			ActivityIndicatorLayout.IsVisible = true;
			try {
				await GetAsync(clear, tipo, url);
			} catch  {
			}
			btFaltas.IsEnabled = btOcorrencias.IsEnabled = btComunicados.IsEnabled = true;
			activ.IsRunning = false;
			ActivityIndicatorLayout.IsVisible = false;
		}
		/// <summary>
		/// Downloads endereco and acts on the result according to tipo. Callers use only its side
		/// effects on the page, because nothing is ever added to the returned list. Any exception
		/// shows an error alert and pops to the navigation root.
		/// </summary>
		public async Task<List<string>> GetAsync(string clear, string tipo, string endereco)
		{
			string resp = String.Format(endereco);
			var repositories = new List<string>();
			try {
				var client = new HttpClient();
				HttpResponseMessage response = new HttpResponseMessage();
				// The client is created per call and sends a fixed User-Agent header.
				client.DefaultRequestHeaders.Add ("User-Agent", "Other");
				response = await client.GetAsync (resp);
				var code = response.StatusCode;
				// The body is read before EnsureSuccessStatusCode. A non-success status therefore
				// throws into the catch below, which shows the alert and pops to root.
				var response_string = response.Content.ReadAsStringAsync().Result;
				response.EnsureSuccessStatusCode();
				if (tipo == "aluno") {
					// Expects a JSON array with one object per student.
					foreach (var repo in JArray.Parse (response_string)) {
						string nome = repo.Value<string> ("nome");
						string codigo = repo.Value<string> ("codigo");
						string image = "http://api.portalescolar.example/PortalAPI/AlunoFoto/appFoto?encryptURL=" + repo.Value<string> ("encryptURL");
						string etapa = repo.Value<string> ("etapa");
						string curso = repo.Value<string> ("curso");
						string turma = repo.Value<string> ("turma");
						string nomeCurso = repo.Value<string> ("nomeCurso");
						string nomeTurma = repo.Value<string> ("nomeTurma");
						AlunosList.Add (new NomeAluno (nome, codigo, image, etapa, curso, turma, nomeCurso, nomeTurma));
					}
					// ImageCell template: Name is the main text, Codigo the detail and Image the
					// picture, all drawn in white on the menu.
					DataTemplate myDataTemplate = new DataTemplate(typeof(ImageCell));
					myDataTemplate.SetBinding(ImageCell.TextProperty, new Binding("Name"));
					myDataTemplate.SetBinding(ImageCell.DetailProperty,new Binding("Codigo"));
					myDataTemplate.SetValue(ImageCell.TextColorProperty, Color.White);
					myDataTemplate.SetValue(ImageCell.DetailColorProperty, Color.White);

					myDataTemplate.SetBinding (ImageCell.ImageSourceProperty, new Binding ("Image"));

					Alunos.ItemsSource = AlunosList;
					Alunos.ItemTemplate = myDataTemplate;

					var sair = new Image ();
					sair.Source = "sair";
					sair.HorizontalOptions = LayoutOptions.CenterAndExpand;
					sair.HeightRequest = 15;

					StackLayout layoutSair = new StackLayout() { Spacing = 50 };
					layoutSair.Padding = new Thickness (10, 10, 10, 10);
					layoutSair.VerticalOptions = LayoutOptions.EndAndExpand;
					layoutSair.BackgroundColor = Color.FromHex ("#2A4A73");
					layoutSair.Orientation = StackOrientation.Vertical;

					layoutSair.Children.Add (sair);


					// The student list and the exit bar are appended to Menu each time this branch
					// runs.
					Menu.Children.Add (Alunos);
					Menu.Children.Add (layoutSair);

					// Logout clears every stored property, saves, and stops geolocation (neither
					// call is awaited). It then inserts a Login page below the first page and pops
					// to it; navigation errors are ignored.
					var btSair = new TapGestureRecognizer ();
					btSair.Tapped += async (object sender, EventArgs e) => {
						Application.Current.Properties.Clear ();
						Application.Current.SavePropertiesAsync ();
						CrossGeolocator.Current.StopListeningAsync ();
						try {
							Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
							await Navigation.PopToRootAsync(true);
						} catch {
						}		
					};
					sair.GestureRecognizers.Add (btSair);

					// Picking a student switches the whole page to that student and reloads
					// absences.
					Alunos.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) => {

					btFaltas.BackgroundColor = Color.FromHex ("#355D90");
					btFaltas.TextColor = Color.White;
					btOcorrencias.BackgroundColor = Color.White;
					btOcorrencias.TextColor = Color.FromHex ("#355D90");
					btComunicados.BackgroundColor = Color.White;
					btComunicados.TextColor = Color.FromHex ("#355D90");

						if (e.SelectedItem == null)
							return;
						// Copies the student's fields into the shared properties so later loads
						// and the notices handler use them; Escola and Token keep their values.
						NomeAluno varComunicadosList = e.SelectedItem as NomeAluno;
						Application.Current.Properties ["NomeAluno"] = varComunicadosList.Name;
						Application.Current.Properties ["Codigo"] = varComunicadosList.Codigo;
						Application.Current.Properties["Curso"] = varComunicadosList.Curso;
						Application.Current.Properties["Etapa"] = varComunicadosList.Etapa;
						Application.Current.Properties["Turma"] = varComunicadosList.Turma;
						Application.Current.Properties["Foto"] = varComunicadosList.Image;
						Application.Current.Properties["NomeCurso"] = varComunicadosList.NomeCurso;
						Application.Current.Properties["NomeTurma"] = varComunicadosList.NomeTurma;

						txtRodape.Text = varComunicadosList.Name.ToString ();
						// OnAppearing is called directly, and IsPresented = false closes the side
						// menu.
						OnAppearing ();
						IsPresented = false;
						btFaltas.BackgroundColor = Color.FromHex ("#355D90");
						btFaltas.TextColor = Color.White;
						btOcorrencias.BackgroundColor = Color.White;
						btOcorrencias.TextColor = Color.FromHex ("#355D90");
						btComunicados.BackgroundColor = Color.White;
						btComunicados.TextColor = Color.FromHex ("#355D90");
						var tokenComunicado = Application.Current.Properties ["Token"].ToString ();
						var escolaT =Application.Current.Properties ["Escola"].ToString ();
						var codigoT = varComunicadosList.Codigo;
						notificacoes (tokenComunicado, escolaT, codigoT);
						Application.Current.Properties ["Tipo"] = "Faltas";
						pagina = 1;
						conteudo("True","Faltas","https://api.portalescolar.example/PortalAPI/Aluno/Aulas/JSON?token=" + Application.Current.Properties ["Token"].ToString () + "&escola=" + Application.Current.Properties ["Escola"].ToString () +
							"&etapa=" + varComunicadosList.Etapa.ToString () + "&turma=" + varComunicadosList.Turma.ToString () + "&codigo=" + varComunicadosList.Codigo.ToString () + "&qtde=100&pagina=1");

						((ListView)sender).SelectedItem = null; // de-select the row


					};
					return repositories;

				} else if (tipo == "notificacoes") {
					// The endpoint returns a single object, so it is wrapped in brackets to form a
					// one-element array; for example, {"qtde":"3"} sets the badge to "3".
					var response2 = JArray.Parse("[" + response_string + "]");
					var qtdeNot = 0;
					foreach (var notif in response2) {
						qtdeNot = Convert.ToInt32 (notif.Value<string> ("qtde"));
						Application.Current.Properties ["not"] = notif.Value<string> ("qtde");
						notific.Text = Application.Current.Properties ["not"].ToString ();


					}

					// Visibility follows the last qtde read; 0 hides both the count and its icon.
					if (qtdeNot == 0) {
						notific.IsVisible = false;
						imgNotif.IsVisible = false;
					} else {
						notific.IsVisible = true;
						imgNotif.IsVisible = true;
					}
					// The token is checked only on Windows Phone. With a null accept button and
					// "OK" as cancel, the alert returns false when dismissed, which clears
					// properties and returns to Login.
					if (Device.OS == TargetPlatform.WinPhone) {
						if (response2 [0].Value<string> ("tokenValido") == "False") {

							var reinicioSessao = await DisplayAlert ("O Token é inválido", "Reiniciar Sessão", null, "OK");
							if (!reinicioSessao) {
								Application.Current.Properties.Clear ();
								Navigation.InsertPageBefore (new Login ("0"), Navigation.NavigationStack.First ());
								Navigation.PopToRootAsync (true);
							}

						}
					}
					return repositories;
				}
				// The remaining tipos (absences, occurrences, notices) all parse an array of items
				// into litsComunicado.
				var response3 = JArray.Parse(response_string);
				if(clear=="True")
				{	
					litsComunicado.Clear();
				}

				var numeroAluno = 0;

				foreach(var repo in response3)
				{
					numeroAluno = numeroAluno+1;
					// The first five characters of "data" prefix the row title. A shorter value
					// makes Substring throw, which lands in the catch.
					string description = repo.Value<string> ("data");

					string description2 = "";
					string url = "";
					string imagem = "";
					// Absences list only items whose "faltas" is non-empty, titled by "disciplina"
					// with no url. Other feeds use "titulo" and "url".
					if (tipo == "Faltas") {
						if (repo.Value<string> ("faltas") != "") {
							description2 = repo.Value<string> ("disciplina");
							url = "";
						}
						btOcorrencias.IsEnabled = true;
						btComunicados.IsEnabled = true;
					} else {
						if (repo.Value<string> ("titulo") != null) {
							description2 = repo.Value<string> ("titulo");
							url = repo.Value<string> ("url");
						}
						btFaltas.IsEnabled = true;
						btOcorrencias.IsEnabled = true;
					}
					// Occurrence icons follow "lida": "True" gives mail0.png (read), anything else
					// mail1.png (unread).
					if (tipo == "Ocorrencias") {
						if (repo.Value<string> ("titulo") != "") {

							if(repo.Value<string> ("lida")=="True"){
								imagem = "mail0.png";
							}
							else{
								imagem = "mail1.png";
							}
						}
						btFaltas.IsEnabled = true;
						btComunicados.IsEnabled = true;
					} 
					// An item with an empty description2 is not listed; instead "Tipo" becomes
					// "Fim". For example, an absence item whose "faltas" is "" adds no row.
					if(description2!="")
					{
						if(description2!=null)
							litsComunicado.Add(new ComunicadosList(description.Substring(0,5) +" - "+description2,description2,imagem,url));
					}else{
						Application.Current.Properties ["Tipo"] = "Fim";

						this.list.HasUnevenRows = true;

					}



				}
				// An empty result shows one placeholder row whose empty Url makes it inert when
				// tapped.
				if (litsComunicado.Count == 0) {
					litsComunicado.Add(new ComunicadosList("Nenhuma Informação encontrada","","",""));

				}
				list.ItemsSource=litsComunicado;
				this.list.HasUnevenRows = true;
				list.ItemTemplate = new DataTemplate(typeof(LayoutDinamico));

				if (Device.OS == TargetPlatform.WinPhone) {
					// First? yields null on an empty array, so the token check is skipped; an
					// invalid token removes the top page from the navigation stack.
					if (response3.First?.Value<string> ("tokenValido") == "False") {

						var reinicioSessao = await DisplayAlert ("O Token é inválido", "Reiniciar Sessão", null, "OK");
						if (!reinicioSessao) {
							Application.Current.Properties.Clear ();
							int count = this.Navigation.NavigationStack.Count;
							this.Navigation.RemovePage (this.Navigation.NavigationStack [count - 1]);
						}

					}
				}



			} catch  {
				// Neither the alert nor PopToRootAsync is awaited, so the method returns while
				// both are still in progress.
				DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
				Navigation.PopToRootAsync ();
			}
			return repositories;

		}

	}

}
