using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static App1.Tests.Aparelho;

namespace App1.Tests
{
    [Collection("App")]
    public class PaginasTest
    {
        /// <summary>Opens Aulas from Inicial's tile, checks that it shows its two images, then taps one.</summary>
        static void AbrirPorAulas(Android.Host.Phone phone, string imagem)
        {
            Tocar(phone, "lyAul");
            // Both images must be in the dump, salaVirtualbt next to conteudobt, before one is
            // tapped.
            Assert.True(phone.Esperar(() => phone.PaginaAtual is Aulas && phone.Tela().Contains("Image salaVirtualbt \"salavirtual\"\n  [4] Image conteudobt \"conteudo\"")));
            Tocar(phone, imagem);
        }

        [Fact]
        public void EstouChegandoSendsHabWithThePositionThenDesAndStopsListening()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyEst");
                // A Switch in the dump means the student rows are rendered.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is EstouChegando && phone.Tela().Contains("Switch")));
                var lista = Nome<ListView>(phone, "list");
                // List cells come from the item template and have no names, so the first cell's
                // Switch is reached through TemplatedItems.
                var chave = phone.NoMain(() => ((ViewCell)((ITemplatedItemsView<Cell>)lista).TemplatedItems[0]).View.Descendants().OfType<Switch>().First());
                phone.NoMain(() => chave.IsToggled = true);
                // Switching on sends HAB with the student's code followed by a comma and the
                // latitude of the GPS stub's default, used when ESCOLA_GPS is not set.
                Assert.True(phone.Esperar(() => Api.Localizacoes.Any(l => l.Situacao == "HAB" && l.Alunos == "20261001," && l.Latitude == "-23.5505")));
                // Switching on must also start the geolocator listening; switching off below sends
                // DES and stops it.
                Assert.True(Plugin.Geolocator.CrossGeolocator.Current.IsListening);
                phone.NoMain(() => chave.IsToggled = false);
                Assert.True(phone.Esperar(() => Api.Localizacoes.Any(l => l.Situacao == "DES")));
                Assert.False(Plugin.Geolocator.CrossGeolocator.Current.IsListening);

