// Stand-in for the school's web API, which cannot be had here. The app reaches it as its HTTP
// proxy (HTTP_PROXY, HTTPS_PROXY): for http it reads the absolute URL of the request line; for https
// it answers CONNECT and completes TLS with the self-signed certificate beside this file. It answers
// every route of api.md from dados.json, whatever the host and prefix and ignoring case: logins
// issue tokens, every other route checks the token, and messages, read marks and gate reports are
// kept while it runs. Tokens are kept while it runs too or, given a tokens file, in that file, one
// line each with its family's login, so that they last across starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EscolaApi
{
    public class Servidor
    {
        readonly TcpListener ouvinte;
        readonly X509Certificate2 certificado;
        readonly JObject dados;
        readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();
        readonly object trava = new object();
        readonly string arquivoTokens;

        /// <summary>Each gate report: codes, latitude, longitude and HAB or DES.</summary>
        public List<(string Alunos, string Latitude, string Longitude, string Situacao)> Localizacoes { get; } = new List<(string, string, string, string)>();

        public JArray Mensagens => (JArray)dados["mensagens"];

        /// <summary>The URL of each request answered, with its scheme; lock it to read it.</summary>
        public List<Uri> Pedidos { get; } = new List<Uri>();

        /// <summary>While set, every route answers 500, as a failing server does.</summary>
        public bool Falhar { get; set; }

        public int Porta => ((IPEndPoint)ouvinte.LocalEndpoint).Port;

        public Servidor(int porta = 0, string pasta = null, string arquivoTokens = null)
        {
            pasta = pasta ?? AppContext.BaseDirectory;
            dados = JObject.Parse(File.ReadAllText(Path.Combine(pasta, "dados.json")));
            var pem = X509Certificate2.CreateFromPemFile(Path.Combine(pasta, "escola-api.crt"), Path.Combine(pasta, "escola-api.key"));
            certificado = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pfx), null);
            ouvinte = new TcpListener(IPAddress.Loopback, porta);
            this.arquivoTokens = arquivoTokens;
            if (File.Exists(arquivoTokens))
                foreach (var partes in File.ReadAllLines(arquivoTokens).Select(l => l.Split(' ')))
                    tokens[partes[0]] = (JObject)dados["familias"].FirstOrDefault(f => (string)f["login"] == partes[1]);
        }

        public Servidor Iniciar()
        {
            ouvinte.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient cliente;
                    try { cliente = await ouvinte.AcceptTcpClientAsync(); }
                    catch { return; }
                    _ = Task.Run(() => Atender(cliente));
                }
            });
            return this;
        }

        public void Parar() => ouvinte.Stop();

        async Task Atender(TcpClient cliente)
        {
            using (cliente)
            {
                try
                {
                    Stream fluxo = cliente.GetStream();
                    var linha = await LerCabecalho(fluxo);
                    var partes = linha.Split(' ');
                    string url;
                    if (partes[0] == "CONNECT")
                    {
                        var host = partes[1].Split(':')[0];
                        await Escrever(fluxo, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        var ssl = new SslStream(fluxo);
                        await ssl.AuthenticateAsServerAsync(certificado);
                        fluxo = ssl;
                        url = "https://" + host + (await LerCabecalho(fluxo)).Split(' ')[1];
                    }
                    else
                        url = partes[1];
                    var (status, corpo) = Responder(new Uri(url));
                    var bytes = Encoding.UTF8.GetBytes(corpo);
                    await Escrever(fluxo, "HTTP/1.1 " + status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    await fluxo.WriteAsync(bytes, 0, bytes.Length);
                    await fluxo.FlushAsync();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("EscolaApi: " + e.Message);
                }
            }
        }

        static async Task Escrever(Stream fluxo, string texto)
        {
            var bytes = Encoding.ASCII.GetBytes(texto);
            await fluxo.WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>Reads a request's head and returns its first line.</summary>
        static async Task<string> LerCabecalho(Stream fluxo)
        {
            var cabecalho = new StringBuilder();
            var b = new byte[1];
            while (!cabecalho.ToString().EndsWith("\r\n\r\n"))
            {
                if (await fluxo.ReadAsync(b, 0, 1) == 0)
                    throw new IOException("conexão fechada");
                cabecalho.Append((char)b[0]);
            }
            return cabecalho.ToString().Split("\r\n")[0];
        }

        static Dictionary<string, string> Consulta(Uri uri)
        {
            var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var par in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var i = par.IndexOf('=');
                q[Uri.UnescapeDataString(i < 0 ? par : par.Substring(0, i))] = i < 0 ? "" : Uri.UnescapeDataString(par.Substring(i + 1).Replace("+", " "));
            }
            return q;
        }

        static readonly string[] Rotas =
        {
            "aluno/loginget/json", "aluno/lista/json", "aluno/acessos", "aluno/avisocomunicados", "aluno/financeiro/json",
            "aluno/aulas/json", "aluno/ocorrencias/json", "aluno/comunicados/json", "aluno/salavirtual/json", "aluno/notasparciais",
            "aluno/boletim", "questionario/dadosquestionario/json", "questionario/questoes/json", "mensagens/listarnotificacoes/json",
            "mensagens/listarmensagens/json", "mensagens/gravarmensagem/json", "mensagens/gravarlido/json", "mensagens/listarpessoas/json",
            "portaria/localizacaogravar/json",
        };

        public (string, string) Responder(Uri uri)
        {
            var caminho = uri.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            var rota = Rotas.FirstOrDefault(r => caminho.EndsWith("/" + r));
            if (rota == null)
                return ("404 Not Found", "{}");
            lock (Pedidos)
                Pedidos.Add(uri);
            if (Falhar)
                return ("500 Internal Server Error", "Erro interno");
            lock (trava)
                return ("200 OK", Rota(rota, Consulta(uri)).ToString(Newtonsoft.Json.Formatting.None));
        }

        JObject Aluno(string codigo) => (JObject)dados["alunos"][codigo ?? ""];

        static string Valor(Dictionary<string, string> q, string chave) => q.TryGetValue(chave, out var v) ? v : "";

        /// <summary>One page of a list: pagina 1 (or 0) is the first, qtde items each.</summary>
        static IEnumerable<JToken> Pagina(JToken lista, Dictionary<string, string> q)
        {
            var itens = (lista ?? new JArray()).AsEnumerable();
            if (int.TryParse(Valor(q, "qtde"), out var qtde) && qtde > 0)
            {
                int.TryParse(Valor(q, "pagina"), out var pagina);
                itens = itens.Skip(Math.Max(pagina - 1, 0) * qtde).Take(qtde);
            }
            return itens;
        }

        static JArray ComToken(IEnumerable<JToken> itens, string valido)
        {
            var array = new JArray(itens.Select(i => i.DeepClone()));
            foreach (JObject item in array)
                item["tokenValido"] = valido;
            if (array.Count == 0 && valido == "False")
                array.Add(new JObject { ["tokenValido"] = "False" });
            return array;
        }

        JToken Rota(string rota, Dictionary<string, string> q)
        {
            if (rota == "aluno/loginget/json")
            {
                var familia = dados["familias"].FirstOrDefault(f => (string)f["login"] == Valor(q, "login") && (string)f["senha"] == Valor(q, "senha")
                    && string.Equals((string)dados["escola"], Valor(q, "escola"), StringComparison.OrdinalIgnoreCase));
                if (familia == null)
                    return new JObject { ["token"] = "", ["autenticado"] = false };
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = (JObject)familia;
                if (arquivoTokens != null)
                    File.AppendAllText(arquivoTokens, token + " " + familia["login"] + "\n");
                return new JObject { ["token"] = token, ["autenticado"] = true };
            }

            tokens.TryGetValue(Valor(q, "token"), out var fam);
            var codigo = q.ContainsKey("codigo") ? Valor(q, "codigo") : Valor(q, "aluno");
            // A known token reaches only its family's students; questionario/Questoes is sent with no token.
            var valido = fam != null && (!q.ContainsKey("codigo") && !q.ContainsKey("aluno") || fam["alunos"].Any(a => (string)a == codigo));
            if (rota == "questionario/questoes/json")
                valido = Aluno(codigo) != null;
            var v = valido ? "True" : "False";
            var aluno = valido ? Aluno(codigo) : null;

            switch (rota)
            {
                case "aluno/lista/json":
                    return ComToken(valido ? fam["alunos"].Select(c =>
                    {
                        var a = Aluno((string)c);
                        return (JToken)new JObject
                        {
                            ["nome"] = a["nome"], ["codigo"] = c, ["encryptURL"] = a["encryptURL"], ["etapa"] = a["etapa"], ["curso"] = a["curso"],
                            ["turma"] = a["turma"], ["nomeCurso"] = a["nomeCurso"], ["nomeTurma"] = a["nomeTurma"], ["escola"] = dados["escola"],
                        };
                    }) : new JToken[0], v);
                case "aluno/acessos":
                    return ComToken(aluno == null ? new JToken[0] : ((JObject)aluno["acessos"]).Properties()
                        .Select(p => (JToken)new JObject { ["acesso"] = p.Name, ["permissao"] = p.Value }), v);
                case "aluno/avisocomunicados":
                    return new JObject { ["qtde"] = aluno == null ? "0" : aluno["ocorrencias"].Count(o => (string)o["lida"] == "False").ToString(), ["tokenValido"] = v };
                case "aluno/financeiro/json":
                    return ComToken(aluno?["financeiro"] ?? new JArray(), v);
                case "aluno/aulas/json":
                case "aluno/ocorrencias/json":
                case "aluno/comunicados/json":
                case "aluno/salavirtual/json":
                    var lista = ((JObject)aluno)?.GetValue(rota.Split('/')[1], StringComparison.OrdinalIgnoreCase);
                    return ComToken(aluno == null ? new JToken[0] : Pagina(lista, q), v);
                case "aluno/notasparciais":
                case "aluno/boletim":
                {
                    var notas = aluno?[rota == "aluno/boletim" ? "boletim" : "notasParciais"];
                    var resposta = new JObject { ["tokenValido"] = v };
                    if (notas == null)
                        return resposta;
                    foreach (var p in ((JObject)notas).Properties().Where(p => p.Name != "porFase"))
                        resposta[p.Name] = p.Value.DeepClone();
                    var fase = Valor(q, "fase");
                    if (fase == "" && notas["fases"].Any())
                        fase = (string)notas["fases"][0]["fase"];
                    resposta["disciplinas"] = notas["porFase"]?[fase]?.DeepClone() ?? new JArray();
                    return resposta;
                }
                case "questionario/dadosquestionario/json":
                    return ComToken(aluno?["questionario"]?["blocos"] ?? new JArray(), v);
                case "questionario/questoes/json":
                {
                    var relativo = Valor(q, "relativo");
                    var itens = (aluno?["questionario"]?["questoes"] ?? new JArray()).Where(i => (string)i["idBloco"] == Valor(q, "idBloco"));
                    itens = relativo == "0" || relativo == ""
                        ? itens.Where(i => (string)i["relativoID"] == "0" && ((string)i["indDivisao"] == "True") == (Valor(q, "pg") == "1"))
                        : itens.Where(i => (string)i["relativoID"] == relativo);
                    return ComToken(itens, v);
                }
                case "mensagens/listarnotificacoes/json":
                    return new JObject
                    {
                        ["resultado"] = new JObject { ["retorno"] = v },
                        ["lista"] = aluno == null ? new JArray() : new JArray(aluno["notificacoes"].Select(n =>
                        {
                            var item = (JObject)n.DeepClone();
                            if ((string)item["tipo"] == "MSG")
                                item["qtde"] = NaoLidas(codigo, null).Count();
                            return item;
                        })),
                        ["tokenValido"] = v,
                    };
                case "mensagens/listarpessoas/json":
                    return Resultado(v, aluno == null ? new JArray() : new JArray(aluno["pessoas"].Select(p =>
                    {
                        var item = (JObject)p.DeepClone();
                        item["qtde"] = NaoLidas(codigo, p).Count();
                        return item;
                    })));
                case "mensagens/listarmensagens/json":
                    return Resultado(v, aluno == null ? new JArray() : ListarMensagens(aluno, codigo, q));
                case "mensagens/gravarmensagem/json":
                {
                    if (aluno == null)
                        return Resultado(v, new JArray());
                    var texto = Valor(q, "mensagem");
                    if (texto == "")
                        return Resultado(v, new JArray(new JObject { ["idMensagem"] = "Null", ["de_nome"] = "" }));
                    var mensagem = NovaMensagem(codigo, Valor(q, "coddis"), Valor(q, "subdis"), Valor(q, "de_idUsuario"), Valor(q, "para_idUsuario"), texto);
                    return Resultado(v, new JArray(new JObject { ["idMensagem"] = mensagem["idMensagem"], ["de_nome"] = mensagem["de_nome"] }));
                }
                case "mensagens/gravarlido/json":
                    if (aluno != null)
                        foreach (var id in Valor(q, "lista").Split(',', StringSplitOptions.RemoveEmptyEntries))
                            MarcarLida(id, (string)aluno["idUsuario"]);
                    return Resultado(v, new JArray());
                case "portaria/localizacaogravar/json":
                    if (!valido)
                        return new JObject { ["menssagem"] = "Token inválido" };
                    Localizacoes.Add((Valor(q, "listaAlunos"), Valor(q, "latitude"), Valor(q, "longitude"), Valor(q, "situacao")));
                    return new JObject { ["menssagem"] = Valor(q, "situacao") == "HAB" ? "Chegada informada à portaria" : "Chegada cancelada" };
            }
            return new JObject();
        }

        static JObject Resultado(string valido, JArray lista) => new JObject { ["resultado"] = new JObject { ["retorno"] = valido }, ["lista"] = lista };

        /// <summary>The teachers' messages to the student not yet read, from one teacher when given.</summary>
        IEnumerable<JToken> NaoLidas(string codigo, JToken pessoa)
            => Mensagens.Where(m => (string)m["codigo"] == codigo && (string)m["lido"] == "" && (string)m["para_idUsuario"] == (string)Aluno(codigo)["idUsuario"]
                && (pessoa == null || (string)m["coddis"] == (string)pessoa["coddis"] && (string)m["subdis"] == (string)pessoa["subdis"]));

        JArray ListarMensagens(JToken aluno, string codigo, Dictionary<string, string> q)
        {
            var conversa = Mensagens.Where(m => (string)m["codigo"] == codigo && (string)m["coddis"] == Valor(q, "coddis") && (string)m["subdis"] == Valor(q, "subdis"))
                .OrderBy(m => (int)m["idMensagem"]).ToList();
            if (Valor(q, "novas") == "1")
                return new JArray(conversa.Where(m => (string)m["lido"] == "" && (string)m["para_idUsuario"] == (string)aluno["idUsuario"]).Select(Saida));
            int.TryParse(Valor(q, "idMensagemPag"), out var antesDe);
            var anteriores = antesDe > 0 ? conversa.Where(m => (int)m["idMensagem"] < antesDe).ToList() : conversa;
            var pagina = anteriores.Skip(Math.Max(anteriores.Count - 10, 0)).ToList();
            var lista = new JArray(pagina.Select(Saida));
            if (lista.Count > 0)
                lista[0]["existeAnterior"] = anteriores.Count > pagina.Count ? "True" : "False";
            return lista;
        }

        static JToken Saida(JToken m)
        {
            var item = (JObject)m.DeepClone();
            item["idMensagem"] = ((int)m["idMensagem"]).ToString();
            item["existeAnterior"] = "False";
            return item;
        }

        /// <summary>Stores a message, from the family or from the discipline's teacher, and returns it.</summary>
        public JObject NovaMensagem(string codigo, string coddis, string subdis, string de, string para, string texto)
        {
            lock (trava)
            {
                var aluno = Aluno(codigo);
                var pessoa = aluno["pessoas"].First(p => (string)p["coddis"] == coddis && (string)p["subdis"] == subdis);
                var daFamilia = de == (string)aluno["idUsuario"];
                var deNome = daFamilia ? aluno["nome"] : pessoa["professor_nome"];
                var paraNome = daFamilia ? pessoa["professor_nome"] : aluno["nome"];
                var mensagem = new JObject
                {
                    ["idMensagem"] = Mensagens.Select(m => (int)m["idMensagem"]).DefaultIfEmpty(0).Max() + 1,
                    ["codigo"] = codigo, ["coddis"] = coddis, ["subdis"] = subdis, ["etapa"] = aluno["etapa"],
                    ["professor_nome"] = pessoa["professor_nome"], ["dataHora"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                    ["de_idUsuario"] = de, ["de_nome"] = deNome, ["para_idUsuario"] = para, ["para_nome"] = paraNome,
                    ["mensagem"] = texto, ["lido"] = "", ["lidoPor_nome"] = "",
                };
                Mensagens.Add(mensagem);
                return mensagem;
            }
        }

        /// <summary>Sets a message's read time to now; given a reader, only for a message sent to that reader.</summary>
        public void MarcarLida(string id, string leitor = null)
        {
            lock (trava)
            {
                var mensagem = Mensagens.FirstOrDefault(m => ((int)m["idMensagem"]).ToString() == id);
                if (mensagem != null && (string)mensagem["lido"] == "" && (leitor == null || (string)mensagem["para_idUsuario"] == leitor))
                {
                    mensagem["lido"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                    mensagem["lidoPor_nome"] = mensagem["para_nome"];
                }
            }
        }
    }
}
