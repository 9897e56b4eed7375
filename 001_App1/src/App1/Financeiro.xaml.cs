using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;


using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;

using Plugin.Connectivity;
using Xamarin.Forms.Internals;

#if WINDOWS_UWP
using Windows.UI.Xaml.Media.Imaging;
#endif


namespace App1
{
	public partial class Financeiro : MasterDetailPage
	{
        public class FinanceiroList
        {
             string tipo;
            public FinanceiroList(string tipo, string vencimento, string valor, string valorPG, string digitavel, string situacao)
            {
                Tipo = tipo;
                Vencimento = vencimento;
                Valor = valor;
                ValorPG = valorPG;
                Digitavel = digitavel;
                Situacao = situacao;
            }

            public string Tipo { get { return tipo; } set { tipo = value; } }
            public string Vencimento { get; set; }
            public string Valor { get; set; }
            public string ValorPG { get; set; }
            public string Digitavel { get; set; }
            public string Situacao { get; set; }
        }
        List<NomeAlunoSalaV> AlunosListConteudo = new List<NomeAlunoSalaV>();
        List<FinanceiroList> ListFinanceiro = new List<FinanceiroList>();
        public class NomeAlunoSalaV
        {
            public NomeAlunoSalaV(string name, string codigo, string image, string etapa, string curso, string turma, string nomeCurso, string nomeTurma)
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
            public string Name { get; set; }
            public string Codigo { get; set; }
            public string Image { get; set; }
            public string Etapa { get; set; }
            public string Curso { get; set; }
            public string Turma { get; set; }
            public string NomeCurso { get; set; }
            public string NomeTurma { get; set; }
        }
		public Financeiro (List<FinanceiroList> ListFinanceiro)
		{

            InitializeComponent();
            list.ItemsSource = ListFinanceiro;
            list.VerticalOptions = LayoutOptions.FillAndExpand;
            list.ItemTemplate = new DataTemplate(typeof(FinanceiroLayout));
            BindingContext = ListFinanceiro;


            if (Device.OS == TargetPlatform.Windows)
            {
                 activ.HorizontalOptions = LayoutOptions.FillAndExpand;

            }

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += async (sender, e) =>
            {
               await Navigation.PushAsync(new Web("http://www.app-maker.example/politica-privacidade/"));
            };
            layPriv.GestureRecognizers.Add(tapGesture);
               

            if (Device.OS == TargetPlatform.Windows)
            {
                tutOk.IsVisible = false;
                layoutBotoes.Spacing = -5;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    LaytutFin.IsVisible = false;
                    return false; // return true to repeat counting, false to stop timer
                });
            }

            if (Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
            }
            var Escola = App.Current.Properties["Escola"];
            var t = App.Current.Properties["NomeAluno"];
            var Token = App.Current.Properties["Token"];
            var Codigo = App.Current.Properties["Codigo"];

                if (Device.OS == TargetPlatform.WinPhone)
                    tutOk.WidthRequest = 50 ;
                else { 

                btPrincipal.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                btAberto.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                btPagos.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                btVencer.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                Tipotext.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                VencimentoText.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                ValorText.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                ValorPGText.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    layoutBotoes.Spacing = -22;

                    }
        

            if (Application.Current.Properties.ContainsKey("tutFin"))
            {
                
                if (Application.Current.Properties["tutFin"].ToString() == "0")
                {
                    LaytutFin.IsVisible = true;
                }
                else
                {
                    LaytutFin.IsVisible = false;
                }
            
            }
            else
            {
                Application.Current.Properties["tutFin"] = 0;
                Application.Current.SavePropertiesAsync();

            }

                var tap = new TapGestureRecognizer();
                tap.Tapped += async (sender, e) =>
                {

                    if (Application.Current.Properties["tutFin"].ToString() == "0")
                    {
                        imgCheck.Source = "checado.png";

                        Application.Current.Properties["tutFin"] = 1;
                        await App.Current.SavePropertiesAsync();
                    }
                    else
                    {
                        imgCheck.Source = "checadoN.png";

                        Application.Current.Properties["tutFin"] = 0;
                        await App.Current.SavePropertiesAsync();

                    }
                };

