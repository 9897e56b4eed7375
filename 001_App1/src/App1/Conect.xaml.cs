/*
 * Runs a chat page between a student and one teacher for one subject. It loads the message
 * history, pages in older messages on tap, polls every 3 seconds for new ones, and sends the
 * student's own messages. For each sent message it shows a pending bubble, then watches for the
 * read receipt. Incoming unread messages are reported back as read. State is shared through fields
 * (index, ListaLido, ListaMsgNovas) and through Application.Current.Properties, which holds the
 * session values, the "retorno" token flag and one "Codigo"+id receipt slot per message. The
 * constructor must store the session values before carregarYou reads them back, and CarregarLista
 * must store "retorno" before the poll timer can keep running.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using System.Net.Http;

namespace App1
{
    public partial class Conect : ContentPage
    {

        /// <summary>
        /// Allows at most one "Mensagens Não Lidas" banner per page: carregarMensagens adds it only
        /// while this is 0 and then increments it.
        /// </summary>
        int cont = 0;
        /// <summary>
        /// Insertion position inside MsgAnterior for a page of older messages. CarregarLista resets
        /// it to 0 and raises it by one per item, so a page of three lands at positions 0, 1 and 2
        /// and keeps the server's order above what is already shown.
        /// </summary>
        int index;
        /// <summary>
        /// Counts messages that polling has drawn since the page opened; the count is shown in
        /// txtnotMenssagem next to imgNot.
        /// </summary>
        int contMsgNova = 0;
        /// <summary>
        /// Raised to 1 by carregarYou and cleared at the end of its scroll-and-mark block.
        /// </summary>
        int barra = 0;
        /// <summary>
        /// Gets one entry for every message of a non-poll load. When it is still empty after a
        /// load, the page shows "Não existem mensagens".
        /// </summary>
        List<ConectList> ListConect = new List<ConectList>();
        /// <summary>
        /// Ids already drawn by polling, so the same message returned by a later poll is not drawn
        /// twice.
        /// </summary>
        List<string> ListaMsgNovas = new List<string>();
        /// <summary>
        /// Comma-separated ids of messages whose "lido" field was empty, with a trailing comma,
        /// e.g. "12,15,". CarregarLista rebuilds it on every call, and GravarLido receives it after
        /// the last comma is trimmed.
        /// </summary>
        string ListaLido = "";
        string retorno = "";

        /// <summary>
        /// Takes the session and conversation values as plain strings and ints. indResposta is
        /// compared with the text "False", so a bool must arrive in its ToString form. The first
        /// load is started here without being awaited, so the constructor returns while the request
        /// is still running.
        /// </summary>
        public Conect(string nomeAluno, string codigo, string foto, string curso, string token, string nomeProf, string sexoProf, string escola, string turma, string codDis, string subDis, int idProfessor, int idUsuario, string disciplina_nome,string indResposta)
        {

            InitializeComponent();


            // The navigation bar is hidden on every platform except iOS.
            if (Device.OS != TargetPlatform.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }


            // This local ScrollView is separate from the page's scroll member used by posicao and
            // CarregarLista; only the Focused handler below uses it.
            ScrollView scroll = new ScrollView();

            scroll.Orientation = ScrollOrientation.Vertical;

            // Stored so that carregarYou can call GravarLido without these values being passed to
            // it.
            Application.Current.Properties["CodDis"] = codDis;
            Application.Current.Properties["SubDis"] = subDis;
            Application.Current.Properties["Escola"] = escola;
            Application.Current.Properties["Codigo"] = codigo;
            Application.Current.Properties["Token"] = token;
            Application.Current.Properties["Turma"] = turma;
            // Read on iOS when a poll draws a new message, as the vertical offset to scroll to.
            Application.Current.Properties["fimScroll"] = 0;
            
            txtNome.Text = nomeAluno;

            txtCurso.Text = codigo;

            imgFoto.Source = foto;
            
            txtNomeProf.Text = nomeProf;
            txtNomeDisc.Text = disciplina_nome;

            imgSexo.Source = sexoProf;

            ActivityIndicatorLayout.IsVisible = true;
            activ.IsRunning = true;
            texto.Keyboard = Keyboard.Create(KeyboardFlags.All);

            // Lifts the reply bar while the keyboard is open. On iOS the offset depends on the
            // stored "alturaDispositivo", which must hold a whole number. For example 568 gives
            // -280, 667 gives -300 and 736 gives -370. Other platforms move the bar back to 0.
            texto.Focused += (e,s) =>{

            double altura = -100;

                if (Device.OS == TargetPlatform.iOS)
                {
                // Convert.ToInt32 throws if the key holds no integer text, and the indexer throws
                // if the key was never stored.
                var valor = Convert.ToInt32(Application.Current.Properties["alturaDispositivo"].ToString());

                    if (valor <= 568)
                        altura = -280;
                    else if (valor > 568 && valor <= 667)
                        altura = -300;
                    else
                        altura = -370;
                   
                }
                
                // The default of -100 applies only off iOS, where it is not used anyway, because
                // that branch translates to 0.
                if (Device.OS == TargetPlatform.iOS)
                {
                    LayoutResposta.TranslateTo(0, altura, 300);
                }
                else
                {
                    
                    LayoutResposta.TranslateTo(0, 0, 300);
                    // Adds the local ScrollView to LayPrincipal each time the field gains focus on
                    // these platforms.
                    LayPrincipal.Children.Add(scroll);
                    
                }
                texto.HeightRequest = 70;
            };
            

            // Read-only conversations hide the input and the send button and shrink the footer to
            // 30.
            if(indResposta == "False")
            { 
                texto.IsVisible = false;
                Enviar.IsVisible = false;
                rodape.HeightRequest = 30;
            }

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Loads older messages, using txtIdMensagem.Text as the cursor. That text is the id of
            // the first item of the last non-poll load, so each tap pages further back.
            tapGestureRecognizer.Tapped += (e, s) => {

                CarregarLista(nomeAluno, nomeProf, foto, curso, escola, codigo, token, turma, codDis, subDis, idProfessor, idUsuario,"antiga",txtIdMensagem.Text,"0");
            };
            CarregarAnt.GestureRecognizers.Add(tapGestureRecognizer);

            // The initial load: tipo "nova" appends to LayChat, the cursor "0" starts from the
            // newest messages, and nova "0" asks for a full page rather than only new ones.
            CarregarLista(nomeAluno, nomeProf, foto, curso, escola, codigo, token, turma, codDis, subDis, idProfessor, idUsuario,"nova","0","0");

            var Envio = new TapGestureRecognizer();
            // Checks connectivity and an empty text box before sending, with an alert for each
            // case. The button is disabled before the await so a second tap cannot send the same
            // text again; carregarMy enables it once the send ends.
            Envio.Tapped += async (e, s) => {
                if (CrossConnectivity.Current.IsConnected == true)
                {
                    if (!string.IsNullOrEmpty(texto.Text))
                    {
                        Enviar.IsEnabled = false;
                    await carregarMy(nomeAluno, nomeProf, foto, curso, escola, codigo, token, turma, codDis, subDis, idUsuario.ToString(), idProfessor.ToString());
                    }
                    else
                        DisplayAlert("ERRO", "O campo texto não pode ser vazio", "OK");
                }
                else
                    DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
            };
            Enviar.GestureRecognizers.Add(Envio);

            // Same send path for a real click. An empty text is reset to "", and no alert is shown
            // when the device is offline.
            Enviar.Clicked += async (object sender, EventArgs e) =>
            {

                if (CrossConnectivity.Current.IsConnected == true)
                {
                    if (!string.IsNullOrEmpty(texto.Text))
                    {
                        Enviar.IsEnabled = false;
                        await carregarMy(nomeAluno, nomeProf, foto, curso, escola, codigo, token, turma, codDis, subDis, idUsuario.ToString(),idProfessor.ToString());
                    }
                    else
                    {
                        DisplayAlert("ERRO", "O campo texto não pode ser vazio", "OK");
                        texto.Text = "";
                    }
                }
            };

            // Poll every 3 seconds with novas=1 so that only new messages come back. Returning
            // true keeps the timer alive; it stops once the page has left the stack, or "retorno"
            // is "False" or has never been stored.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                // Stops polling once the page is no longer on the navigation stack, so a closed
                // chat does not keep requesting.
                if (!Navigation.NavigationStack.Contains(this))
                    return false;
                try {
                   
                                // Not awaited, so this tick returns before the request ends.
                                // Exceptions thrown after the method's first await do not reach
                                // this catch; the method's own catch handles them.
                                CarregarLista(nomeAluno, nomeProf, foto, curso, escola, codigo, token, turma, codDis, subDis, idProfessor, idUsuario, "nova", "0", "1");
                    
                }
                catch
                {
                }
                // Decides whether the timer continues, based on the value CarregarLista last
                // stored.
                if (Application.Current.Properties.ContainsKey("retorno"))
                {
                    if (Application.Current.Properties["retorno"].ToString() == "False")
                        return false;
                    else
                        return true;
                }
                else
                {

				    return false; 
			    }
            });
        }

        /// <summary>
        /// Fetches one page of messages and renders it. tipo chooses where the bubbles go ("nova"
        /// appends, "antiga" inserts at index). IdMensagem is the paging cursor. nova picks the
        /// mode: "0" draws every item through carregarMensagens and reports unread ids, while "1"
        /// draws only unseen messages from other users through carregarYou. The returned list is
        /// created empty and nothing is added to it here.
        /// </summary>
        public async Task<List<string>> CarregarLista(string nomeAluno, string nomeProf, string foto, string curso, string escola, string codigo, string token, string turma, string codDis, string subDis, int idProfessor,int idUsuario, string tipo,string IdMensagem,string nova)
        {
            // Cleared on entry so each call collects only the unread ids of its own response.
            ListaLido = "";
            // Ends up holding the sender of the last item processed, and the read report below
            // depends on that value.
            string de_idUsuario = "";
            List<string> repositories = new List<string>();
            try
            {
                // The values are concatenated into the query without escaping, so they must
                // already be valid in a URL.
                var uri = string.Format("https://api.school-portal.example/SchoolPortalAPI/Mensagens/listarMensagens/json?" + "token=" + token + "&escola=" + escola + "&turma=" + turma + "&codigo=" + codigo + "&coddis=" + codDis + "&subdis=" + subDis + "&pagina=0&idMensagemPag=" + IdMensagem + "&novas=" + nova + "");
                
                HttpClient _httpClient = new HttpClient();
                HttpResponseMessage httpResponse = new HttpResponseMessage();
                _httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");

                var httpResponses = await _httpClient.GetAsync(uri);
                // A non-success status throws here and goes to the catch at the end.
                httpResponses.EnsureSuccessStatusCode();

                var Jsonres = await httpResponses.Content.ReadAsStringAsync();

                // index must start at 0 so older items are inserted from the top; it is reset
                // after the await so that a load finishing meanwhile cannot move it.
                index = 0;

                // The response is a single JSON object. Wrapping it in brackets gives a
                // one-element array, so the outer loop runs once per call.
                JArray array = JArray.Parse("[" + Jsonres + "]");

                foreach (JToken token2 in array)
                {
                    // Expected shape: a "resultado" object carrying "retorno", and a "lista" array
                    // of message objects with the fields read below.
                    JToken resultado = token2["resultado"];
				
                    // Stored in application properties so the poll timer and the code after this
                    // loop can read it.
                    Application.Current.Properties["retorno"] = resultado.Value<string>("retorno");

                    // When the token is rejected the list is not processed, and the alert further
                    // down handles the response.
                    if(Application.Current.Properties["retorno"].ToString()!="False")
                    { 
                    
					
                      int controle = 0;
                      foreach (JToken lista in token2["lista"])
                      {
                      // Only the first item of a non-poll response sets the paging cursor and the
                      // "existeAnterior" flag. A poll leaves both alone so that it cannot move the
                      // older-messages cursor.
                      if (controle == 0) { 
                          if(nova != "1") { 
						    txtIdMensagem.Text = lista.Value<string>("idMensagem");
						    txtIdMensagem2.Text = lista.Value<string>("existeAnterior");
						    // The server reports that nothing older exists, so the load-older
						    // control is hidden.
						    if (lista.Value<string>("existeAnterior") == "False")
						    {
							    CarregarAnt.IsVisible = false;
						    }
                          }
                      }
                      var idMensagem = lista.Value<string>("idMensagem");
                      var etapa = lista.Value<string>("etapa");
                      var professor_nome = lista.Value<string>("professor_nome");
                      var dataHora = lista.Value<string>("dataHora");
                      de_idUsuario = lista.Value<string>("de_idUsuario");
                      var de_nome = lista.Value<string>("de_nome");
                      var para_idUsuario = lista.Value<string>("para_idUsuario");
                      var para_nome = lista.Value<string>("para_nome");
                      var mensagem = lista.Value<string>("mensagem");
                      var lido = lista.Value<string>("lido");
                      var lidoPor_nome = lista.Value<string>("lidoPor_nome");

                    // An empty id also hides the load-older control.
                    if(idMensagem=="")
                    {
                        CarregarAnt.IsVisible = false;
                    }

                    // Every item without a read time is collected, whoever sent it. For example,
                    // items 12 and 15 unread give "12,15,".
                    if(lido =="")
                    {
                       ListaLido = ListaLido + idMensagem + ",";
                    }
                    
                        
                     // A full load records the row and draws it through carregarMensagens, which
                     // chooses the bubble style from the sender and the read state.
                     if(nova == "0") { 
						    ListConect.Add(new ConectList(etapa, turma, codDis, professor_nome, dataHora, idUsuario.ToString(), de_idUsuario, de_nome, para_idUsuario, para_nome, mensagem,lido,lidoPor_nome));

						    carregarMensagens(idMensagem,foto,curso,escola,codigo,token, turma, codDis, subDis, de_idUsuario, nomeAluno, nomeProf,tipo,dataHora,mensagem, idUsuario.ToString(),lido, idProfessor.ToString(), de_nome);
						
                         
					    }else if(nova == "1")
                        {
                        // Set to 1 when this id was already drawn by an earlier poll.
                        var Zerar = 0;
                        
                        foreach (string mesagemAntiga in ListaMsgNovas)
                        {
                            if(mesagemAntiga == idMensagem)
                            {
                                Zerar = 1;
                            }
                        }
                            if (Zerar == 0) {  
                                // The user's own messages are skipped here because carregarMy
                                // already drew them when they were sent.
                                if (de_idUsuario != idUsuario.ToString())
                                { 
						         carregarYou(nomeProf, mensagem,idMensagem,dataHora,de_nome);
                            	 ListaMsgNovas.Add(idMensagem);
                                 // The badge count grows by one per newly drawn message and is
                                 // never reset in this code.
                                 contMsgNova = contMsgNova + 1;
                                 txtnotMenssagem.Text = contMsgNova.ToString();
                                 imgNot.IsVisible = true;
                                    // On iOS, scrolls the page's scroll member to the stored
                                    // fimScroll offset 100 ms later, after the new bubble has been
                                    // laid out.
                                    if (Device.OS == TargetPlatform.iOS)
                                    {
                                        var position = Convert.ToDouble(Application.Current.Properties["fimScroll"].ToString());

                                        Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                                            scroll.ScrollToAsync(0, position, false);
                 
                                            return false;
                                        });
                                    }
                                
                                }
                         }
                     }

                    // Counts every item, including skipped poll items, so older messages keep
                    // their relative order when inserted.
                    index = index + 1;
                        controle = controle + 1;
                }
                
            
            }
                    }
    
                // Checked even when the list was skipped. A rejected token sends the user back to
                // the login screen.
                if (Application.Current.Properties["retorno"].ToString() == "False")
                {
                    
                    // The accept text is null and the cancel text is "OK", so pressing OK returns
                    // false and takes the branch below.
                    var answer = await DisplayAlert("O Token é inválido", "Reiniciar Sessão",null, "OK");

                    if(answer == false)
                    { 
                        if (Device.OS != TargetPlatform.iOS)
                        {
                            // The login page is inserted beneath this one and this page is popped,
                            // so the login page replaces the chat on the stack rather than being
                            // pushed on top of it.
                            Navigation.InsertPageBefore(new Login("1"), this);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            Navigation.InsertPageBefore(new Login("1"), this);
                            await Navigation.PopAsync();
                        }
                    }

                }
                // The flag is read from its label because poll responses do not refresh it.
                if(txtIdMensagem2.Text =="False")
                    {
                    CarregarAnt.IsVisible = false;
                    }

                // After older messages are inserted, an empty label is placed right after them at
                // index, and 100 ms later it is centred, so the view stays near the boundary
                // between old and already visible messages.
                if (tipo=="antiga") { 
                    Label lblIndex = new Label();
                    MsgAnterior.Children.Insert(index, lblIndex);
                    
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                        posicao(lblIndex, ScrollToPosition.Center,false);
                        
                        return false;
                    });
                }

                // Only full loads report read ids here; polls report through carregarYou.
                if (nova == "0")
                {
                    if (ListaLido != "")
                    {
                        // Uses the sender of the last item, so the report is sent only when that
                        // last item came from someone else.
                        if (de_idUsuario != idUsuario.ToString())
                        {
                            // Drops the trailing comma, e.g. "12,15," becomes "12,15". GravarLido
                            // is async void and is not awaited.
                            ListaLido = ListaLido.Remove(ListaLido.Length - 1);
                            GravarLido(escola, codigo, token, turma, codDis, subDis, ListaLido);
                        }
                    }
                }



            }
            catch
            {
                // Errors during polling are swallowed without an alert, so a failing network does
                // not raise an alert every 3 seconds.
                if (nova != "1")
                    DisplayAlert("Erro", "Opps aconteceu um erro inesperado, tente novamente !", "OK");
            }

            // Hidden after both success and failure, because the catch above swallows every error
            // of a poll.
            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;


            // After a poll that draws nothing, the list stays empty only if no full load ever
            // added an entry, so the empty message is shown just when the chat has no history at
            // all.
            if (ListConect.Count == 0)
            {
                txtAnt.Text = "Não existem mensagens";
                CarregarAnt.IsEnabled = false;

            }

            return repositories;
        }

        /// <summary>
        /// Builds the bubble for one message of a full load. Messages whose sender equals the
        /// current user get a grey bubble, indented on the left, with a "Lido em" line. Others get
        /// a blue bubble, indented on the right, and the unread ones get a "Mensagens Não Lidas"
        /// banner. With tipo "nova" the bubble is appended to LayChat; otherwise it is inserted
        /// into MsgAnterior at the shared index.
        /// </summary>
        public void carregarMensagens(string codigoMensagen,string foto, string curso,string escola, string codigo, string token, string turma, string codDis, string subDis,string de_idUsuario, string nomeAluno, string nomeProf,string tipo,string data,string mensagem, string idUsuario,string lido,string idProfessor,string de_nome)
        {

            // Both ids arrive as strings, so the comparison is by exact text.
            if(de_idUsuario == idUsuario)
            { 
            Label labelAluno = new Label
            {
                Text = de_nome,
                FontSize = 9,
                TextColor = Color.Black
            };

            Label txtDatEnviado = new Label
            {
                Text = "Enviado em " + data + "",
                FontSize = 9,
                TextColor = Color.Black,
                      
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

                Label txtDatleido = new Label
                {
                    Text = "Lido em " + lido + "",
                    FontSize = 9,
                    TextColor = Color.Green
                };
                // A message that has not been read has an empty read time, and its "Lido em" line
                // is hidden.
                if (lido == "")
                    txtDatleido.IsVisible = false;

                var labelRow2 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };
                labelRow2.Children.Add(txtDatEnviado);
                labelRow2.Children.Add(txtDatleido);

                labelRow2.HorizontalOptions = LayoutOptions.End;
                // The negative spacing pulls the sent and read lines closer together.
                labelRow2.Spacing = -2;

                Label texto = new Label
            {
                Text = mensagem,
                TextColor = Color.Black,
            };

            var labelRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Spacing = 5,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,
                
            };
            labelRow.Children.Add(labelAluno);
            labelRow.Children.Add(texto);
            labelRow.Children.Add(labelRow2);

            var frame = new Frame
            {
                BackgroundColor = Color.FromHex("#E6E6E6"),
                Content = new StackLayout
                {
                    Children = {
                        labelRow
                    }
                },
                 
                OutlineColor = Color.Black,
                Padding = new Thickness(10, 3, 10, 3),
                HasShadow = false
            };

            // The 30-point left padding pushes the user's own bubbles to the right.
            StackLayout textoChat = new StackLayout
            {
                Padding = new Thickness(30, 0, 0, 0),
                Children = {frame}
            };

            // Appended bubbles are scrolled into view at the end 100 ms later, once they are laid
            // out. Inserted older bubbles are left where they are, and CarregarLista centres the
            // boundary label instead.
            if (tipo == "nova") { 
                LayChat.Children.Add(textoChat);

                
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                    posicao(textoChat, ScrollToPosition.End, false);
                    return false;
                });

            } else
                {
                   
                    MsgAnterior.Children.Insert(index, textoChat);
                }
                // Creates an empty receipt slot for this id, which Lido may later fill.
                Application.Current.Properties["Codigo" + codigoMensagen] = "";
            }
            else
            {

                // An unread message from another user. Only the first such message on a "nova"
                // load can bring the banner, and it does not scroll itself to the end.
                if (lido == "")
                { 
                    if (tipo == "nova") { 
                       Label labelNTlyd = new Label
                       {
                          Text = "Mensagens Não Lidas",
                          TextColor = Color.Gray,
                          HorizontalOptions = LayoutOptions.Center
                        };

                        StackLayout naoLido = new StackLayout
                        {
                          Children = {
                           labelNTlyd
                         },
                          BackgroundColor = Color.FromHex("#E6E6E6"),
                          Padding = new Thickness(10, 10, 10, 10)
                       };
                        // The banner goes before the first unread message only, once per page
                        // instance.
                        if (cont == 0)
                        { 
                        LayChat.Children.Add(naoLido);

                            // The 200 ms delay lets this scroll run after the 100 ms end-scrolls
                            // started by the same load, so the view settles with the banner
                            // centred.
                            Device.StartTimer(TimeSpan.FromMilliseconds(200), () => {
                                var posiciaoY = naoLido.AnchorY;
                                scroll.ScrollToAsync(naoLido, ScrollToPosition.Center, false);
                                return false;
                            });
                            cont++;
                        }
                    }

                 Label labelAluno = new Label
                 {
                    Text = de_nome,
                      FontSize = 9,
                      TextColor = Color.White
                 };
                 Image imgmsg = new Image
                 {
                     Source = "m.png",
                     HeightRequest = 10
                 };
                 var labelRow2 = new StackLayout
                  {
                       Orientation = StackOrientation.Horizontal
                 };
                  labelRow2.Children.Add(imgmsg);
                  labelRow2.Children.Add(labelAluno);

                Label txtDatEnviado = new Label
                {
                    Text = "Enviado em " + data + "",
                    FontSize = 9,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.End
                };

                Label texto = new Label
                {
                    Text = mensagem,
                    TextColor = Color.White

                };

                var labelRow = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 5,
                    Padding = new Thickness(5, 5, 5, 5),
                    Orientation = StackOrientation.Vertical,

                };
                labelRow.Children.Add(labelRow2);
                labelRow.Children.Add(texto);
                labelRow.Children.Add(txtDatEnviado);

                var frame = new Frame
                {
                    BackgroundColor = Color.FromHex("#355D90"),
                    Content = new StackLayout
                    {
                        Children = {
                        labelRow
                    }
                    },

                    OutlineColor = Color.White,
                    Padding = new Thickness(10, 3, 10, 3),
                    HasShadow = false
                };

                // The 30-point right padding keeps other users' bubbles on the left.
                StackLayout textoChat = new StackLayout
                {
                    Padding = new Thickness(0, 0, 30, 0),
                    Children = { frame }
                };
                    // Older bubbles are inserted at the same index as in the own-message branch,
                    // so mixed senders keep server order.
                    if (tipo == "nova")
                        LayChat.Children.Add(textoChat);
                    else
                        MsgAnterior.Children.Insert(index, textoChat);
                }
                else
                {
                    Label labelAluno = new Label
                    {
                        Text = de_nome,
                        FontSize = 9,
                        TextColor = Color.White
                    };
                    Image imgmsg = new Image
                    {
                        Source = "m.png",
                        HeightRequest = 10
                    };
                    var labelRow2 = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal
                    };
                    labelRow2.Children.Add(imgmsg);
                    labelRow2.Children.Add(labelAluno);

                    Label txtDatEnviado = new Label
                    {
                        Text = "Enviado em " + data + "",
                        FontSize = 9,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.End
                    };

                    // For other users' messages the read time is labelled "Recebido em".
                    Label txtDatleido = new Label
                    {
                        Text = "Recebido em " + lido + "",
                        FontSize = 9,
                        TextColor = Color.White,

                    };
                    if (lido == "")
                        txtDatleido.IsVisible = false;

                    var labelRow2reb = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                    };
                    labelRow2reb.Children.Add(txtDatEnviado);
                    labelRow2reb.Children.Add(txtDatleido);

                    labelRow2reb.HorizontalOptions = LayoutOptions.End;
                    labelRow2reb.Spacing = -2;

                    Label texto = new Label
                    {
                        Text = mensagem,
                        TextColor = Color.White

                    };

                    var labelRow = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 5,
                        Padding = new Thickness(5, 5, 5, 5),
                        Orientation = StackOrientation.Vertical,

                    };
                    labelRow.Children.Add(labelRow2);
                    labelRow.Children.Add(texto);
                    labelRow.Children.Add(labelRow2reb);

                    var frame = new Frame
                    {
                        BackgroundColor = Color.FromHex("#355D90"),
                        Content = new StackLayout
                        {
                            Children = {
                        labelRow
                    }
                        },

                        OutlineColor = Color.White,
                        Padding = new Thickness(10, 3, 10, 3),
                        HasShadow = false
                    };

                    // A read message from another user is appended and scrolled to, like the
                    // user's own new messages.
                    StackLayout textoChatyou = new StackLayout
                    {
                        Padding = new Thickness(0, 0, 30, 0),
                        Children = { frame }
                    };
                    if (tipo == "nova") { 
                        LayChat.Children.Add(textoChatyou);

                        Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                            posicao(textoChatyou, ScrollToPosition.End,false);
                            return false;
                        });
                    }
                    else
                        MsgAnterior.Children.Insert(index, textoChatyou);

                }
            }
                
        }

        /// <summary>
        /// Sends the text box content. A pending bubble ("Enviando" with a spinner) is drawn first,
        /// and the request is made afterwards. On success the bubble gets a local time stamp and
        /// the box is cleared. On failure it is hidden and an alert is shown. A 3-second timer then
        /// waits for the read receipt through Lido. The returned list holds the ids found in the
        /// server reply.
        /// </summary>
        public async Task<List<string>> carregarMy(string nomeAluno, string nomeProf, string foto, string curso, string escola, string codigo, string token, string turma, string codDis, string subDis,string idUsuario,string idProfessor)
        {

            //Enviar Mesagem

            List<string> repositories = new List<string>();

            // Stays "" when the reply has no list items or the request fails, and the receipt
            // timer then stops on its first tick.
            string codigoMensagen = "";

            // The time parts are taken before the request, so the stamp shows when sending
            // started.
            string dia = DateTime.Now.Day.ToString();
            string mes = DateTime.Now.Month.ToString();

            string hora = DateTime.Now.Hour.ToString();
            string minutos = DateTime.Now.Minute.ToString();

            Label nomeAluo = new Label
            {
                Text = "",
                FontSize = 9,
                TextColor = Color.Black
            };

            Label dateTime = new Label
            {
                Text = "Enviando",
                FontSize = 9,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            // Spinner inside the pending bubble, hidden once the server confirms the message.
            ActivityIndicator ActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = Xamarin.Forms.Color.Red,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center
            };
            var labelRow2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            labelRow2.Children.Add(dateTime);
            labelRow2.Children.Add(ActivityIndicator);

            labelRow2.HorizontalOptions = LayoutOptions.End;
            labelRow2.Spacing = -2;

            Label txtLido = new Label
            {
                Text = "",
                FontSize = 9,
                TextColor = Color.Green
            };

            var labelRow2da = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            labelRow2da.Children.Add(labelRow2);
            labelRow2da.Children.Add(txtLido);

            labelRow2da.HorizontalOptions = LayoutOptions.End;
            labelRow2da.Spacing = -2;

            // Copies the text now, because the box is cleared only after a successful save.
            Label textoam = new Label
            {
                Text = texto.Text,
                TextColor = Color.Black,

            };

            var labelRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,

            };
            labelRow.Children.Add(nomeAluo);
            labelRow.Children.Add(textoam);
            labelRow.Children.Add(labelRow2da);

            var frame = new Frame
            {
                BackgroundColor = Color.FromHex("#E6E6E6"),
                Content = new StackLayout
                {
                    Children = {
                        labelRow
                    }
                },

                OutlineColor = Color.Black,
                Padding = new Thickness(10, 3, 10, 3),
                HasShadow = false
            };

            StackLayout textoChat = new StackLayout
            {
                Padding = new Thickness(30, 0, 0, 0),
                Children = { frame }
            };

            // The bubble is shown at once, before the request, so the user sees the message right
            // away.
            LayChat.Children.Add(textoChat);

            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                posicao(frame, ScrollToPosition.End,true);
                return false;
            });

            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                return false;
            });

            try
            {
                // Only the message text is escaped; the other values go into the query as they
                // are. The user is both idUsuario and de_idUsuario, and the teacher is the
                // recipient.
                var uri = string.Format("https://api.school-portal.example/SchoolPortalAPI/Mensagens/gravarMensagem/json?" + "token=" + token + "&escola=" + escola + "&turma=" + turma + "&coddis=" + codDis + "&subdis=" + subDis + "&codigo=" + codigo + "&idUsuario=" + idUsuario + "&de_idUsuario=" + idUsuario + "&para_idUsuario=" + idProfessor + "&mensagem=" + Uri.EscapeDataString(texto.Text ?? "") + "");

                HttpClient _httpClient = new HttpClient();
                HttpResponseMessage httpResponse = new HttpResponseMessage();
                _httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");

                var httpResponses = await _httpClient.GetAsync(uri);
                httpResponses.EnsureSuccessStatusCode();

                var Jsonres = await httpResponses.Content.ReadAsStringAsync();

                // Same wrapping as in CarregarLista: the single object becomes a one-element
                // array.
                JArray array = JArray.Parse("[" + Jsonres + "]");

                foreach (JToken token2 in array)
                {
                    foreach (JToken lista in token2["lista"])
                    {
                        codigoMensagen = lista.Value<string>("idMensagem");
                        // The sender name from the server fills the blank name label of the
                        // pending bubble.
                        nomeAluo.Text = lista.Value<string>("de_nome"); ;
                        // Prepares the receipt slot so that the timer below can call ToString on
                        // it.
                        Application.Current.Properties["Codigo" + codigoMensagen] = "";
                        repositories.Add(codigoMensagen);
                        // The server signals a failed save with the literal text "Null".
                        if (codigoMensagen != "Null")
                        {
                            texto.Text = "";
                            // Built from local time with two digits each, e.g. 9 h 5 min on 3
                            // March gives "Enviado em 03/03 às 09:05".
                            dateTime.Text = "Enviado em " + dia.PadLeft(2, '0') + "/" + mes.PadLeft(2, '0') + " às " + hora.PadLeft(2, '0') + ":" + minutos.PadLeft(2, '0') + "";
                            dateTime.TextColor = Color.Green;
                            ActivityIndicator.IsVisible = false;
                            ActivityIndicator.IsRunning = false;
                            Enviar.IsEnabled = true;
                        }
                        else
                        {
                            // The failed bubble is hidden, the button enabled again, and the text
                            // kept so the user can retry.
                            DisplayAlert("Erro", "Não foi possivel enviar a mensagem, tente novamente", "OK");
                            Enviar.IsEnabled = true;
                            Enviar.IsVisible = true;
                            textoChat.IsVisible = false;
                        }
                    }
                }

            }
            catch
            {
                // Network or parse failures are handled like a refused save.
                DisplayAlert("Erro", "Não foi possivel enviar a mensagem, tente novamente", "OK");

                Enviar.IsEnabled = true;
                Enviar.IsVisible = true;
                textoChat.IsVisible = false;
            }

            ActivityIndicatorLayout.IsVisible = false;
            activ.IsRunning = false;
            // Every 3 seconds the receipt is looked up again until a read time is stored, then the
            // timer stops; it stops too when the message was not saved or the page has been left.
            Device.StartTimer(TimeSpan.FromSeconds(3), () => {
                // Also stops when the save returned "Null" or no id.
                if (codigoMensagen == "" || codigoMensagen == "Null" || !Navigation.NavigationStack.Contains(this))
                    return false;


                
                // Lido is async void and is not awaited, so the check below sees what an earlier
                // tick stored. A receipt found on tick 2 is therefore shown on tick 3.
                Lido(codigoMensagen, nomeAluno, nomeProf, foto, curso, escola, codigo, token, turma, codDis, subDis, idUsuario, idProfessor);

                if (Application.Current.Properties["Codigo" + codigoMensagen].ToString() != "")
                {
                    // Shows the read time on the sent bubble once Lido has filled the slot, and
                    // ends the timer.
                    txtLido.Text = "Lido em" + Application.Current.Properties["Codigo" + codigoMensagen] + "";
                    txtLido.IsVisible = true;
                    return false;
                }
                else
                    return true;
            });

            return repositories;
        }

        /// <summary>
        /// Reports a comma-separated id list as read. The response is read and ignored, and every
        /// error is swallowed. Callers do not wait for it because it is async void.
        /// </summary>
        public async void GravarLido(string escola, string codigo, string token, string turma, string codDis, string subDis,string ListaLido)
        {
            try
            {
                // The list goes into the query without escaping; the ids are joined with bare
                // commas.
                var uri = string.Format("https://api.school-portal.example/SchoolPortalAPI/Mensagens/gravarLido/json?" + "token=" + token + "&escola=" + escola + "&turma=" + turma + "&codigo=" + codigo + "&coddis=" + codDis +"&subdis=" + subDis + "&lista=" + ListaLido + "");


                HttpClient _httpClient = new HttpClient();
                HttpResponseMessage httpResponse = new HttpResponseMessage();
                _httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");

                var httpResponses = await _httpClient.GetAsync(uri);
                httpResponses.EnsureSuccessStatusCode();

                var Jsonres = await httpResponses.Content.ReadAsStringAsync();

            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Looks up the read time of one sent message. It fetches the newest page (pagina 0, cursor
        /// 0) and copies the message's "lido" value into its "Codigo"+id slot. If the message is
        /// not on that page, the slot stays empty and the receipt timer keeps asking.
        /// </summary>
        public async void Lido(string codigoMensagen, string nomeAluno, string nomeProf, string foto, string curso, string escola, string codigo, string token, string turma, string codDis, string subDis, string idUsuario,string idProfessor)
        {
            try
            {

              
                // No novas parameter is sent here, unlike the other list requests.
                var uri = string.Format("https://api.school-portal.example/SchoolPortalAPI/Mensagens/listarMensagens/json?" + "token=" + token + "&escola=" + escola + "&turma=" + turma + "&codigo=" + codigo + "&coddis=" + codDis + "&subdis=" + subDis + "&pagina=0&idMensagemPag=0");

                HttpClient _httpClient = new HttpClient();
                HttpResponseMessage httpResponse = new HttpResponseMessage();
                _httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");

                var httpResponses = await _httpClient.GetAsync(uri);
                httpResponses.EnsureSuccessStatusCode();

                var Jsonres = await httpResponses.Content.ReadAsStringAsync();

                JArray array = JArray.Parse("[" + Jsonres + "]");

                // Also resets the shared index that CarregarLista uses for inserting older
                // messages.
                index = 0;
                foreach (JToken token2 in array)
                {

                    foreach (JToken lista in token2["lista"])
                    {
                        var idMensagem = lista.Value<string>("idMensagem");
                        // Matches by exact id text against the id returned when the message was
                        // saved.
                        if (codigoMensagen == idMensagem)
                        {
                            var lido = lista.Value<string>("lido");
                            // Stores whatever the server reports, including an empty string while
                            // the message is unread.
                            Application.Current.Properties["Codigo" + codigoMensagen] = lido;
                        }
                        
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Appends a message that polling found from another user as a blue bubble. It scrolls to
        /// it with animation and reports the unread ids collected so far in the current poll as
        /// read, using the session values stored by the constructor. For example, a poll returning
        /// unread ids 40 and 41 sends "40" while drawing 40 and "40,41" while drawing 41.
        /// </summary>
        public void carregarYou(string nome,string text,string idMensagem, string dataEnviado,string de_nome)
        {
            barra = 1;
            var labelAluno = new Label
            {
                Text = de_nome,
                FontSize = 9,
                TextColor = Color.White
            };
            Image imgmsg = new Image
            {
                Source = "m.png",
                HeightRequest = 10
            };
            var labelRow2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            labelRow2.Children.Add(imgmsg);
            labelRow2.Children.Add(labelAluno);

            string dia = DateTime.Now.Day.ToString();
            string mes = DateTime.Now.Month.ToString();

            string hora = DateTime.Now.Hour.ToString();
            string minutos = DateTime.Now.Minute.ToString();

            // The shown time is the server's dataEnviado, not the local clock.
            Label txtDatEnviado = new Label
            {
                Text = "Enviado em " + dataEnviado + "",
                FontSize = 9,
                TextColor = Color.White,
                      
                HorizontalOptions = LayoutOptions.End
            };

            Label texto = new Label
            {
                Text = text,
                TextColor = Color.White
                
            };

            var labelRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = new Thickness(5,5,5,5),
                Orientation = StackOrientation.Vertical,
               
            };
            labelRow.Children.Add(labelRow2);
            labelRow.Children.Add(texto);
            labelRow.Children.Add(txtDatEnviado);

            var frame = new Frame
            {
                BackgroundColor = Color.FromHex("#355D90"),
                Content = new StackLayout
                {
                    Children = {
                        labelRow
                    }
                },

                OutlineColor = Color.White,
                Padding = new Thickness(10, 3, 10, 3),
                HasShadow = false
            };

            // Indented on the right like other users' bubbles in carregarMensagens.
            StackLayout textoChatyou = new StackLayout
            {
                Padding = new Thickness(0, 0, 30, 0),
                Children = { frame }
            };

            LayChat.Children.Add(textoChatyou);

            // barra was set to 1 at the top of this method, so this block runs on each call.
            if (barra == 1)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                    posicao(textoChatyou, ScrollToPosition.End, true);
                    return false;
                });
                    // Skipped when nothing in this poll was unread; otherwise Remove would be
                    // called on an empty string.
                    if (ListaLido != "")
                    { 
                     // Sends the list without the trailing comma left by the collecting loop, which
                     // stays for the next id of the same poll.
                     GravarLido(Application.Current.Properties["Escola"].ToString(), Application.Current.Properties["Codigo"].ToString(), Application.Current.Properties["Token"].ToString(), Application.Current.Properties["Turma"].ToString(), Application.Current.Properties["CodDis"].ToString(), Application.Current.Properties["SubDis"].ToString(), ListaLido.Remove(ListaLido.Length - 1));
                    }
                    // Cleared again after scrolling and reporting.
                    barra = 0;
            }
        }

        /// <summary>
        /// async void wrapper so timer callbacks can start a scroll without awaiting it. It uses
        /// the page's scroll member, not the local ScrollView created in the constructor.
        /// </summary>
        public async void  posicao(Xamarin.Forms.Element element, ScrollToPosition position,bool animated)
        {
	        await this.scroll.ScrollToAsync(element, position, animated);
        }

        /// <summary>
        /// One message row as recorded by CarregarLista for full loads.
        /// </summary>
        public class ConectList
        {
            /// <summary>
            /// Setters are public but getters are private, so the values can be read only inside
            /// ConectList.
            /// </summary>
            public string Etapa { set; private get; }
            public string Turma { set; private get; }
            public string CodDis { set; private get; }
            public string CodigoAluno { set; private get; }
            public string DataHora{ set; private get; }
            public string IdUsuario { set; private get; }
            public string De_idUsuario { set; private get; }
            public string De_nome { set; private get; }
            public string Para_idUsuario { set; private get; }
            public string Para_nome { set; private get; }
            public string Mensagem { set; private get; }
            public string Lido { set; private get; }
            public string LidoPor_nome { set; private get; }
            /// <summary>
            /// Copies each argument into the property of the same position.
            /// </summary>
            public ConectList(string etapa, string turma, string codDis, string  codigoAluno, string dataHora, string idUsuario, string de_idUsuario,string de_nome, string para_idUsuario,string para_nome,string mensagem,string lido,string lidoPor_nome)
            {

                Etapa = etapa;
                Turma = turma;
                CodDis = codDis;
                // CarregarLista passes professor_nome as this fourth argument.
                CodigoAluno = codigoAluno;
                DataHora = dataHora;
                IdUsuario = idUsuario;
                De_idUsuario = de_idUsuario;
                De_nome = de_nome;
                Para_idUsuario = para_idUsuario;
                Para_nome = para_nome;
                Mensagem = mensagem;
                Lido = lido;
                LidoPor_nome = lidoPor_nome;
        }
    }

    }


}
