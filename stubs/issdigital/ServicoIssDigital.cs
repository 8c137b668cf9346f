// Stand-in for Tangua's IssDigital web service (Supernova), which can't be had here. It answers the plugin's five
// SOAP calls on 127.0.0.1 for one prestador, keeps lots and notes in memory and computes every answer from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace issdigital
{
    public class ServicoIssDigital
    {
        static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace SERVICO = "http://ws.issdigital/";
        static readonly XNamespace NS = "http://www.abrasf.org.br/nfse.xsd";
        const string DSIG = "http://www.w3.org/2000/09/xmldsig#";
        // Tangua (codigo IBGE) e sua UF: o orgao gerador das notas e o municipio dos prestadores do servico
        const int MUNICIPIO = 3305752;
        const string UF = "RJ";

        class Nota
        {
            public int Numero;
            public string CodigoVerificacao;
            public DateTime DataEmissao;
            public string Rps;
            public XElement Declaracao;
        }

        class Recusa : Exception
        {
            public string Codigo, Correcao;

            public Recusa(string codigo, string mensagem, string correcao) : base(mensagem)
            {
                Codigo = codigo;
                Correcao = correcao;
            }
        }

        readonly HttpListener listener = new HttpListener();
        readonly string cnpj, fraseSecreta, senha;
        readonly object trava = new object();
        readonly Dictionary<string, List<Nota>> lotes = new Dictionary<string, List<Nota>>();
        readonly HashSet<string> numerosLote = new HashSet<string>();
        readonly List<Nota> notas = new List<Nota>();

        public string Url { get; private set; }

        public ServicoIssDigital(int porta, string cnpj, string fraseSecreta, string senha)
        {
            this.cnpj = cnpj;
            this.fraseSecreta = fraseSecreta;
            this.senha = senha;
            Url = "http://127.0.0.1:" + porta + "/";
            listener.Prefixes.Add(Url);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        void Atende()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                XElement corpo;
                try
                {
                    XElement operacao = XDocument.Load(contexto.Request.InputStream).Root.Element(SOAP + "Body").Elements().First();
                    string retorno;
                    lock (trava)
                        retorno = Executa(operacao.Name.LocalName, operacao.Elements().First().Value);
                    corpo = new XElement(SERVICO + (operacao.Name.LocalName + "Response"), new XElement("return", retorno));
                }
                catch (Exception ex)
                {
                    contexto.Response.StatusCode = 500;
                    corpo = new XElement(SOAP + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP), new XElement(SOAP + "Body", corpo)).ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        string Executa(string operacao, string mensagem)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                try
                {
                    doc.LoadXml(mensagem);
                }
                catch (XmlException ex)
                {
                    throw new Recusa("E160", "Mensagem XML invalida: " + ex.Message, "Envie a mensagem conforme o schema");
                }
                XElement raiz = XDocument.Parse(mensagem).Root;
                VerificaPrestador(raiz);
                VerificaAssinaturas(doc);
                switch (operacao)
                {
                    case "RecepcionarLoteRps":
                        return RecepcionarLoteRps(raiz, false);
                    case "RecepcionarLoteRpsSincrono":
                        return RecepcionarLoteRps(raiz, true);
                    case "ConsultarLoteRps":
                        return ConsultarLoteRps(raiz);
                    case "ConsultarNfsePorRps":
                        return ConsultarNfsePorRps(raiz);
                    case "ConsultarNfseFaixa":
                        return ConsultarNfseFaixa(raiz);
                }
                throw new Recusa("E161", "Operacao " + operacao + " desconhecida", "Use uma operacao do servico");
            }
            catch (Recusa r)
            {
                switch (operacao)
                {
                    case "RecepcionarLoteRps":
                        return Texto(new XElement(NS + "EnviarLoteRpsResposta", new XElement(NS + "ListaMensagemRetorno", new XElement(NS + "MensagemRetorno", new XElement(NS + "Codigo", r.Codigo), new XElement(NS + "Mensagem", r.Message), new XElement(NS + "Correcao", r.Correcao)))));
                    case "RecepcionarLoteRpsSincrono":
                        return Texto(new XElement(NS + "EnviarLoteRpsSincronoResposta", new XElement(NS + "ListaMensagemRetorno", new XElement(NS + "MensagemRetorno", new XElement(NS + "Codigo", r.Codigo), new XElement(NS + "Mensagem", r.Message), new XElement(NS + "Correcao", r.Correcao)))));
                    case "ConsultarLoteRps":
                        return Texto(new XElement(NS + "ConsultarLoteRpsResposta", new XElement(NS + "ListaMensagemRetorno", new XElement(NS + "MensagemRetorno", new XElement(NS + "Codigo", r.Codigo), new XElement(NS + "Mensagem", r.Message)))));
                }
                string resposta = operacao == "ConsultarNfsePorRps" ? "ConsultarNfseRpsResposta" : "ConsultarNfseFaixaResposta";
                return Texto(new XElement(resposta, new XElement("Erro", new XElement("ErroID", r.Codigo), new XElement("ErroMensagem", r.Message), new XElement("ErroSolucao", r.Correcao))));
            }
        }

        void VerificaPrestador(XElement raiz)
        {
            List<XElement> prestadores = raiz.Descendants(NS + "Prestador").ToList();
            XElement lote = raiz.Element(NS + "LoteRps");
            if (prestadores.Count == 0
                || prestadores.Any(p => (string)p.Element(NS + "CpfCnpj") != cnpj || (string)p.Element(NS + "FraseSecreta") != fraseSecreta || (string)p.Element(NS + "Senha") != senha)
                || (lote != null && (string)lote.Element(NS + "CpfCnpj") != cnpj))
            {
                throw new Recusa("E100", "Prestador nao autorizado: CNPJ, frase secreta ou senha invalidos", "Informe o CNPJ, a frase secreta e a senha do prestador");
            }
        }

        // Da ultima assinatura a primeira: cada uma e conferida no documento como estava quando foi feita
        void VerificaAssinaturas(XmlDocument doc)
        {
            foreach (XmlElement assinatura in doc.GetElementsByTagName("Signature", DSIG).Cast<XmlElement>().Reverse().ToList())
            {
                SignedXmlTangua signedXml = new SignedXmlTangua(doc, assinatura);
                signedXml.LoadXml(assinatura);
                bool valida;
                try
                {
                    valida = signedXml.CheckSignature();
                }
                catch (CryptographicException)
                {
                    valida = false;
                }
                if (!valida)
                    throw new Recusa("E101", "Assinatura invalida em " + assinatura.ParentNode.LocalName, "Assine a mensagem com o certificado do prestador");
                assinatura.ParentNode.RemoveChild(assinatura);
            }
        }

        // A referencia aponta o elemento anterior a assinatura (os Ids do lote se repetem)
        class SignedXmlTangua : SignedXml
        {
            XmlElement assinatura;

            public SignedXmlTangua(XmlDocument doc, XmlElement assinatura) : base(doc)
            {
                this.assinatura = assinatura;
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                XmlElement anterior = assinatura.PreviousSibling as XmlElement;
                if (anterior != null && anterior.GetAttribute("Id") == idValue)
                    return anterior;
                return base.GetIdElement(document, idValue);
            }
        }

        string RecepcionarLoteRps(XElement raiz, bool sincrono)
        {
            XElement lote = raiz.Element(NS + "LoteRps");
            string numeroLote = (string)lote.Element(NS + "NumeroLote");
            if (numerosLote.Contains(numeroLote))
                throw new Recusa("E102", "Lote " + numeroLote + " ja recebido", "Envie o lote com outro numero");
            List<XElement> declaracoes = lote.Descendants(NS + "InfDeclaracaoPrestacaoServico").ToList();
            if (declaracoes.Count == 0)
                throw new Recusa("E103", "Lote " + numeroLote + " sem RPS", "Informe os RPS do lote");
            List<string> chaves = declaracoes.Select(d => ChaveRps(d.Element(NS + "Rps").Element(NS + "IdentificacaoRps"))).ToList();
            foreach (string chave in chaves)
            {
                if (notas.Any(n => n.Rps == chave) || chaves.Count(c => c == chave) > 1)
                    throw new Recusa("E104", "RPS " + chave + " (numero/serie/tipo) ja emitido", "Envie o RPS com outro numero");
            }

            numerosLote.Add(numeroLote);
            DateTime agora = DateTime.Now;
            agora = agora.AddTicks(-(agora.Ticks % TimeSpan.TicksPerSecond));
            string protocolo = (lotes.Count + 1).ToString();
            List<Nota> emitidas = new List<Nota>();
            for (int i = 0; i < declaracoes.Count; i++)
            {
                Nota nota = new Nota { Numero = notas.Count + 1, DataEmissao = agora, Rps = chaves[i], Declaracao = new XElement(declaracoes[i]) };
                nota.Declaracao.Descendants().Where(e => e.Name == NS + "Senha" || e.Name == NS + "FraseSecreta").Remove();
                byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(cnpj + "|" + nota.Numero + "|" + nota.Rps + "|" + Data(agora)));
                nota.CodigoVerificacao = BitConverter.ToString(hash, 0, 4).Replace("-", "");
                notas.Add(nota);
                emitidas.Add(nota);
            }
            lotes[protocolo] = emitidas;

            if (sincrono)
                return Texto(new XElement(NS + "EnviarLoteRpsSincronoResposta", new XElement(NS + "ListaNfse", emitidas.Select(n => CompNfse(n, NS)))));
            return Texto(new XElement(NS + "EnviarLoteRpsResposta", new XElement(NS + "NumeroLote", numeroLote), new XElement(NS + "DataRecebimento", Data(agora)), new XElement(NS + "Protocolo", protocolo)));
        }

        string ConsultarLoteRps(XElement raiz)
        {
            string protocolo = (string)raiz.Element(NS + "Protocolo");
            List<Nota> emitidas;
            if (!lotes.TryGetValue(protocolo, out emitidas))
                throw new Recusa("E105", "Protocolo " + protocolo + " nao encontrado", "Informe o protocolo recebido no envio do lote");
            // Forma reduzida: numero, codigo de verificacao, data e a identificacao do RPS
            return Texto(new XElement(NS + "ConsultarLoteRpsResposta", new XElement(NS + "Situacao", 4), new XElement(NS + "ListaNfse", emitidas.Select(n =>
                new XElement(NS + "CompNfse", new XElement(NS + "Nfse", new XElement(NS + "InfNfse",
                    new XElement(NS + "Numero", n.Numero),
                    new XElement(NS + "CodigoVerificacao", n.CodigoVerificacao),
                    new XElement(NS + "DataEmissao", Data(n.DataEmissao)),
                    new XElement(NS + "DeclaracaoPrestacaoServico", new XElement(NS + "InfDeclaracaoPrestacaoServico", new XElement(NS + "Rps",
                        n.Declaracao.Element(NS + "Rps").Element(NS + "IdentificacaoRps"),
                        n.Declaracao.Element(NS + "Rps").Element(NS + "DataEmissao")))))))))));
        }

        string ConsultarNfsePorRps(XElement raiz)
        {
            string chave = ChaveRps(raiz.Element(NS + "IdentificacaoRps"));
            Nota nota = notas.FirstOrDefault(n => n.Rps == chave);
            if (nota == null)
                throw new Recusa("E106", "Nenhuma NFS-e emitida para o RPS " + chave + " (numero/serie/tipo)", "Informe um RPS enviado");
            return Texto(new XElement("ConsultarNfseRpsResposta", new XElement("ListaNfse", CompNfse(nota, XNamespace.None))));
        }

        string ConsultarNfseFaixa(XElement raiz)
        {
            XElement faixa = raiz.Element(NS + "Faixa");
            long inicial = (long)faixa.Element(NS + "NumeroNfseInicial");
            long final = (long)faixa.Element(NS + "NumeroNfseFinal");
            List<Nota> lista = notas.Where(n => n.Numero >= inicial && n.Numero <= final).ToList();
            if (lista.Count == 0)
                throw new Recusa("E107", "Nenhuma NFS-e emitida de " + inicial + " a " + final, "Informe uma faixa de NFS-e emitidas");
            return Texto(new XElement("ConsultarNfseFaixaResposta", new XElement("ListaNfse", lista.Select(n => CompNfse(n, XNamespace.None)))));
        }

        // Nota completa, com a declaracao recebida na forma de Tangua: <DeclaracaoPrestacaoServico><Rps>
        XElement CompNfse(Nota nota, XNamespace ns)
        {
            XElement servico = nota.Declaracao.Element(NS + "Servico");
            XElement valores = servico.Element(NS + "Valores");
            Func<string, decimal> valor = nome => (decimal?)valores.Element(NS + nome) ?? 0;
            decimal baseCalculo = valor("ValorServicos") - valor("ValorDeducoes") - valor("DescontoIncondicionado");
            decimal valorIss = Math.Round(baseCalculo * valor("Aliquota") / 100, 2);
            decimal retencoes = valor("ValorPis") + valor("ValorCofins") + valor("ValorInss") + valor("ValorIr") + valor("ValorCsll") + valor("OutrasRetencoes")
                                + ((string)servico.Element(NS + "IssRetido") == "1" ? valorIss : 0);
            decimal liquido = valor("ValorServicos") - retencoes - valor("DescontoIncondicionado") - valor("DescontoCondicionado");

            XElement comp = new XElement(NS + "CompNfse", new XElement(NS + "Nfse", new XElement(NS + "InfNfse", new XAttribute("Id", "Nfse" + nota.Numero),
                new XElement(NS + "Numero", nota.Numero),
                new XElement(NS + "CodigoVerificacao", nota.CodigoVerificacao),
                new XElement(NS + "DataEmissao", Data(nota.DataEmissao)),
                new XElement(NS + "ValoresNfse",
                    new XElement(NS + "BaseCalculo", baseCalculo),
                    new XElement(NS + "Aliquota", valor("Aliquota")),
                    new XElement(NS + "ValorIss", valorIss),
                    new XElement(NS + "ValorLiquidoNfse", liquido)),
                new XElement(NS + "PrestadorServico", new XElement(NS + "Endereco", new XElement(NS + "CodigoMunicipio", MUNICIPIO), new XElement(NS + "Uf", UF))),
                new XElement(NS + "OrgaoGerador", new XElement(NS + "CodigoMunicipio", MUNICIPIO), new XElement(NS + "Uf", UF)),
                new XElement(NS + "DeclaracaoPrestacaoServico", nota.Declaracao.Elements()))));
            comp.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            foreach (XElement e in comp.DescendantsAndSelf())
                e.Name = ns + e.Name.LocalName;
            return comp;
        }

        static string ChaveRps(XElement identificacao)
        {
            return long.Parse((string)identificacao.Element(NS + "Numero")) + "/" + (string)identificacao.Element(NS + "Serie") + "/" + (string)identificacao.Element(NS + "Tipo");
        }

        static string Data(DateTime data)
        {
            return data.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        static string Texto(XElement resposta)
        {
            return resposta.ToString(SaveOptions.DisableFormatting);
        }
    }
}
