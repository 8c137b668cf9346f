// Exemplo do integrador: carrega o plugin como o Tormeno carrega os seus e executa uma operacao a partir de um envelope
using nfsecomum;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace integrador_exemplo
{
    public class Program
    {
        /// <summary>
        /// CarregaPlugin rejects any plugin whose Versao reports another value, including one that
        /// leaves it null.
        /// </summary>
        const string VERSAO_LAYOUT = "4";
        /// <summary>
        /// Retry count and interval passed unchanged, only to the synchronous send.
        /// </summary>
        const int TENTATIVAS = 3;
        const int INTERVALO = 1000;

        static int Main(string[] args)
        {
            // Needs at least the operation and envelope path; otherwise prints usage and exits
            // with 1.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("uso: mono integrador_exemplo.exe <operacao> <envelope.xml> [url] [certificado.pfx senha]");
                Console.Error.WriteLine("operacoes: EnviarLoteRps, EnviarLoteRpsSincrono, ConsultarLoteRps, ConsultarNfseRps, ConsultarNfse, CancelarNfse");
                return 1;
            }
            try
            {
                IPluginSolucao plugin = CarregaPlugin();
                // A certificate is loaded only when both its file and password are given; with
                // exactly four arguments the file is ignored and null is passed.
                X509Certificate2 certificado = args.Length > 4 ? new X509Certificate2(args[3], args[4]) : null;
                // With only two arguments url is null, so Executa falls back to the plugin's
                // homologation address.
                Console.WriteLine(Executa(plugin, args[0], args[1], args.Length > 2 ? args[2] : null, certificado));
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure, from loading the plugin to the call itself, ends with exit code 2.
                Console.Error.WriteLine("ERRO: " + ex.Message);
                return 2;
            }
        }

        public static IPluginSolucao CarregaPlugin()
        {
            // Resolved against the executable's directory, not the current working directory.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugin_supernova_tangua.dll"));
            // If the type name is not found, CreateInstance returns null and the next call throws,
            // which Main reports as exit code 2.
            IPluginSolucao plugin = (IPluginSolucao)assembly.CreateInstance("plugins.plugin_supernova_tangua");

            string versao = null;
            plugin.Versao(ref versao);
            if (versao != VERSAO_LAYOUT)
                throw new Exception("Versao de layout do plugin " + versao + " diferente da esperada " + VERSAO_LAYOUT);
            return plugin;
        }

        public static string Executa(IPluginSolucao plugin, string operacao, string arquivo, string url, X509Certificate2 certificado)
        {
            if (string.IsNullOrEmpty(url))
            {
                string producao = null;
                // Both URLs are filled, but only the second, homologation one is kept as url; the
                // production address is discarded.
                plugin.RetornaURLs(ref producao, ref url);
            }

            string resposta = null;
            // Names are matched exactly, case included; each one picks the envelope type the file
            // is deserialized into.
            switch (operacao)
            {
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(arquivo), url, certificado, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(arquivo), url, certificado, TENTATIVAS, INTERVALO, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(arquivo), url, certificado, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(arquivo), url, certificado, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(arquivo), url, certificado, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(arquivo), url, certificado, ref resposta);
                    break;
                default:
                    throw new Exception("Operacao desconhecida: " + operacao);
            }
            // Whatever the plugin stored in resposta; null if it never set it.
            return resposta;
        }

        /// <summary>
        /// Throws InvalidOperationException when the file's root element does not match T.
        /// </summary>
        public static T Le<T>(string arquivo)
        {
            using (FileStream s = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(s);
        }
    }
}
