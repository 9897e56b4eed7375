/*
 * Builds a master-detail page for the current student. Its name, school and related values come
 * from Application properties that earlier pages stored. The constructor shows the name and wires
 * two tap buttons that open SalaVirtual and pgConteudo with the token. It also starts alunos
 * without waiting, which calls GetAsync to download the student list and fill the side menu. The
 * menu holds a selectable ListView and a logout footer. Picking a student rewrites the shared
 * properties, and both logout and a "False" tokenValido flag clear those properties and return to
 * Login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Geolocator;

namespace App1
{
    public partial class Aulas : MasterDetailPage
    {
        /// <summary>
        /// Backs the menu ListView; GetAsync appends to it without clearing, so a second call would
        /// list each student twice.
        /// </summary>
        List<NomeAlunoAulas> AlunosListAulas = new List<NomeAlunoAulas>();
        public Aulas(string token)
        {
            InitializeComponent();

            // The back button is hidden only on Android; other platforms keep the default.
            if (Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
            }
            // Each of these keys must already exist, because the Properties indexer throws on a
            // missing key.
            var nomeAluno = Application.Current.Properties["NomeAluno"];
            var codigoAluno = Application.Current.Properties["Codigo"];
            var escola = Application.Current.Properties["Escola"];
            var etapa = Application.Current.Properties["Etapa"];
            var turma = Application.Current.Properties["Turma"];
       
            // alunos is async void, so the constructor returns before the download finishes and
            // the menu fills in later.
            alunos(token, escola.ToString());
            txtRodape.Text = nomeAluno.ToString();
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Shrinks the button to half size over 100 ms and back over 100 ms, then pushes the
            // next page.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                await salaVirtualbt.ScaleTo(0.5,100);
                await salaVirtualbt.ScaleTo(1f,100);
                                                                                                                                                 
                await this.Navigation.PushAsync(new SalaVirtual(token));
            };
            salaVirtualbt.GestureRecognizers.Add(tapGestureRecognizer);


            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += async (sender, e) =>
            {
                await conteudobt.ScaleTo(0.5,100);

                await conteudobt.ScaleTo(1f,100);
            
                await this.Navigation.PushAsync(new pgConteudo(token));
            };
            conteudobt.GestureRecognizers.Add(tapGestureRecognizer2);

           

        }

        /// <summary>
        /// Because this method is async void, its try/catch is the only place that sees failures
        /// from GetAsync, such as network errors or a non-array response; each one shows the same
        /// generic alert.
        /// </summary>
        public async void alunos(string token, string escola)
        {
            try
            {
                await GetAsync("aluno", "https://api.escola.example/EscolaAPI/Aluno/Lista/json?token=" + token + "&escola=" + escola ?? "");
            }
            catch
            {
                await DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
            }


        }

        /// <summary>
        /// One student row; the list template binds to Name, Codigo and Image by property name, so
        /// renaming them breaks the bindings.
        /// </summary>
        public class NomeAlunoAulas
        {
            public NomeAlunoAulas(string name, string codigo, string image, string etapa,
                                string curso, string turma, string nomeCurso,
                                string nomeTurma)
            {
                Name = name;
                Codigo = codigo;
                Image = image;
                Etapa = etapa;
                Curso = curso;
                Turma = turma;
                NomeCurso = nomeCurso;
                NomeTurma = nomeTurma;
             
            }
            public string Name { get; private set; }
            public string Codigo { get; private set; }
            public string Image { get; private set; }
            public string Etapa { get; private set; }
            public string Curso { get; private set; }
            public string Turma { get; private set; }
            public string NomeCurso { get; private set; }
            public string NomeTurma { get; private set; }
            
        }

        /// <summary>
        /// Downloads the JSON array, maps each element into AlunosListAulas, builds the menu list
        /// and footer, wires selection and logout, and finally checks tokenValido on the first
        /// element.
        /// </summary>
        public async Task<List<string>> GetAsync(string tipo, string endereco)
        {
            // String.Format with no arguments returns the text unchanged, but a literal brace in
            // the address would throw FormatException.
            string request_url = String.Format(endereco);



            HttpClient httpClient = new HttpClient();


            HttpResponseMessage response = new HttpResponseMessage();



            httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");

            var apiResponse = await httpClient.GetAsync(request_url);
            var retorno = await apiResponse.Content.ReadAsStringAsync();


            // JArray.Parse accepts only a top-level JSON array; an object or invalid text throws
            // here.
            var jsonRepositories = JArray.Parse(retorno);
            var repositories = new List<string>();

          
            foreach (var jsonRepo in jsonRepositories)
            {
                // Value<string> yields null for a missing field, and the row is still added with
                // that null.
                var repoNome = jsonRepo.Value<string>("nome");
                var repoCodigo = jsonRepo.Value<string>("codigo");
                // The photo address is the fixed endpoint plus encryptURL; when that field is
                // absent, the URL ends in "=".
                var Image = "http://api.escola.example/EscolaAPI/AlunoFoto/appFoto?encryptURL=" + jsonRepo.Value<string>("encryptURL");
                var repoEtapa = jsonRepo.Value<string>("etapa");
                var repoCurso = jsonRepo.Value<string>("curso");
                var repoTurma = jsonRepo.Value<string>("turma");
                var repoNomeCurso = jsonRepo.Value<string>("nomeCurso");
                var repoNomeTurma = jsonRepo.Value<string>("nomeTurma");

                AlunosListAulas.Add(new NomeAlunoAulas(repoNome, repoCodigo, Image, repoEtapa, repoCurso, repoTurma, repoNomeCurso, repoNomeTurma));

            }
                // ImageCell derives from TextCell, so the TextCell properties apply; white text
                // suits the orange list background.
                var datatemplate2 = new DataTemplate(typeof(ImageCell));
                datatemplate2.SetBinding(TextCell.TextProperty, "Name");
                datatemplate2.SetBinding(TextCell.DetailProperty, "Codigo");
                datatemplate2.SetValue(TextCell.TextColorProperty, Color.White);
                datatemplate2.SetValue(TextCell.DetailColorProperty, Color.White);
                datatemplate2.SetBinding(ImageCell.ImageSourceProperty, "Image");

            ListView listView = new ListView { ItemsSource = AlunosListAulas, ItemTemplate = datatemplate2 };
            listView.BackgroundColor = Color.FromHex("#A56501");
            var sair = new Image
            {
                Source = "sair",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 15,
             
            };

            StackLayout footer = new StackLayout
            {
                Spacing = 50,
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("#A56501"),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    sair,
                  

                }

            };

            // Each call appends another list and footer to Menu, because nothing is removed first.
            Menu.Children.Add(listView);
            Menu.Children.Add(footer);

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Logout clears every stored property, including Token, and stops location listening
            // without awaiting it. It then inserts Login below the first page and pops to root,
            // leaving Login as the only page. Any exception here is swallowed.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                Application.Current.Properties.Clear();
                Plugin.Geolocator.CrossGeolocator.Current.StopListeningAsync();
                try
                {
                    this.Navigation.InsertPageBefore(new Login("0"), this.Navigation.NavigationStack.First());
                    await this.Navigation.PopToRootAsync(true);
                   
                }
                catch
                {
                    
                }
                               
            };
            sair.GestureRecognizers.Add(tapGestureRecognizer);

            listView.ItemSelected += async (sender, e) =>
            {
                // SelectedItem is null when the selection is cleared, so there is nothing to
                // store.
                if (e.SelectedItem == null)
                    return;

                var _items = e.SelectedItem as NomeAlunoAulas;

              
                // These overwrite the shared keys that this and other pages read, making the
                // chosen student the current one.
                Application.Current.Properties["NomeAluno"] = _items.Name;
                Application.Current.Properties["Codigo"] = _items.Codigo;
                Application.Current.Properties["Curso"] = _items.Curso;
                Application.Current.Properties["Etapa"] = _items.Etapa;
                Application.Current.Properties["Turma"] = _items.Turma;
                Application.Current.Properties["Foto"] = _items.Image;
                Application.Current.Properties["NomeCurso"] = _items.NomeCurso;
                Application.Current.Properties["NomeTurma"] = _items.NomeTurma;
                
                // OnAppearing is called directly to refresh the page for the new student, then the
                // menu is closed.
                this.OnAppearing();
                this.IsPresented = false;
               
                txtRodape.Text = _items.Name;
            };
          
            // First? gives null for an empty array, so "[]" leaves tokenValido null and skips the
            // redirect below.
            var tokenValido = jsonRepositories.First?.Value<string>("tokenValido");

            // This is an exact, case-sensitive string match, so only "False" triggers the
            // redirect.
            if (tokenValido == "False")
            { 
                // With a null accept button and "OK" as cancel, tapping OK returns false, so the
                // negation runs the reset.
                if(!await DisplayAlert("O Token é inválido","Reiniciar Sessão", null, "OK")){
                    Application.Current.Properties.Clear();
                    
                    this.Navigation.InsertPageBefore(new Login("0"), this.Navigation.NavigationStack.First());
                    this.Navigation.PopToRootAsync(true);
                   

                }

            }


            return repositories;


        }
    }

}