                imgCheck.GestureRecognizers.Add(tap);
            

            tutOk.Clicked += (e, s) =>
            {
                LaytutFin.IsVisible = false;
            };



           

            bool Conexao = CrossConnectivity.Current.IsConnected;
            if (Conexao)
            {
                alunos(Token.ToString(), Escola.ToString());
            }

            else
            {
                DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
            }
   
            txtRodape.Text = t.ToString();

            btPrincipal.Clicked += async (sender, e) =>
            {
                var action = await DisplayActionSheet("Escolha o tipo de boleto", "Cancelar", null, "BOLETOS EM ABERTO", "BOLETOS A VENCER", "BOLETOS PAGOS");

                if (action == null)
                    return;
                if (action != null)
                {
                    Conexao = CrossConnectivity.Current.IsConnected;
                    if (Conexao)
                    {
                        btPrincipal.Text = action;

                        if (action == "BOLETOS EM ABERTO")
                        {
                            financero(Token.ToString(), Escola.ToString(), App.Current.Properties["Codigo"].ToString(), "AB");
                            ValorPGText.IsVisible = false;

                        }
                        else
                       if (action == "BOLETOS A VENCER")
                        {
                            financero(Token.ToString(), Escola.ToString(), App.Current.Properties["Codigo"].ToString(), "AV");
                            ValorPGText.IsVisible = false;
                        }
                        else
                            if (action == "BOLETOS PAGOS")
                        {
                            financero(Token.ToString(), Escola.ToString(), App.Current.Properties["Codigo"].ToString(), "PG");
                            ValorPGText.IsVisible = true;

                        }
                    }

                    else
                    {
                        DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                    }
                }
            };
            btAberto.Clicked += async (sender, e) =>
            {
                btPrincipal.Text = btAberto.Text;
                layoutBotoes.IsVisible = false;
     

                financero(Token.ToString(), Escola.ToString(), App.Current.Properties["Codigo"].ToString(), "AB");


            };
            btPagos.Clicked += async (sender, e) =>
            {
                
                btPrincipal.Text = btPagos.Text;
                layoutBotoes.IsVisible = false;
                financero(Token.ToString(), Escola.ToString(), App.Current.Properties["Codigo"].ToString(), "PG");

               

            };
            btVencer.Clicked += async (sender, e) =>
            {
                btPrincipal.Text = btVencer.Text;
                layoutBotoes.IsVisible = false;
                financero(Token.ToString(), Escola.ToString(), App.Current.Properties["Codigo"].ToString(), "AV");

            };

            list.ItemTapped += async (sender, e) =>
            {
                

                if (e.Item == null)
                    return;
                var boleto = (FinanceiroList)e.Item;
                string sit = boleto.Situacao;
                string venc = boleto.Vencimento;
                string dig = boleto.Digitavel;
                string valor = boleto.Valor;
                string valorPago = boleto.ValorPG;

                if (sit.ToString() == "PG")
                {
                    DisplayAlert(dig.ToString(), "Valor: R$" + valor+ "\r\nValor Pago: R$" + valorPago , "OK");
                }
                else
               if (sit.ToString() == "AB")
                {
                    var answer = await DisplayAlert("Copiar linha Digitavel para pagamento?", "Valor: R$" + valor + "\r\nVencimento " + venc.ToString(), "OK", "Cancelar");
                    if (answer)
                    {
                        DependencyService.Get<IClipBoard>().Cut(dig.ToString());
                    }
                        
                }
                else
               if (sit.ToString() == "AV")
                {
                    var answer = await DisplayAlert("Copiar linha Digitavel para pagamento?", "Valor: R$" + valor + "\r\nVencimento " + venc.ToString(), "OK", "Cancelar");
                    if (answer)
                        if (Device.OS != TargetPlatform.Windows)
                        {
                            DependencyService.Get<IClipBoard>().Cut(dig.ToString());
                        }
                }


                ((ListView)sender).SelectedItem = null;
            };

            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {

                if (Application.Current.Properties["tutFin"].ToString() == "0")
                {
                    arrasteMao();

                    int cont = 0;
                    Device.StartTimer(TimeSpan.FromMilliseconds(2500), () =>
                    {
                        if (cont == 0)
                        {
                            imgcel.Source = "cellfin1.png";

                            cont = 1;

                        }
                        else
                        {
                            imgcel.Source = "cellfin.png";


                            cont = 0;

                        }

                        if (cont == 1)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                }







                return false; // return true to repeat counting, false to stop timer
            });
        }
        public async void arrasteMao()
        {
          
            await imgMao.TranslateTo(100, -100, 2000);
            await imgMao.ScaleTo(0.5, 200);
            await imgMao.ScaleTo(1, 100);
            await imgMao.TranslateTo(120, -40, 2000);
            await imgMao.ScaleTo(0.5, 200);
            await imgMao.ScaleTo(1, 100);
            await imgMao.TranslateTo(0, 0, 1000);
          

        }

