using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static App1.Tests.Aparelho;

namespace App1.Tests
{
    [Collection("App")]
    public class ConversaTest
    {
        /// <summary>Opens Care from Inicial's tile and waits for its boxes.</summary>
        static void AbrirCare(Android.Host.Phone phone)
        {
            Tocar(phone, "layCare");
            // Waiting for the quoted label, not just the page type, makes sure the boxes are
            // rendered before any tap is aimed at them.
            Assert.True(phone.Esperar(() => phone.PaginaAtual is ConectList && phone.Tela().Contains("\"Mensagens\"")));
        }

        /// <summary>Opens the MSG box, then the chat with the teacher of that row.</summary>
        static void AbrirConversa(Android.Host.Phone phone, int professor)
        {
            phone.Comando("tap 9");
            // The wait for a teacher's name makes sure the list rows exist before TocarLinha taps
            // one.
            Assert.True(phone.Esperar(() => phone.PaginaAtual is ConectPessoas && phone.Tela().Contains("Beatriz Rocha")));
            TocarLinha(phone, professor);
            // "Enviado em" appears only once the chat's messages are rendered.
            Assert.True(phone.Esperar(() => phone.PaginaAtual is Conect && phone.Tela().Contains("Enviado em")));
        }

        [Fact]
        public void CareBoxesShowTheirCountsAndOpenActivitiesAndTeachers()
        {
            var phone = Logado();
            try
            {
                AbrirCare(phone);
                // Each box shows the not2.png badge with its count next to its label: 2 for
                // activities and 5 for messages.
                Assert.Contains("Label \"Atividades\"\n    [7] Image \"not2.png\"\n    [8] Label \"2\"", phone.Tela());
                Assert.Contains("Label \"Mensagens\"\n    [12] Image \"not2.png\"\n    [13] Label \"5\"", phone.Tela());
                phone.Comando("tap 4");
                // The activities page gets escola, etapa and curso in its query, with the space in
                // the course name sent as %20.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Web && phone.Tela().Contains("atividades_pais.html?escola=SYMELIA&etapa=2026&curso=Ensino%20Fundamental%20II")));
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is ConectList));
                // The dump is taken again after going back, so the number in the next tap matches
                // the box list as it is now shown.
                phone.Tela();
                phone.Comando("tap 9");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is ConectPessoas));
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void ConectPessoasListsTheTeachersAndATapOpensTheChatWithOne()
        {
            var phone = Logado();
            try
            {
                AbrirCare(phone);
                AbrirConversa(phone, 1);
                Assert.Equal("Beatriz Rocha", Nome<Label>(phone, "txtNomeProf").Text);
                Assert.Equal("História", Nome<Label>(phone, "txtNomeDisc").Text);
                Assert.Contains("\"Trabalho entregue, parabéns.\"", phone.Tela());
                // In this teacher's chat the text entry is hidden, so nothing can be typed there.
                Assert.False(Nome<View>(phone, "texto").IsVisible);
                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is ConectPessoas));
                // The other teacher's row shows name, subject and its count of 5 in parentheses.
                Assert.Contains("\"Carlos Lima - Matemática (5)\"", phone.Tela());
            }
            finally { phone.Parar(); }
        }

        [Fact]
        public void ChatLoadsSendsReceivesAndMarksMessagesRead()
        {
            // Api is static and shared by every test, and this chat marks messages read and adds
            // new ones, so the list is deep-copied here and put back in finally.
            var copia = (JArray)Api.Mensagens.DeepClone();
            var phone = Logado();
            try
            {
                AbrirCare(phone);
                AbrirConversa(phone, 0);
                var tela = phone.Tela();
                Assert.Matches("\"Obrigada, professor.\"\n.*\"Enviado em 01/12/2026 09:05\"\n.*\"Lido em 01/12/2026 10:00\"", tela);
                // Unread messages follow a "Mensagens Não Lidas" divider below the last read one,
                // and the oldest message is not loaded at first.
                Assert.Matches("\"Ok.\"\n.*\"Enviado em 03/12/2026 08:00\"\n.*\"Mensagens Não Lidas\"\n.*\n.*\"Carlos Lima\"\n.*\"Notas do bimestre publicadas.\"", tela);
                Assert.DoesNotContain("Bom dia! A prova será na sexta.", tela);
                // Opening the chat marks on the server every message addressed to user 501 as
                // read, while the parent's own reply keeps an empty lido.
                Assert.True(phone.Esperar(() => Api.Mensagens.Where(m => (string)m["para_idUsuario"] == "501").All(m => (string)m["lido"] != "")));
                Assert.Equal("", (string)Api.Mensagens.First(m => (string)m["mensagem"] == "Ok.")["lido"]);

                Tocar(phone, "CarregarAnt");
                // CarregarAnt loads the older message, which must appear above the first one shown
                // before.
                Assert.True(phone.Esperar(() => Regex.IsMatch(phone.Tela(), "\"Bom dia! A prova será na sexta.\"(.|\n)*\"Obrigada, professor.\"")));

                Clicar(phone, "Enviar");
                // Sending with an empty entry gives an alert instead of a request.
                Responder(phone, "O campo texto não pode ser vazio");
                phone.NoMain(() => Nome<Entry>(phone, "texto").Text = "Pode deixar, professor.");
                // Taking the time before sending lets the check accept either that minute or the
                // current one, so a minute boundary crossed while waiting does not fail it; the
                // format is day/month "às" hour:minute.
                var envio = DateTime.Now;
                // Two clicks in one main-thread action model a double tap; Single below then
                // proves that only one message was stored.
                phone.NoMain(() => { Clicar(phone, "Enviar"); Clicar(phone, "Enviar"); });
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"Enviado em " + envio.ToString("dd'/'MM 'às' HH':'mm") + "\"") || phone.Tela().Contains("\"Enviado em " + DateTime.Now.ToString("dd'/'MM 'às' HH':'mm") + "\"")));
                var enviada = Api.Mensagens.Single(m => (string)m["mensagem"] == "Pode deixar, professor.");
                // The reply is addressed to the teacher of the open chat, id 11.
                Assert.Equal("11", (string)enviada["para_idUsuario"]);

                var livro = Api.NovaMensagem(Usuario, "MAT", "0", "11", "501", "Traga o livro amanhã.");
                var caderno = Api.NovaMensagem(Usuario, "MAT", "0", "11", "501", "E o caderno.");
                // Messages injected from the teacher reach the open chat with no user action, and
                // its badge counts both of them.
                Assert.True(phone.Esperar(() => phone.Tela().Contains("\"E o caderno.\"") && Nome<Label>(phone, "txtnotMenssagem").Text == "2"));
                // The open chat also marks each new message read on the server.
                Assert.True(phone.Esperar(() => (string)livro["lido"] != "" && (string)caderno["lido"] != ""));

                phone.Comando("back");
                Assert.True(phone.Esperar(() => phone.PaginaAtual is ConectPessoas));
                var consultas = Pedidos("listarMensagens/json").Length;
                // Once the chat is closed its polling must stop: the count of listarMensagens
                // requests may not grow during the shorter wait, so Esperar has to give false.
                Assert.False(phone.Esperar(() => Pedidos("listarMensagens/json").Length > consultas, 4));
                Api.MarcarLida(enviada["idMensagem"].ToString());
                TocarLinha(phone, 0);
                // After the server marks the sent message read, reopening the chat shows a "Lido
                // em" line under it.
                Assert.True(phone.Esperar(() => phone.PaginaAtual is Conect && Regex.IsMatch(phone.Tela(), "\"Pode deixar, professor.\"\n.*\"Enviado em .*\"\n.*\"Lido em ")));
                SoHttps();
            }
            finally
            {
                phone.Parar();
                // Restoring only after Parar keeps the stopped app from writing to the list again.
                Api.Mensagens.ReplaceAll(copia.Children());
            }
        }
    }
}
