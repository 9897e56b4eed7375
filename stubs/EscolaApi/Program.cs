// The school API stand-in as a program: listens on 127.0.0.1, on the port given by --port or the
// setting ESCOLA_API_PORT (default 8089), until it is stopped. The tokens it issues last across starts
// in the file named by the setting ESCOLA_API_TOKENS, or while it runs without it.
using System;
using System.Threading;

namespace EscolaApi
{
    static class Program
    {
        static void Main(string[] args)
        {
            var porta = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : int.Parse(Environment.GetEnvironmentVariable("ESCOLA_API_PORT") ?? "8089");
            var servidor = new Servidor(porta, arquivoTokens: Environment.GetEnvironmentVariable("ESCOLA_API_TOKENS")).Iniciar();
            Console.WriteLine("EscolaApi em 127.0.0.1:" + servidor.Porta);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
