/*
 * Runs the plugin end to end through the example integrator against a local ISS Digital service,
 * then checks fields in the XML the plugin returns. The constructor finds a free loopback port,
 * starts the service there with the test CNPJ and credentials, and builds the WSDL address. xUnit
 * creates a new instance for every test and calls Dispose afterwards, so each test begins with an
 * empty service; that is why the first batch in a test always receives protocol 1. Helpers find
 * the sample request files, capture what the plugin appends to the integrator log, and generate a
 * short-lived certificate with openssl.
 */
using integrador_exemplo;
using issdigital;
using nfsecomum;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace plugin_supernova_tangua.testes
{
    // Cada teste carrega o plugin como o integrador de exemplo e usa um IssDigital (stand-in) novo em 127.0.0.1
    public partial class TestesPlugin : IDisposable
    {
        const string CNPJ = "11222333000181";
        readonly ServicoIssDigital servico;
        readonly IPluginSolucao plugin = Program.CarregaPlugin();
        readonly string url;

        public TestesPlugin()
        {
            // Binding to port 0 makes the operating system pick a free port. The listener is
            // stopped at once so the service can bind that same port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servico = new ServicoIssDigital(porta, CNPJ, "frase-secreta", "senha123");
            servico.Inicia();
            // Executa sends every request to this address.
            url = servico.Url + "nfe/snissdigitalsvc?wsdl";
        }

        public void Dispose()
        {
            servico.Para();
        }

        static string Envio(string operacao)
        {
            // Sample requests sit beside the test assembly. For example, "EnviarLoteRps" resolves
            // to envios/EnviarLoteRps.xml under the base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "envios", operacao + ".xml");
        }

        static T Le<T>(string operacao)
        {
            return Program.Le<T>(Envio(operacao));
        }

        string Executa(string operacao, X509Certificate2 certificado = null)
        {
            return Program.Executa(plugin, operacao, Envio(operacao), url, certificado);
        }

        static string[] Valores(string xml, string nome)
        {
            // Matches on the local name only, so an element counts whatever its namespace. Every
            // match is returned in document order, which is why tests call Single, or Take(2) for
            // the note number followed by the RPS number.
            return XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == nome).Select(e => e.Value).ToArray();
        }

        // O que o plugin registrou no log do integrador durante a acao
        static string Log(Action acao)
        {
            string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nfse_integrador.log");
            // Stores the log's byte length before the action so that only bytes appended during it
            // are decoded. A missing file counts as length zero, but the file must exist after the
            // action or ReadAllBytes throws.
            int inicio = File.Exists(arquivo) ? File.ReadAllBytes(arquivo).Length : 0;
            acao();
            byte[] log = File.ReadAllBytes(arquivo);
            return Encoding.UTF8.GetString(log, inicio, log.Length - inicio);
        }

        static X509Certificate2 CriaCertificado()
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(pasta);
            // The first command makes a self-signed RSA-2048 certificate valid for one day. The
            // second packs it into a PFX with password "teste" and SHA1/3DES protection. The
            // openssl executable must be on the PATH.
            foreach (string argumentos in new[] {
                "req -x509 -newkey rsa:2048 -nodes -keyout chave.pem -out cert.pem -days 1 -subj /CN=teste",
                "pkcs12 -export -in cert.pem -inkey chave.pem -out cert.pfx -passout pass:teste -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1" })
            {
                Process openssl = Process.Start(new ProcessStartInfo("openssl", argumentos) { WorkingDirectory = pasta, UseShellExecute = false });
                openssl.WaitForExit();
                // A non-zero exit fails the test before the PFX is loaded.
                Assert.Equal(0, openssl.ExitCode);
            }
            return new X509Certificate2(Path.Combine(pasta, "cert.pfx"), "teste");
        }

        [Fact]
        public void VersaoERetornaURLs()
        {
            string versao = null, producao = null, homologacao = null;
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);

            Assert.Equal("4", versao);
            Assert.StartsWith("http", producao);
            Assert.EndsWith("?wsdl", homologacao);
        }

        [Fact]
        public void EnviarLoteRpsRecebeProtocolo()
        {
            string resposta = Executa("EnviarLoteRps");

            Assert.Equal("1", Valores(resposta, "NumeroLote").Single());
            Assert.Equal("1", Valores(resposta, "Protocolo").Single());
            Assert.Single(Valores(resposta, "DataRecebimento"));
        }

        [Fact]
        public void EnviarLoteRpsAssinadoEAceito()
        {
            X509Certificate2 certificado = CriaCertificado();
            string resposta = null;
            // Only the asynchronous send is wrapped in Log, so the captured text contains its
            // signature with a Reference to Id "1".
            string log = Log(() => resposta = Executa("EnviarLoteRps", certificado));
            string sincrono = Executa("EnviarLoteRpsSincrono", certificado);

            Assert.Equal("1", Valores(resposta, "Protocolo").Single());
            Assert.Contains("<Reference URI=\"#1\">", log);
            Assert.Equal("4", Valores(sincrono, "Situacao").Single());
            // The asynchronous batch has already produced notes 1 and 2, so this synchronous send
            // gets note 3. Run alone, it gets note 1, as the next test shows. The second Numero,
            // 00003, is the RPS number.
            Assert.Equal(new[] { "3", "00003" }, Valores(sincrono, "Numero").Take(2));
        }

        [Fact]
        public void EnviarLoteRpsSincronoDevolveNota()
        {
            string resposta = Executa("EnviarLoteRpsSincrono");

            Assert.Equal("4", Valores(resposta, "Situacao").Single());
            Assert.Equal(new[] { "1", "00003" }, Valores(resposta, "Numero").Take(2));
        }

        [Fact]
        public void ConsultarLoteRpsPeloProtocolo()
        {
            string protocolo = Valores(Executa("EnviarLoteRps"), "Protocolo").Single();
            Assert.Equal("1", protocolo);

            string resposta = Executa("ConsultarLoteRps");

            Assert.Equal("4", Valores(resposta, "Situacao").Single());
            // The sample batch carries two RPS, so notes 1 and 2 come back paired with RPS 00001
            // and 00002.
            Assert.Equal(new[] { "1", "00001", "2", "00002" }, Valores(resposta, "Numero"));
        }

        [Fact]
        public void ConsultarNfseRpsDevolveNotaDoRps()
        {
            Executa("EnviarLoteRps");

            string resposta = Executa("ConsultarNfseRps");

            Assert.Single(Valores(resposta, "CompNfse"));
            // The note number here starts with the current year; note 1 in 2026 reads "20261". The
            // expected value is built from the clock in the same way.
            Assert.Equal(new[] { DateTime.Now.Year + "1", "00001" }, Valores(resposta, "Numero"));
        }

        [Fact]
        public void ConsultarNfseDevolveNotasDaFaixa()
        {
            Executa("EnviarLoteRps");

            string resposta = Executa("ConsultarNfse");

            Assert.Equal("ConsultarNfseFaixaResposta", XDocument.Parse(resposta).Root.Name.LocalName);
            Assert.Equal(new[] { DateTime.Now.Year + "1", "00001", DateTime.Now.Year + "2", "00002" }, Valores(resposta, "Numero"));
        }

        [Fact]
        public void CancelarNfseNaoImplementado()
        {
            string resposta = Executa("CancelarNfse");

            // The reply must equal the shared not-implemented text exactly, and its Mensagem must
            // say so.
            Assert.Equal(Rotinas.OperacaoNaoImplementada("CancelarNfse"), resposta);
            Assert.Contains("nao implementada", Valores(resposta, "Mensagem").Single());
        }
    }
}