        public async void alunos(string token, string escola)
        {

            await this.GetAsync("aluno", "", "https://api.school-portal.example/SchoolAPI/Aluno/Lista/json?token=" + token + "&escola=" + escola ?? "");

        }


        public async void financero(string token, string escola, string codigo, string botao)
        {

            ActivityIndicatorLayout.IsVisible = true;
            activ.IsRunning = true;
            await this.GetAsync("financeiro", botao, "https://api.school-portal.example/SchoolAPI/Aluno/Financeiro/json?token=" + token + "&escola=" + escola + "&codigo=" + codigo ?? "");
            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;
          

        }

        public async Task<List<string>> GetAsync(string tipo,string botao, string endereco)
        {

            var repositories = new List<string>();
            try
            {
                var requestUrl = string.Format(endereco);
                var httpClient = new HttpClient();


                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                HttpResponseMessage httpResponse = new HttpResponseMessage();
                httpResponse = await httpClient.GetAsync(requestUrl);

                var statusCode = httpResponse.StatusCode;
                httpResponse.EnsureSuccessStatusCode();

                var response = await httpResponse.Content.ReadAsStringAsync();
                JArray json = JArray.Parse(response);


                if (tipo == "aluno")
                {


                    foreach (var jToken in json)
                    {
                        var name = jToken.Value<string>("nome");
                        var codigo = jToken.Value<string>("codigo");
                        var foto = "https://api.school-portal.example/SchoolAPI/AlunoFoto/appFoto?encryptURL=" + jToken.Value<string>("encryptURL");
                        var et = jToken.Value<string>("etapa");
                        var curso = jToken.Value<string>("curso");
                        var turma = jToken.Value<string>("turma");
                        var nomeCurso = jToken.Value<string>("nomeCurso");
                        var nomeTurma = jToken.Value<string>("nomeTurma");


                        AlunosListConteudo.Add(new NomeAlunoSalaV(name, codigo, foto, et, curso, turma, nomeCurso, nomeTurma));
                    }


                    DataTemplate cellTemplate = new DataTemplate(typeof(ImageCell));
                    cellTemplate.SetBinding(TextCell.TextProperty, "Name");
                    cellTemplate.SetBinding(TextCell.DetailProperty, "Codigo");
                    cellTemplate.SetValue(TextCell.TextColorProperty, Color.White);
                    cellTemplate.SetValue(TextCell.DetailColorProperty, Color.White);
                    cellTemplate.SetBinding(ImageCell.ImageSourceProperty, "Image");


                    ListView listView = new ListView
                    {
                        ItemsSource = AlunosListConteudo,
                        ItemTemplate = cellTemplate,
                        BackgroundColor = Color.FromHex("#066F82"),

                    };

                    var imSair = new Image();
                    imSair.Source = "sair";
                    imSair.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    imSair.HeightRequest = 15;

                    var LayoutSair = new StackLayout
                    {
                        Padding = new Thickness(10, 10, 10, 10),
                        Spacing = 50,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        BackgroundColor = Color.FromHex("#066F82"),
                        Orientation = StackOrientation.Horizontal,
                        Children = { imSair },
                    };


                    Menu.Children.Add(listView);

                    Menu.Children.Add(LayoutSair);



                    /******************* IMAGEM SAIR ***************/
                    var Sairapp = new TapGestureRecognizer();
                    Sairapp.Tapped += async (sender, e) =>
                    {
                        App.Current.Properties.Clear();
                        App.Current.SavePropertiesAsync();

                        /************  Stop Location **************/
                        var locator = CrossGeolocator.Current;
                        locator.StopListeningAsync();
                        try
                        {
                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());
                            await Navigation.PopToRootAsync(true);


                        }
                        catch { }

                    };

                    imSair.GestureRecognizers.Add(Sairapp);



                    listView.ItemSelected += async (sender, e) =>
                    {
                        if (e.SelectedItem == null)
                            return;
                        var configData = e.SelectedItem as NomeAlunoSalaV;

                        App.Current.Properties["NomeAluno"] = configData.Name;
                        App.Current.Properties["Codigo"] = configData.Codigo;
                        App.Current.Properties["Curso"] = configData.Curso;
                        App.Current.Properties["Etapa"] = configData.Etapa;
                        App.Current.Properties["Turma"] = configData.Turma;
                        App.Current.Properties["Foto"] = configData.Image;
                        App.Current.Properties["NomeCurso"] = configData.NomeCurso;
                        App.Current.Properties["NomeTurma"] = configData.NomeTurma;

                        financero(App.Current.Properties["Token"].ToString(), App.Current.Properties["Escola"].ToString(), App.Current.Properties["Codigo"].ToString(), "AB");
                        btPrincipal.Text = "Boletos em Aberto";

                        BindingContext = ListFinanceiro;
                        list.ItemsSource = ListFinanceiro;
                        list.VerticalOptions = LayoutOptions.FillAndExpand;
                        list.ItemTemplate = new DataTemplate(typeof(FinanceiroLayout));
                        this.OnAppearing();
                        this.IsPresented = false;

                        txtRodape.Text = configData.Name;

                        ((ListView)sender).SelectedItem = null;
                    };

                    if (json.First?.Value<string>("tokenValido") == "False")
                    {
                        var answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                        if (!answer)
                        {
                            Application.Current.Properties.Clear();

                            Navigation.InsertPageBefore(new Login("0"), Navigation.NavigationStack.First());

                            Navigation.PopToRootAsync(true);

                        }
                    }

                }
                if (tipo == "financeiro")
                {
                    ListFinanceiro.Clear();
                    foreach (var jToken in json)
                    {
                        if (jToken.Value<string>("situacao") == botao)
                        {
                            string Tipo = jToken.Value<string>("tipo");
                            var vencimento = jToken.Value<string>("vencimento");
                            var valor = jToken.Value<string>("valor");
                            var valorPago = jToken.Value<string>("valorPago");
                            var digitavel = jToken.Value<string>("linhaDigitavel");
                            var situacao = jToken.Value<string>("situacao");


                            this.ListFinanceiro.Add(new FinanceiroList(Tipo, vencimento, valor, valorPago, digitavel, situacao));
                        }
                    }

                    if (ListFinanceiro.Count == 0)
                    {
                        if (botao == "PG")

                            this.ListFinanceiro.Add(new FinanceiroList("", "", "", "", "Não existem boletos Pagos", ""));
                        else if
                            (botao == "AB")

                            this.ListFinanceiro.Add(new FinanceiroList("", "", "", "", "Não existem boletos em Aberto", ""));
                        else if
                            (botao == "AV")

                            this.ListFinanceiro.Add(new FinanceiroList("", "", "", "", "Não existem boletos a Vencer", ""));

                    }


                    BindingContext = ListFinanceiro;
                    list.ItemsSource = ListFinanceiro;
                    list.VerticalOptions = LayoutOptions.FillAndExpand;
                    list.ItemTemplate = new DataTemplate(typeof(FinanceiroLayout));
                    BindingContext = ListFinanceiro;


                    if (Device.OS == TargetPlatform.WinPhone && json[0].Value<string>("tokenValido") == "False")
                    {

                        var answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão", null, "OK");
                        if (!answer)
                        {
                            Application.Current.Properties.Clear();

                            int pages = Navigation.NavigationStack.Count();
                            this.Navigation.RemovePage(this.Navigation.NavigationStack[pages - 1]);

                        }
                    }



                }
           

            }
            catch
            {
                DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
                Navigation.PopToRootAsync();

                
            }
            return repositories;



        }

        public class FinanceiroLayout : ViewCell
        {


            protected override void OnBindingContextChanged()
            {
                try { 
                base.OnBindingContextChanged();



                // Get the binding context.
                var binding = this.BindingContext;
                        
                            dynamic s = binding as dynamic;
                            if (s != null)
                            {
                               
                        var linha = new Label()
                        {

                            Text = s.Tipo,
                            TextColor = Color.Gray,
                            WidthRequest = 130,
                            FontFamily = "HelveticaNeue-Medium",
                            FontSize = 10,
                            HorizontalOptions = LayoutOptions.StartAndExpand,

                        };

                        var Tipo = new Label()
                        {

                            Text = s.Vencimento,
                            TextColor = Color.Gray,
                            FontFamily = "HelveticaNeue-Medium",
                            WidthRequest = 60,
                            FontSize = 10,
                            HorizontalOptions = LayoutOptions.CenterAndExpand

                        };

                        var tipoDesc = new Label()
                        {

                            Text = s.Valor,
                            TextColor = Color.Gray,
                            FontFamily = "HelveticaNeue-Medium",
                            FontSize = 10,
                            HorizontalOptions = LayoutOptions.End


                        };
                        var tipoPG = new Label()
                        {

                            Text = s.ValorPG,
                            TextColor = Color.Gray,
                            FontFamily = "HelveticaNeue-Medium",
                            FontSize = 10,
                            HorizontalOptions = LayoutOptions.End,
                            IsVisible = false


                        };


                        var LayCelpg = new StackLayout
                        {
                            IsVisible = false,
                            HorizontalOptions = LayoutOptions.End,
                            WidthRequest = 70,
                            Children =
                {

                    tipoPG


                }
                        };

                        var CelFone = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.End,
                            WidthRequest = 50,
                            Children =
                {

                    tipoDesc,



                }
                        };

                        var Dados = new StackLayout
                        {
                            Padding = new Thickness(5, 5, 5, 2),
                            Spacing = 0,
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                {
                    linha,
                    Tipo,
                    CelFone,
                    LayCelpg
                }
                        };

                        var de = new Label()
                        {

                            Text = s.Digitavel,
                            TextColor = Color.Black,
                            FontFamily = "HelveticaNeue-Medium",
                            FontSize = 9,

                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontAttributes = FontAttributes.Bold



                        };
                        

                        if (Device.OS == TargetPlatform.iOS)
                            de.FontSize = 10;
                       

                        var Nome = new StackLayout
                        {
                            Padding = new Thickness(5, 0, 5, 2),
                            Spacing = 0,
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                {
                    de
                }
                        };
                        var Informacoes = new StackLayout
                        {
                            Padding = new Thickness(5, 5, 5, 5),
                            Spacing = 0,
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                {
                        Dados,
                        Nome,

                }
                        };
                        if (Device.OS == TargetPlatform.WinPhone)
                        {
                            linha.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                            tipoDesc.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                            Tipo.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                            de.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                            Informacoes.Padding = new Thickness(5, 10, 5, 5);




                        }
                        if(s.Situacao != null)
                            if (s.Situacao == "PG")
                            {
                                tipoPG.IsVisible = true;
                                LayCelpg.IsVisible= true;


                            }

                        View = Informacoes;

                        var copyLinha = new MenuItem { Text = "Copiar Linha Digitavel" };
                        copyLinha.SetBinding(MenuItem.CommandParameterProperty, new Binding("Digitavel"));
                        copyLinha.Clicked += (sender, e) =>
                          {
                              if (Device.OS != TargetPlatform.Windows)
                              {
                                  var item = (MenuItem)sender;


                                  var clip = item.CommandParameter;
                                  DependencyService.Get<IClipBoard>().Cut(clip.ToString());

                              }
                          };
                        ContextActions.Add(copyLinha);

                    }
                }catch
                {

                }

        }

        }

	}
}
