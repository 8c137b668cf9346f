// Stand-in for Tangua's IssDigital web service (Supernova), which can't be had here: see ServicoIssDigital.cs
using System;
using System.Threading;

namespace issdigital
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("uso: mono issdigital.exe <porta> <cnpj> <frase secreta> <senha>");
                return 1;
            }
            ServicoIssDigital servico = new ServicoIssDigital(int.Parse(args[0]), args[1], args[2], args[3]);
            servico.Inicia();
            Console.WriteLine("IssDigital (stand-in) em " + servico.Url + " para o prestador " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