                // A cell built from the template with code "12" that is not in the list, to test
                // how codes are removed.
                var celula = phone.NoMain(() => (ViewCell)lista.ItemTemplate.CreateContent());
                phone.NoMain(() => celula.BindingContext = new EstouChegando.NomeAlunoEstouChegando("Doze", "12", "", "", "", "", true));
                phone.NoMain(() => Application.Current.Properties["CodigoGps"] = "112,12,");
                phone.NoMain(() => celula.View.Descendants().OfType<Switch>().First().IsToggled = false);
                // Switching it off takes "12," out of "112,12," and leaves "112,", so only the
                // whole code is removed, not the "12" inside "112".
                Assert.Equal("112,", phone.NoMain(() => Application.Current.Properties["CodigoGps"]));
                // The DES record then carries the codes that remain, "112,".
                Assert.True(phone.Esperar(() => Api.Localizacoes.Any(l => l.Situacao == "DES" && l.Alunos == "112,")));
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void SalaVirtualRowsShowDeadlinesAndOpenWeb()
        {
            var phone = Logado();
            try
            {
                AbrirPorAulas(phone, "salaVirtualbt");
                // On failure the message carries the screen dump and the recorded failures.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is SalaVirtual && phone.Tela().Contains("Trabalho de Ciências")), phone.Tela() + string.Join("\n", phone.Falhas));
                var tela = phone.Tela();
                // A deadline is shown as a day label followed by a month abbreviation.
                Assert.Contains("Label \"20\"\n      [9] Label \"DEZ\"", tela);
                Assert.Contains("Vídeo sobre o ciclo da água", tela);
                // Split gives one more piece than there are matches, so this means exactly two
                // rows show "Prazo".
                Assert.Equal(2, tela.Split("\"Prazo\"").Length - 1);
                var lista = Nome<ListView>(phone, "list");
                // The second row's frame is gray.
                Assert.Equal(Color.Gray, phone.NoMain(() => ((ViewCell)((ITemplatedItemsView<Cell>)lista).TemplatedItems[1]).View.Descendants().OfType<Frame>().First().BackgroundColor));
                TocarLinha(phone, 0);
                // Tapping the first row opens Web on that row's link.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Web && phone.Tela().Contains("http://docs.school-portal.example/sv/1.html")));
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is SalaVirtual));
                // The dump is refreshed after going back so the row numbers of the next command
                // match the list as shown; the entry chosen has no content and the page says so.
                phone.Tela();
                phone.Comando("row 1 1");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"Nenhum conteúdo encontrado\"")));
                SoHttps();
            }
            finally { phone.Parar(); }
        }
    
        [Fact]
        public void ConteudoRowOpensConteudoPageWithTheWholeContentAndHomework()
        {
            var phone = Logado();
            try
            {
                AbrirPorAulas(phone, "conteudobt");
                // The list shows a shortened preview ending in "...".
                Assert.True(phone.Esperar(() => phone.PaginaAtual is pgConteudo && phone.Tela().Contains("Frações equivalentes e simplificação de ...")));
                var cargas = Pedidos("Aulas/json").Length;
                EscolherAluno(phone, 0);
                // Picking the same student again reloads Aulas/json; waiting for the activity
                // indicator to stop makes sure the tap hits the reloaded list.
                Assert.True(phone.Esperar(() => Pedidos("Aulas/json").Length > cargas && !Nome<ActivityIndicator>(phone, "activ").IsRunning));
                TocarLinha(phone, 0);
                Assert.True(phone.Esperar(() => phone.PaginaAtual is ConteudoPage));
                // The short wait must give false: a single tap, even during a reload, may push
                // ConteudoPage only once.
                Assert.False(phone.Esperar(() => phone.PaginaAtual.Navigation.NavigationStack.Count(p => p is ConteudoPage) > 1, 2));
                var tela = phone.Tela();
                Assert.Contains("\"11/12 - Matemática\"", tela);
                // The detail page shows the whole text, with its CRLF line break, where the list
                // showed a preview.
                Assert.Contains("simplificação de frações.\r\nExercícios da página 42.", tela);
                Assert.Contains("\"Lista de exercícios 5\"", tela);
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void ComunicadosTabsListTheirRowsAndAnOpenedUnreadOccurrenceTurnsRead()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyCom");
                // The first tab is loaded when a dated subject entry appears.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Comunicados && phone.Tela().Contains("\"10/12 - História\"")));
                Clicar(phone, "Ocorrências");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("Image \"mail1.png\"")));
                // The occurrences tab shows the unread envelope mail1.png and a badge of 1.
                Assert.Equal("1", Nome<Label>(phone, "notific").Text);
                TocarLinha(phone, 0);
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Web && phone.Tela().Contains("http://docs.school-portal.example/ocorrencias/1.html")));
                phone.Comando("back");
                // Opening the unread occurrence and coming back removes the envelope and hides the
                // badge.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Comunicados && !phone.Tela().Contains("mail1.png")));
                Assert.False(Nome<Label>(phone, "notific").IsVisible);
                Clicar(phone, "Comunicados");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"02/12 - Calendário de provas\"")));
                EscolherAluno(phone, 1);
                // Pedidos matches routes without regard to case, so "Aulas/JSON" finds the same
                // requests as "Aulas/json"; the reload must ask for the second student's code.
                Assert.True(phone.Esperar(() => Pedidos("Aulas/JSON").Any(u => u.Query.Contains("codigo=20261002")) && !Nome<ActivityIndicator>(phone, "activ").IsRunning));
                Clicar(phone, "Ocorrências");
                Assert.True(phone.Esperar(() => Pedidos("Ocorrencias/json").Any(u => u.Query.Contains("codigo=20261002")) && phone.Tela().Contains("Nenhuma Informação encontrada")
                    && Nome<Button>(phone, "btFaltas").IsEnabled && Nome<Button>(phone, "btComunicados").IsEnabled));
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void WebLoadsTheUrlWithAccentsFoldedAndOpensAFollowedLinkInTheBrowser()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyCom");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Comunicados && phone.Tela().Contains("10/12 - História")));
                Clicar(phone, "Comunicados");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("05/12 - Festa de fim de ano")));
                TocarLinha(phone, 0);
                // The expected URL has the accented letters of the title replaced by plain ones
                // and spaces sent as %20.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Web && phone.Tela().Contains("\"http://docs.school-portal.example/comunicados/Festa%20de%20confraternizacao.html\"")));
                var web = phone.NoMain(() => phone.PaginaAtual.Descendants().OfType<WebView>().First());
                var navegacao = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://docs.school-portal.example/anexo.pdf");
                phone.NoMain(() => ((IWebViewController)web).SendNavigating(navegacao));
                // A navigation to another page from inside Web is cancelled, and the host logs
                // that the link is opened in the browser instead.
                Assert.True(navegacao.Cancel);
                Assert.True(phone.Esperar(() => Mostrou(phone, "Abrindo no navegador: http://docs.school-portal.example/anexo.pdf")));
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void FinanceiroListsBillsByKindCopiesTheDigitableLineAndShowsPaidValues()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyFin");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Financeiro && phone.Tela().Contains("\"10/11/2026\"")));
                TocarLinha(phone, 0);
                // Tapping an open bill asks whether to copy its digitable line; after OK the host
                // logs what reached the clipboard.
                Responder(phone, "Copiar linha Digitavel para pagamento?");
                Assert.True(phone.Esperar(() => Mostrou(phone, "Área de transferência: 34191.79001 01043.510047 91020.150008 1 91230000098000")));
                Clicar(phone, "A Vencer");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"10/01/2027\"")));
                phone.NoMain(() => ((IButtonController)Nome<Button>(phone, "btPrincipal")).SendClicked());
                // btPrincipal opens an action sheet of bill kinds, answered with the paid bills.
                Responder(phone, "Escolha o tipo de boleto", "BOLETOS PAGOS");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"10/10/2026\"")));
                TocarLinha(phone, 0);
                // A paid bill's alert gives value and amount paid on two CRLF-separated lines; it
                // is matched exactly through Pendente, then answered.
                Assert.True(phone.Esperar(() => phone.Pendente?.Mensagem == "Valor: R$350,00\r\nValor Pago: R$350,00"));
                phone.Responder("OK");
                var lista = Nome<ListView>(phone, "list");
                // Each row has exactly one context action, and activating it copies that bill's
                // line.
                phone.NoMain(() => ((IMenuItemController)((ITemplatedItemsView<Cell>)lista).TemplatedItems[0].ContextActions.Single()).Activate());
                Assert.True(phone.Esperar(() => Mostrou(phone, "Área de transferência: 34191.79001 01043.510047 91020.150008 3 91000000035000")));
                Tocar(phone, "layPriv");
                // layPriv opens the privacy policy in Web.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Web && phone.Tela().Contains("politica-privacidade")));
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Financeiro));
                phone.Tela();
                phone.Comando("row 1 1");
                // After a refreshed dump, the row command leads to the message that no open bills
                // exist.
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"Não existem boletos em Aberto\"")));
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Inicial));
                Tocar(phone, "lyFin");
                // Reopening Financeiro from Inicial lists both students in its menu.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Financeiro && phone.Tela().Contains("ImageCell \"Bruno Souza\"")));
                EscolherAluno(phone, 0);
                // Picking the first student reloads the bills with its code, checked on the latest
                // request.
                Assert.True(phone.Esperar(() => Pedidos("Financeiro/json").Last().Query.Contains("codigo=20261001") && !Nome<ActivityIndicator>(phone, "activ").IsRunning));
                var cargas = Pedidos("Financeiro/json").Length;
                Clicar(phone, "A Vencer");
                Assert.True(phone.Esperar(() => Pedidos("Financeiro/json").Length > cargas));
                // Switching to the open bills tab loads again, still for the student picked.
                Assert.Contains("codigo=20261001", Pedidos("Financeiro/json").Last().Query);
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void AFailingServerIsToldOfOnEachPageAndNeverClosesTheApp()
        {
            const string Erro = "Opps aconteceu um erro inesperado, tente novamente !";
            var phone = Logado();
            try
            {
                Api.Falhar = true;
                foreach (var (tile, pagina) in new[] { ("lyAul", typeof(Aulas)), ("lyEst", typeof(EstouChegando)), ("lyRel", typeof(QuestionarioDados)), ("layCare", typeof(ConectList)) })
                {
                    Tocar(phone, tile);
                    Assert.True(phone.Esperar(() => pagina.IsInstanceOfType(phone.PaginaAtual)));
                    Responder(phone, Erro);
                    phone.Comando("back");
                    Assert.True(phone.Esperar(() => phone.PaginaAtual is Inicial));
                }
                Tocar(phone, "lyFin");
                // Financeiro is only checked for the alert, not for its page type.
                Responder(phone, Erro);
                Api.Falhar = false;

                Tocar(phone, "lyRel");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioDados && phone.Tela().Contains("Convívio em grupo")));
                Api.Falhar = true;
                TocarLinha(phone, 1);
                // The questionnaire list is loaded before failing is turned on, so only the
                // answers page meets the error.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioResposta));
                Responder(phone, Erro);
                phone.Comando("back");
                // Two backs leave the answers page and the list, returning to Inicial.
                phone.Comando("back");
                Api.Falhar = false;

                Tocar(phone, "lyEst");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is EstouChegando && phone.Tela().Contains("Switch")));
                var chave = phone.NoMain(() => ((ViewCell)((ITemplatedItemsView<Cell>)Nome<ListView>(phone, "list")).TemplatedItems[0]).View.Descendants().OfType<Switch>().First());
                var envios = Pedidos("LocalizacaoGravar/json").Length;
                Api.Falhar = true;
                phone.NoMain(() => chave.IsToggled = true);
                // Even while failing, switching on still sends a location request.
                Assert.True(phone.Esperar(() => Pedidos("LocalizacaoGravar/json").Length > envios));
                phone.NoMain(() => chave.IsToggled = false);
                // Switching off afterwards still sends DES, after the failed HAB.
                Assert.True(phone.Esperar(() => Pedidos("LocalizacaoGravar/json").Last().Query.Contains("situacao=DES")));
                // No failure reached the host, so no error closed the app.
                Assert.Empty(phone.Falhas);
            }
            finally
            {
                // Api is shared by all tests, so failing is turned off even when an assertion
                // above throws.
                Api.Falhar = false;
                phone.Parar();
            }
        }

        [Fact]
        public void NotasParciaisShowsEachPhaseByButtonAndActionSheet()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyNot");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is NotasParciais && phone.Tela().Contains("\"8,5\"")));
                // The first phase shows a grade of 8,5, and a subject with no grade shows "-".
                Assert.Contains("Label \"Português\"\n      [14] Label \"-\"", phone.Tela());
                Clicar(phone, "2º Bimestre");
                // The phase button reloads, and a subject missing from that phase disappears.
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"7,0\"") && !phone.Tela().Contains("Português")));
                phone.NoMain(() => ((IButtonController)Nome<Button>(phone, "btPrincipal")).SendClicked());
                // The action sheet of phases chooses the third one, which has no data and shows
                // the empty message.
                Responder(phone, "Escolha a Fase", "3º Bimestre");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"Não existem informações para esta fase\"")));
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void NotasDetalhadasShowsGroupsAndAssessmentsOrTheEmptyMessage()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyNot");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is NotasParciais && phone.Tela().Contains("\"8,5\"")));
                TocarLinha(phone, 0);
                Assert.True(phone.Esperar(() => phone.PaginaAtual is NotasDetalhadas && phone.Tela().Contains("Trabalho em grupo")));
                var tela = phone.Tela();
                Assert.Contains("\"Notas Detalhadas - Matemática\"", tela);
                Assert.Contains("\"Nota:8,5\"", tela);
                Assert.Contains("\"Provas\"", tela);
                // The detail page shows the subject and grade in its header, then groups such as
                // tests with their weighting rule and each assessment.
                Assert.Contains("\"(Média ponderada)\"", tela);
                Assert.Contains("\"Prova 2\"", tela);
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is NotasParciais));
                TocarLinha(phone, 1);
                // The second subject has no grades in this phase and shows the empty message.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is NotasDetalhadas && phone.Tela().Contains("Não existem notas para esta disciplina nesta fase")));
                var celula = phone.NoMain(() => (ViewCell)((ITemplatedItemsView<Cell>)Nome<ListView>(phone, "list")).TemplatedItems[0]);
                // Clearing a cell's BindingContext must not throw; Falhas stays empty.
                phone.NoMain(() => celula.BindingContext = null);
                Assert.Empty(phone.Falhas);
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void BoletimShowsColumnsAndReloadsThePhaseChosen()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyBol");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Boletin && phone.Tela().Contains("Português")));
                // The header columns run in order: subject, grade, absences, recovery.
                Assert.Contains("Label \"Disciplina\"\n  [8] Label \"Nota\"\n  [9] Label \"Faltas\"\n  [10] Label \"Rec.\"", phone.Tela());
                // A row follows the same order, with "-" when there is no recovery grade.
                Assert.Contains("Label \"Matemática\"\n      [13] Label \"8,5\"\n      [14] Label \"2\"\n      [15] Label \"-\"", phone.Tela());
                Clicar(phone, "2º Bimestre");
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"7,0\"") && !phone.Tela().Contains("Português")));
                phone.NoMain(() => ((IButtonController)Nome<Button>(phone, "btPrincipal")).SendClicked());
                Responder(phone, "Escolha a Fase", "1º Bimestre");
                // Choosing the first phase in the action sheet brings back the subject missing
                // from the second.
                Assert.True(phone.Esperar(() => phone.Tela().Contains("Português")));
                SoHttps();
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void QuestionariosLeadThroughBlocksAndDivisionsToTheirAnswers()
        {
            var phone = Logado();
            try
            {
                Tocar(phone, "lyRel");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioDados && phone.Tela().Contains("Convívio em grupo")));
                TocarLinha(phone, 0);
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioDivisao && phone.Tela().Contains("Raciocínio lógico")));
                TocarLinha(phone, 0);
                // A block leads to its divisions and a division to its answers.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioResposta && phone.Tela().Contains("Expressa-se com clareza")));
                // The rating image is loaded from the school's own folder.
                Assert.Contains("Image \"http://docs.school-portal.example/colegios/SYMELIA/estrela.png\"", phone.Tela());
                // A successful load leaves no alert pending.
                Assert.Null(phone.Pendente);
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioDivisao));
                TocarLinha(phone, 2);
                // The third division has no answers, so semDados is shown.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioResposta && Nome<View>(phone, "semDados").IsVisible));
                phone.Comando("back");
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioDados));
                TocarLinha(phone, 1);
                // The second block opens its answers directly, without a division page.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is QuestionarioResposta && phone.Tela().Contains("\"Resposta: Sempre\"")));
                SoHttps();
            }
            finally { phone.Parar(); }
        }
    }
}
