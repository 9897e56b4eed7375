/*
 * Shows the detailed grade breakdown for one subject, chosen by its index in the service reply.
 * The constructor reads session values from the application properties and starts notas, which
 * shows the indicator, awaits GetAsync and hides it again. GetAsync flattens disciplinas[position]
 * → subDisciplinas → grupos → avaliacoes into one list of Notas rows and binds it to the ListView
 * through the notasDetalhadasLayout template. The last Notas argument tells the levels apart: "0"
 * for a sub-discipline header, "1" for a group and "" for an assessment. On WinPhone, a
 * "tokenValido" value of "False" clears the session and navigates back toward Login, and any error
 * shows an alert and pops to the root.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    public partial class NotasDetalhadas : ContentPage
    {
        /// <summary>
        /// Counts the sub-discipline header rows added; if it is still 0 after parsing, the
        /// placeholder row is added.
        /// </summary>
        private int contador;
        /// <summary>
        /// Collects every row; it becomes the ItemsSource only after parsing finishes.
        /// </summary>
        List<Notas> NotasList = new List<Notas>();

        /// <summary>
        /// position indexes the disciplinas array of the reply; titulo is only used in the page
        /// title.
        /// </summary>
        public NotasDetalhadas(int position, string titulo)
        {   
            InitializeComponent();                                       
            Title = "Notas Detalhadas - "+ titulo;

            // The Properties indexer throws KeyNotFoundException for a missing key, so all seven
            // keys must already be set when this page is created.
            object escola = Application.Current.Properties["Escola"];
            object nome = Application.Current.Properties["NomeAluno"];
            object token = Application.Current.Properties["Token"];
            object codigo = Application.Current.Properties["Codigo"];
            object curso = Application.Current.Properties["Curso"];
            object etapa = Application.Current.Properties["Etapa"];
            object fase = Application.Current.Properties["Fase"];

            txtRodape.Text = nome.ToString();

            // notas is async void, so the constructor returns before any data arrives and the list
            // fills in later.
            notas(token.ToString(), escola.ToString(), etapa.ToString(), curso.ToString(), codigo.ToString(), fase.ToString(),position);

        }


        public async void notas(string token, string colegio, string etapa, string curso, string codigo, string fase, int position)
        {
            activ.IsRunning = true;
            ActivityIndicatorLayout.IsVisible = true;
            await GetAsync(position, "https://api.school-grades.example/BrilaRexAPI/Aluno/NotasParciais?token=" + token + "&escola=" + colegio + "&etapa=" + etapa + "&curso=" + curso + "&codigo=" + codigo + "&fase=" + fase ?? "");
            activ.IsRunning = false;
            ActivityIndicatorLayout.IsVisible = false;

        }
        // async ação para retornar as notas detalhadas
        public async Task<List<string>> GetAsync(int position, string endereco)
        {
            // criar uma lista para retornar no fim do método  
            var repositories = new List<string>();            
            try
            {
                // Invoca a URI passado como argumento  
                // via método asincrono GetAsync do  
                // objeto HttpClient
                var uri = string.Format(endereco);
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = new HttpResponseMessage();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                response = await httpClient.GetAsync(uri);
                var result = await response.Content.ReadAsStringAsync();
                string jsonText = "[" + result + "]";
                var json = JArray.Parse(jsonText);
                foreach (var c in json)
                {
                    var disciplinas = c["disciplinas"];

                    // A position outside the disciplinas array throws here and goes to the catch.
                    foreach (var subs in disciplinas[position]["subDisciplinas"])
                    {
                        var descricao = subs.Value<string>("descricao");
                        var nota = subs.Value<string>("nota");

                        // An empty sub-discipline description means the subject has no real
                        // subdivision, so the header row uses the subject's own description and
                        // notaParcial instead.
                        if (descricao=="")
                        {
                            descricao = disciplinas[position].Value<string>("descricao");
                            nota = disciplinas[position].Value<string>("notaParcial");
                        }

                        // Example: one sub-discipline with 2 groups of 3 assessments each yields 1
                        // + 2 × (1 + 3) = 9 rows in this order.
                        NotasList.Add(new Notas(descricao, "", "Nota:" + nota, "", "", "0"));                        
                        contador++;


                        foreach (var calculo in subs["grupos"])
                        {
                            var Calc = calculo.Value<string>("calculo");
                            var Desc = calculo.Value<string>("descricao");
                            var Peso = calculo.Value<string>("peso");
                            string Nota = calculo.Value<string>("nota");
                            string NotaMaxima = calculo.Value<string>("notaMax");
                          
                            NotasList.Add(new Notas(Desc, Calc, Nota, Peso, NotaMaxima, "1"));                            
                            foreach (var Avaliacoes in calculo["avaliacoes"])
                            {
                                
                                var DescAv = Avaliacoes.Value<string>("descricao");
                                var NotaAv = Avaliacoes.Value<string>("nota");
                                var PesoAv = Avaliacoes.Value<string>("peso");
                                string NotaMaximaAv = Avaliacoes.Value<string>("notaMax"); 
                                NotasList.Add(new Notas(DescAv, "", NotaAv, PesoAv, NotaMaximaAv, ""));
                            }



                        }
                    }

                    // The placeholder text goes in the Calculo field, and every other field is
                    // left empty.
                    if (contador==0)
                    {
                        NotasList.Add(new Notas("", "Não existem notas para esta disciplina nesta fase", "", "", "", ""));

                    }
                   
                }
                // DisplayAlert with a null accept button and "OK" as cancel returns false when OK
                // is tapped. Login is then inserted before the current root, and popping to root
                // leaves it as the only page.
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    if (json[0].Value<string>("tokenValido") == "False")
                    {
                        var answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                        if (answer == false)
                        {
                            Application.Current.Properties.Clear();
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            Navigation.PopToRootAsync(true);
                        }
                    }
                }
                // All list settings and the template are applied once, after the whole reply has
                // been turned into rows.
                BindingContext = NotasList;
                list.ItemsSource = NotasList;
                list.HasUnevenRows = true;
                list.VerticalOptions = LayoutOptions.FillAndExpand;
                list.ItemTemplate = new DataTemplate(typeof(notasDetalhadasLayout));


                // This branch removes the top page of the stack, which is this page, after
                // clearing the session.
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    if (json[0].Value<string>("tokenValido") == "False")
                    {
                        var answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                        if (answer == false)
                        {
                            Application.Current.Properties.Clear();
                            int pages = Navigation.NavigationStack.Count();
                            var index = Navigation.NavigationStack[pages - 1];
                            Navigation.RemovePage(index);
                        }

                    }
                }
                
            }
            catch
            {
               
                // The alert is not awaited, so popping to the root starts while the alert is still
                // showing.
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
                Navigation.PopToRootAsync();
            }

            return repositories;

        }
        /// <summary>
        /// One row of the flattened list; every field holds the service's text as received, with
        /// empty strings for fields that do not apply at that row's level.
        /// </summary>
        public class Notas
        {
            public Notas(string descricao, string calculo, string nota, string peso, string notaMax, string avaliacoes)
            {
                Descricao = descricao;
                Calculo = calculo;
                Nota = nota;
                Peso = peso;
                NotaMax = notaMax;
                Avaliacoes = avaliacoes;
            }
            public string Descricao
            {
                set;
                get;
            }
            public string Calculo
            {
                set;
                get;

            }
            public string Nota
            {
                set;
                get;
            }
            public string Peso
            {
                set;
                get;
            }
            public string NotaMax
            {
                set;
                get;
            }
            public string Avaliacoes
            {
                set;
                get;
            }

        }
    }
}
