/*
 * Converts generic NFS-e request objects (nfsetipos) into the nfse_supernova schema types that one
 * municipal web service expects, and turns that service's replies back into nfse.xsd-shaped XML
 * strings. Cancellation only returns a not-implemented reply. Every other Beltaro* operation takes
 * the same path: check credentials, convert with a Converte* method, serialize with XmlSerializer
 * and patch the text, sign (lot submissions only), validate against a local XSD, call the
 * proxy_tangua service, and build the reply. Only the synchronous send deserializes the reply. The
 * other operations find elements with GetElementsByTagName and join strings by hand, so element
 * order and child positions matter. The only instance state is the protocolo field.
 * ServicePointManager.Expect100Continue is a global setting that every call changes.
 */
using nfsecomum;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace plugins
{
    /// <summary>
    /// Exposes the IPluginSolucao members. Versao and RetornaURLs report setup values. Each
    /// Beltaro* method takes a request object, a URL and an optional certificate, and leaves the
    /// reply XML string in its ref parameter.
    /// </summary>
    public class plugin_supernova_tangua : IPluginSolucao
    {
        /// <summary>
        /// Layout version reported through Versao. It is separate from VERSAO, which is only
        /// written to the log at the start of each operation.
        /// </summary>
        const string VERSAONOVA = "4";
        const string VERSAO = "v4 07/03/2022";
        /// <summary>
        /// Target namespace passed to ValidadorXml with the schema file nfse_supernova_tangua.xsd
        /// before each outgoing request. The hand-built replies also declare this URI as their
        /// default namespace.
        /// </summary>
        const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// Lot protocol stored by ConverteEnviarLoteRpsResposta when a reply item is a Protocolo.
        /// It is instance state, so it holds whatever the last such conversion on this object
        /// wrote.
        /// </summary>
        string protocolo;

        /// <summary>
        /// Writes the layout version through the ref parameter. The value comes from VERSAONOVA, so
        /// a schema layout change means changing that constant.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
            //=========================================================================================
            // Retorna a versão do layout do plugin, se diferente gera erro.
            // Prencher variável versao que retornara a Tormeno a versão de layout do xml
            // 
            // Para cada tipo de metodo a prefeitura usa schemas diferentes, por isso 
            //   a cada metodo executado confere a versao do xml. 
            //=========================================================================================
        }


        /// <summary>
        /// Both environments get the same endpoint. In a lot submission, the only environment
        /// marker sent is the Producao flag that ConverteEnviarLoteRpsEnvio derives from Ambiente.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://203.0.113.10:8090/nfe/snissdigitalsvc?wsdl";
            homologacao = "http://203.0.113.10:8090/nfe/snissdigitalsvc?wsdl";
            //=========================================================================================
            // Retorna ao Tormeno as duas URLs de produção e homologação para utilização dos métodos.
            //=========================================================================================
        }


        /// <summary>
        /// Asynchronous lot submission. It converts and serializes the lot, rewrites ids and
        /// namespace declarations as text, signs, validates and calls RecepcionarLoteRps. It then
        /// rebuilds an EnviarLoteRpsResposta from either the protocol data or the returned
        /// messages.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_supernova_tangua BeltaroEnviarLoteRps " + VERSAO); 

            //=========================================================================================
            // Efetua operação de envio de um lote
            //=========================================================================================
            // Trata credenciais
            resposta = VerificaCredenciais("EnviarLoteRps", envio.Credenciais);
            // A non-null string from VerificaCredenciais is already the finished error reply, so
            // the method stops here without contacting the service.
            if (resposta != null)
                return;

            // Faz conversão para o formato da prefeitura
            nfse_supernova.EnviarLoteRpsEnvio envioS = ConverteEnviarLoteRpsEnvio(envio);

            // serializa para string
            Stream s = new MemoryStream(1024 * 500);
            // Serializes into a memory stream, rewinds it and copies its full length into a byte
            // array decoded as UTF-8. The 500 KB figure is only the initial capacity; a larger
            // document still grows the stream.
            XmlSerializer ser = new XmlSerializer(typeof(nfse_supernova.EnviarLoteRpsEnvio));
            ser.Serialize(s, envioS);
            s.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            string xmlRetorno = System.Text.Encoding.UTF8.GetString(buffer);

            // Credential values are masked only in the logged copy. The text that is then
            // rewritten, signed and sent still contains them.
            Log.WriteLine("ENVIO convertido\r\n" + OcultaCredenciais(xmlRetorno));
            // Drops a "lote:" prefix from the lot Id attribute when the serialized Id starts with
            // it. Any other Id text is left as it is.
            xmlRetorno = xmlRetorno.Replace("<LoteRps Id=\"lote:", "<LoteRps Id=\"");
            // Gives every InfDeclaracaoPrestacaoServico start tag an Id equal to the lot number,
            // so several RPS in one lot share that Id. The namespace rewrite further down searches
            // for this tag with its Id attribute, so this step must run first.
            xmlRetorno = xmlRetorno.Replace("<InfDeclaracaoPrestacaoServico>", "<InfDeclaracaoPrestacaoServico Id=\"" + envioS.LoteRps.NumeroLote + "\">");
            // Rebuilds the first RPS Id as the lot number followed by the zero-padded RPS number.
            // With lot 12 and source number 7, an Id of exactly rps:7 with a space before the tag
            // becomes 1200007. The search text takes its number from ComplementoRps[0] and starts
            // with a space, so it only matches that exact serialized form.
            xmlRetorno = xmlRetorno.Replace(" <Rps Id=\"rps:" + envio.ComplementoRps[0].IdentificacaoRps.Numero, "<Rps Id=\"" + envioS.LoteRps.NumeroLote + envioS.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
            // When the root start tag is directly followed by <LoteRps, the three namespace
            // declarations are rewritten with the default namespace first. Once this matches, the
            // next replacement no longer finds its pattern.
            xmlRetorno = xmlRetorno.Replace("<EnviarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps", "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><LoteRps");
            // Fallback for any other text after the root start tag. The xsi and xsd declarations
            // are dropped and only the default namespace remains.
            xmlRetorno = xmlRetorno.Replace("<EnviarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
            // Adds an explicit default-namespace declaration on each InfDeclaracaoPrestacaoServico
            // that has an Id, which after the earlier steps is every one of them. The URI equals
            // the inherited one, so element names do not change; only the serialized text of the
            // signed element does.
            xmlRetorno = xmlRetorno.Replace("<InfDeclaracaoPrestacaoServico Id=", "<InfDeclaracaoPrestacaoServico xmlns=\"http://www.abrasf.org.br/nfse.xsd\" Id=");
            Log.WriteLine("ENVIO alterado\r\n" + OcultaCredenciais(xmlRetorno));

            // Parses the rewritten text back into a DOM, because signing and validation work on
            // XmlDocument. A rewrite that breaks the XML throws here, before anything is sent.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlRetorno);

            // assina
            if (certificado != null)
            {
                // Certificate version and expiry go to the log for diagnosis only. Without a
                // certificate, the whole signing block is skipped and the document is sent
                // unsigned.
                Log.WriteLine("certificado versao: " + certificado.Version);
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                // Signs each Rps over its InfDeclaracaoPrestacaoServico referenced by Id first,
                // then the LoteRps. The lot signature is therefore computed when the RPS
                // signatures already exist in the document.
                AssinadorXml.AssinaXML(certificado, "Rps", "Id", "InfDeclaracaoPrestacaoServico", ref doc);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref doc);
            }

            // OuterXml of the signed DOM replaces the string, so what is logged and sent is the
            // signed form, not the earlier rewritten text.
            xmlRetorno = doc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + OcultaCredenciais(xmlRetorno));

            // Valida XML
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_supernova_tangua.xsd", doc);

            // Envia LOTE
            proxy_tangua.IssDigitalControllerService ws;

            // Creates a new proxy for each call, with its Url taken from the argument. A client
            // certificate is attached only for URLs starting with https; plain http endpoints are
            // called without one.
            ws = new proxy_tangua.IssDigitalControllerService();
            ws.Url = url;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);
            // Expect100Continue is a process-wide ServicePointManager setting. Turning it off
            // makes requests send their body without first waiting for a 100 Continue reply, for
            // every HTTP call in the process, not only this one.
            ServicePointManager.Expect100Continue = false;
            // The service call is outside the try block, so transport and SOAP faults reach the
            // caller instead of becoming an E99 reply.
            string respPref = ws.RecepcionarLoteRps(xmlRetorno);
            Log.WriteLine("RESPOSTA\r\n" + respPref);


            // Converte Resposta

            XmlDocument docResp = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities that the reply
            // might reference.
            docResp.XmlResolver = null;

            XmlNodeList list1Resp = null;
            XmlNodeList list2Resp = null;
            XmlNodeList list3Resp = null;
            XmlNodeList list4Resp = null;

            try
            {
                docResp.LoadXml(respPref);
                // Elements are found by local name in any namespace ("*"), so prefixed and
                // unprefixed replies are read the same way.
                list1Resp = docResp.GetElementsByTagName("Protocolo", "*");
                list2Resp = docResp.GetElementsByTagName("NumeroLote", "*");
                list3Resp = docResp.GetElementsByTagName("DataRecebimento", "*");
                list4Resp = docResp.GetElementsByTagName("ListaMensagemRetorno", "*");

                // Protocolo decides success. NumeroLote and DataRecebimento are read at index 0
                // without a count check. If either is absent, the indexer returns null, InnerText
                // throws, and the catch block builds the E99 reply instead.
                if (list1Resp != null && list1Resp.Count > 0)
                {
                    // The rebuilt reply always lists NumeroLote, DataRecebimento and Protocolo in
                    // that order, whatever order the service used.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                               + "<NumeroLote>" + list2Resp[0].InnerText + "</NumeroLote>"
                               + "<DataRecebimento>" + list3Resp[0].InnerText + "</DataRecebimento>"
                               + "<Protocolo>" + list1Resp[0].InnerText + "</Protocolo>"
                               + "</EnviarLoteRpsResposta>";
                }
                else if (list4Resp != null && list4Resp.Count > 0)
                {
                    string msgretorno = "";
                    // Codigo and Mensagem are read from the first and second child of each
                    // MensagemRetorno by position, not by name, and Correcao is left empty. If the
                    // reply has neither Protocolo nor ListaMensagemRetorno, resposta keeps the
                    // null it received from VerificaCredenciais.
                    foreach (XmlNode itmListaErros in docResp.GetElementsByTagName("MensagemRetorno", "*"))
                    {
                        msgretorno += "<MensagemRetorno>" + "<Codigo>" + itmListaErros.ChildNodes.Item(0).InnerText + "</Codigo>"
                                                          + "<Mensagem>" + itmListaErros.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                                          + "<Correcao></Correcao>"
                                    + "</MensagemRetorno>";
                    }
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                        + "<ListaMensagemRetorno>" + msgretorno + "</ListaMensagemRetorno>"
                    + "</EnviarLoteRpsResposta>";
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure gives one E99 message with the exception text as
                // Correcao. The message text asks the user to check the integrator log.
                Log.WriteLine("Nota com erro 2: catch: " + ex.Message);
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<ListaMensagemRetorno>"
                                        + "<MensagemRetorno>"
                                            + "<Codigo>E99</Codigo>"
                                            + "<Mensagem>Verficiar Log do integrador para identificar erro</Mensagem>"
                                            + "<Correcao>" + ex.Message + "</Correcao>"
                                        + "</MensagemRetorno>"
                                    + "</ListaMensagemRetorno>"
                            + "</EnviarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Synchronous lot submission. The request is the lot envelope renamed to
        /// EnviarLoteRpsSincronoEnvio. The reply is deserialized into schema types, converted, and
        /// serialized again as a ConsultarLoteRpsResposta.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_supernova_tangua BeltaroEnviarLoteRpsSincrono " + VERSAO);
            //=========================================================================================
            // Efetua operação de envio de um lote SINCRONO
            //=========================================================================================
            // Trata credenciais
            resposta = VerificaCredenciais("ConsultarLoteRps", envio.Credenciais);
            // On missing credentials the early error reply has a ConsultarLoteRpsResposta root,
            // the same root type this method produces on success.
            if (resposta != null)
                return;
            // Faz conversão para o formato da prefeitura
            nfse_supernova.EnviarLoteRpsEnvio envioS = ConverteEnviarLoteRpsEnvio(envio);
            // serializa para string
            Stream s = new MemoryStream(1024 * 500);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_supernova.EnviarLoteRpsEnvio));
            ser.Serialize(s, envioS);
            s.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            // The replacement renames every occurrence of EnviarLoteRpsEnvio, covering both the
            // start and end tags of the root. Unlike the asynchronous path, no Id or namespace
            // rewrites follow, so the serializer's own attributes are signed as produced.
            string xmlRetorno = System.Text.Encoding.UTF8.GetString(buffer).Replace("EnviarLoteRpsEnvio", "EnviarLoteRpsSincronoEnvio");

            Log.WriteLine("ENVIO convertido\r\n" + OcultaCredenciais(xmlRetorno));

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlRetorno);
            
            // assina
            if (certificado != null)
            {
                // Same signing order as the asynchronous send: each RPS first, then the lot.
                AssinadorXml.AssinaXML(certificado, "Rps", "Id", "InfDeclaracaoPrestacaoServico", ref doc);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref doc);
            }

            xmlRetorno = doc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + OcultaCredenciais(xmlRetorno));

            // Valida XML
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_supernova_tangua.xsd", doc);

            // Envia LOTE
            proxy_tangua.IssDigitalControllerService ws;
            
            // Proxy setup is the same as in the asynchronous send. This method has no try block,
            // so any exception from the call, the rewrites or the deserializer reaches the caller.
            ws = new proxy_tangua.IssDigitalControllerService();
            ws.Url = url;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);
            ServicePointManager.Expect100Continue = false;
            string respPref = ws.RecepcionarLoteRpsSincrono(xmlRetorno);
            Log.WriteLine("RESPOSTA\r\n" + respPref);

            // Tanguá envia a nota completa ao invés da nota reduzida
            if (respPref.Contains("<DeclaracaoPrestacaoServico><Rps"))
            {
                // Runs only when Rps directly follows DeclaracaoPrestacaoServico. Every start and
                // end tag of that element is then wrapped, so
                // <DeclaracaoPrestacaoServico><Rps>...</DeclaracaoPrestacaoServico> becomes
                // <DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps>...</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>,
                // the shape the nfse_supernova types expect.
                respPref = respPref.Replace("<DeclaracaoPrestacaoServico>", "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>");
                respPref = respPref.Replace( "</DeclaracaoPrestacaoServico>", "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>");
            }

            // Converte Resposta
            s = new MemoryStream(1024 * 500);
            // The reply text is encoded as UTF-8 into a fresh stream and rewound so the serializer
            // reads from the start. Content the schema types cannot map makes Deserialize throw
            // InvalidOperationException.
            buffer = System.Text.Encoding.UTF8.GetBytes(respPref);
            s.Write(buffer, 0, buffer.Length);
            s.Seek(0, SeekOrigin.Begin);
            XmlSerializer ser2 = new XmlSerializer(typeof(nfse_supernova.EnviarLoteRpsSincronoResposta));
            nfse_supernova.EnviarLoteRpsSincronoResposta respS = (nfse_supernova.EnviarLoteRpsSincronoResposta)ser2.Deserialize(s);

            // Converte para saída do Tormeno
            nfsetipos.ConsultarLoteRpsResposta respDest = ConverteEnviarLoteRpsSincronoResposta(respS);
            // serializa para string
            s = new MemoryStream(1024 * 500);
            // The converted result is serialized with the same stream-copy pattern. resposta
            // therefore holds serializer output, with its XML declaration and namespace
            // attributes, not hand-built text.
            XmlSerializer ser3 = new XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta));
            ser3.Serialize(s, respDest);
            s.Seek(0, SeekOrigin.Begin);
            buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            resposta = System.Text.Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Queries a lot by protocol. The request is validated but not signed, is sent through
        /// ConsultarLoteRps, and the reply is rebuilt by hand from elements found by local name.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_supernova_tangua BeltaroConsultarLoteRps " + VERSAO); 
            //=========================================================================================
            // Efetua operação de consulta de um lote
            //=========================================================================================
            // Trata credenciais
            resposta = VerificaCredenciais("ConsultarLoteRps", envio.Credenciais);
            if (resposta != null)
                return;
            // Faz conversão para o formato da prefeitura
            nfse_supernova.ConsultarLoteRpsEnvio envioS = ConverteConsultarLoteRpsEnvio(envio);
            // serializa para string
            Stream s = new MemoryStream(1024 * 500);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_supernova.ConsultarLoteRpsEnvio));
            ser.Serialize(s, envioS);
            s.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            string xmlRetorno = System.Text.Encoding.UTF8.GetString(buffer);

            Log.WriteLine("ENVIO convertido\r\n" + OcultaCredenciais(xmlRetorno));

            // Removes the XML declaration only when it is exactly this text; any other declaration
            // form stays in the string that is sent.
            xmlRetorno = xmlRetorno.Replace("<?xml version=\"1.0\"?>", "");


            // Valida XML
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlRetorno);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_supernova_tangua.xsd", doc);

            // Envia consulta
            proxy_tangua.IssDigitalControllerService ws;
            
            ws = new proxy_tangua.IssDigitalControllerService();
            ws.Url = url;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);
            ServicePointManager.Expect100Continue = false;
            
            // The call is outside the try block, so service failures reach the caller rather than
            // the Situacao 1 reply.
            string respPref = ws.ConsultarLoteRps(xmlRetorno);
            Log.WriteLine("RESPOSTA\r\n" + respPref);
            // Troca bug da Supernova
            respPref = respPref.Replace("<MensagemRetorno/>", "");
            // Empty self-closing MensagemRetorno elements were removed just above. Otherwise they
            // would be counted in the error branch, where ChildNodes.Item(0) of an empty element
            // is null.
            Log.WriteLine("RESPOSTA Alterada\r\n" + respPref);


            XmlDocument docResp = new XmlDocument();
            docResp.XmlResolver = null;
            XmlNodeList list41Resp = null;
            XmlNodeList list42Resp = null;
            XmlNodeList list43Resp = null;
            XmlNodeList list44Resp = null;
            XmlNodeList nodeIdentifacaoRps = null;

            try
            {
                // Converte ConsultarLoteRpsResposta
                docResp.LoadXml(respPref);

                // IdentificacaoRps and Numero are searched across the whole reply. Success needs
                // at least one of each, and the Numero inside IdentificacaoRps alone is enough to
                // pass the count.
                nodeIdentifacaoRps = docResp.GetElementsByTagName("IdentificacaoRps", "*");
                list41Resp = docResp.GetElementsByTagName("Numero", "*");
                list44Resp = docResp.GetElementsByTagName("ListaMensagemRetorno", "*");

                if (list41Resp != null && list41Resp.Count > 0 && nodeIdentifacaoRps.Count > 0)
                {
                    // Situacao 4 with a ListaNfse. Each CompNfse found in the reply becomes one
                    // CompNfse entry, in document order.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\">"
                             + "<Situacao>4</Situacao><ListaNfse>\n";
                    foreach (XmlElement compNfse in docResp.GetElementsByTagName("CompNfse", "*"))
                    {
                        // Lookups here are limited to the current CompNfse. The first Numero in
                        // document order becomes the NFS-e number and the second the RPS number,
                        // so the note number must come before the RPS identification. Serie and
                        // Tipo are fixed to 1, Status to 0, and DataEmissao also fills the RPS
                        // date and Competencia.
                        list41Resp = compNfse.GetElementsByTagName("Numero", "*");
                        list42Resp = compNfse.GetElementsByTagName("DataEmissao", "*");
                        list43Resp = compNfse.GetElementsByTagName("CodigoVerificacao", "*");
                        resposta += "<CompNfse>"
                                + "<Nfse>"
                                    + "<InfNfse>"
                                        + "<Numero>" + list41Resp[0].InnerText + "</Numero>"
                                        + "<CodigoVerificacao>" + list43Resp[0].InnerText + "</CodigoVerificacao>"
                                        + "<DataEmissao>" + list42Resp[0].InnerText + "</DataEmissao>"
                                        + "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps>"
                                            + "<IdentificacaoRps>"
                                                + "<Numero>" + list41Resp[1].InnerText + "</Numero>"
                                                + "<Serie>1</Serie>"
                                                + "<Tipo>1</Tipo>"
                                             + "</IdentificacaoRps>"
                                             + "<DataEmissao>" + list42Resp[0].InnerText + "</DataEmissao> <Status>0</Status>"
                                          + "</Rps>"
                                          + "<Competencia>" + list42Resp[0].InnerText + "</Competencia>"
                                          + "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>"
                                    + "</InfNfse>"
                                + "</Nfse>"
                            + "</CompNfse>";
                    }
                    resposta += "</ListaNfse>"
                        + "</ConsultarLoteRpsResposta>";
                }
                else if (list44Resp != null && list44Resp.Count > 0)
                {
                    // No NFS-e: each MensagemRetorno gives its first two children as Codigo and
                    // Mensagem, and the reply gets Situacao 3. If neither branch matches, resposta
                    // stays null.
                    XmlNodeList listadeerros = docResp.GetElementsByTagName("MensagemRetorno", "*");

                    string msgretorno = "";
                    foreach (XmlNode itmListaErros in listadeerros)
                    {
                        msgretorno += "<MensagemRetorno>" + "<Codigo>" + itmListaErros.ChildNodes.Item(0).InnerText + "</Codigo>"
                                                          + "<Mensagem>" + itmListaErros.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                    + "</MensagemRetorno>";
                    }
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                        + "<Situacao>3</Situacao>"
                        + "<ListaMensagemRetorno>" + msgretorno + "</ListaMensagemRetorno>"
                    + "</ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception ex)
            {
                // A failure inside the try gives Situacao 1 with a fixed E99 message. The
                // exception text only goes to the log here, not into the reply.
                Log.WriteLine("Erro: " + ex.Message);
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<Situacao>1</Situacao>"
                                    + "<ListaMensagemRetorno>"
                                        + "<MensagemRetorno>"
                                            + "<Codigo>E99</Codigo>"
                                            + "<Mensagem>Erro de exceção no plugin_supernova_tangua</Mensagem>"
                                            + "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>"
                                        + "</MensagemRetorno>"
                                    + "</ListaMensagemRetorno>"
                            + "</ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Queries one NFS-e by RPS identification. The reply text is normalized by several string
        /// replacements before parsing. Then MontaCompNfse rebuilds the note, or the Erro elements
        /// are turned into messages.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_supernova_tangua BeltaroConsultarNfseRps " + VERSAO); 
            //=========================================================================================
            // Efetua operação de consulta de uma nota por RPS
            //=========================================================================================
            // Trata credenciais
            resposta = VerificaCredenciais("ConsultarNfseRps", envio.Credenciais);
            if (resposta != null)
                return;
            // Converte formato
            nfse_supernova.ConsultarNfseRpsEnvio envioS = ConverteConsultarNfseRpsEnvio(envio);
            // serializa para string
            Stream s = new MemoryStream(1024 * 500);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_supernova.ConsultarNfseRpsEnvio));
            ser.Serialize(s, envioS);
            s.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            string xmlRetorno = System.Text.Encoding.UTF8.GetString(buffer);

            Log.WriteLine("ENVIO convertido\r\n" + OcultaCredenciais(xmlRetorno));

            xmlRetorno = xmlRetorno.Replace("<?xml version=\"1.0\"?>", "");


            // Valida XML
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlRetorno);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_supernova_tangua.xsd", doc);

            // Envia consulta
            proxy_tangua.IssDigitalControllerService ws;
            
            ws = new proxy_tangua.IssDigitalControllerService();
            ws.Url = url;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);
            ServicePointManager.Expect100Continue = false;
            
            string respPref = ws.ConsultarNfsePorRps(xmlRetorno);
            Log.WriteLine("RESPOSTA\r\n" + respPref);

            // faz bypass do namespace da tag principal - deixar o xml o mais próximo do anterior
            respPref = respPref.Replace("<ConsultarNfseRpsResposta xmlns:ns2=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:ns3=\"http://www.abrasf.org.br/nfse.xsd\">", "<ConsultarNfseRpsResposta>");
            // Tanguá envia a nota completa ao invés da nota reduzida
            if (respPref.Contains("<DeclaracaoPrestacaoServico><Rps"))
            {
                // The replacement just above strips the ns2/ns3 declarations only when the root
                // tag has exactly that text. The wrapper is inserted as in the synchronous send,
                // before MontaCompNfse reads the reply.
                respPref = respPref.Replace("<DeclaracaoPrestacaoServico>", "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>");
                respPref = respPref.Replace( "</DeclaracaoPrestacaoServico>", "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>");
            }
            // An element with no text gets the value 0. Only this exact empty pair is matched, not
            // a self-closing CodigoPais.
            respPref = respPref.Replace("<CodigoPais></CodigoPais>", "<CodigoPais>0</CodigoPais>");

            // Tanguá está mandando as lista de nfse e fora do xml o que faz o tormeno reclamar
            respPref = respPref.Replace("<ListaNfse>", "");
            // With both ListaNfse tags removed, the CompNfse elements sit directly under the root
            // element.
            respPref = respPref.Replace("</ListaNfse>", "");

            Log.WriteLine("RESPOSTA Alterada\r\n" + respPref);

            // Converte RESPOSTA
            XmlDocument docResp = new XmlDocument();
            docResp.XmlResolver = null;
            // This first parse is outside the try block, so malformed text throws to the caller
            // before the catch can build an error reply. The parse inside the try repeats it on
            // the same string.
            docResp.LoadXml(respPref);
            XmlNodeList list1Resp = null;
            XmlNodeList list2Resp = null;

            try
            {
                docResp.LoadXml(respPref);
                list1Resp = docResp.GetElementsByTagName("CompNfse", "*");
                list2Resp = docResp.GetElementsByTagName("Erro", "*");
                if (list1Resp != null && list1Resp.Count > 0)
                {
                    // Any CompNfse counts as success. MontaCompNfse rebuilds the note, or all
                    // notes, from the normalized text, and uses the provider's CpfCnpj to choose
                    // the number format.
                    string xmlnfse = MontaCompNfse(respPref, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + xmlnfse + "</ConsultarNfseRpsResposta>";
                }
                else if (list2Resp != null && list2Resp.Count > 0)
                {
                    // respPref is reused as the out buffer for the message list. Erro children are
                    // read by position as code, message and correction, with defaults for blank
                    // values.
                    respPref = "";
                    ConverteListaMensagemRetorno(list2Resp, out respPref);
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>"
                                + "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>" + respPref + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }
            }
            catch (Exception ex)
            {
                // This catch logs the full exception and uses code E. ex.Message becomes the
                // Correcao text.
                Log.WriteLine("Nota com erro 2: catch: " + ex.ToString());
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>"
                                + "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<ListaMensagemRetorno>"
                                        + "<MensagemRetorno>"
                                            + "<Codigo>E</Codigo>"
                                            + "<Mensagem>Verficiar Log do integrador para identificar erro</Mensagem>"
                                            + "<Correcao>" + ex.Message + "</Correcao>"
                                        + "</MensagemRetorno>"
                                    + "</ListaMensagemRetorno>"
                                + "</ConsultarNfseRpsResposta>";
            }

            // Here respPref holds the message list in the Erro branch and the normalized reply
            // otherwise; resposta itself is not logged.
            Log.WriteLine("RESPOSTA convertida\r\n" + respPref);
        }

        /// <summary>
        /// Queries a range of NFS-e numbers through ConsultarNfseFaixa. The converted request drops
        /// the first seven characters of each bound. Nothing in this method is inside a try block,
        /// so conversion, service and parse errors reach the caller.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_supernova_tangua BeltaroConsultarNfse " + VERSAO); 
            //=========================================================================================
            // Efetua operação de consulta de notas por faixa
            //=========================================================================================
            // Trata credenciais
            resposta = VerificaCredenciais("ConsultarNfse", envio.Credenciais);
            if (resposta != null)
                return;
            // Faz conversão de formato
            nfse_supernova.ConsultarNfseFaixaEnvio envioS = ConverteConsultarNfseEnvio(envio);

            // serializa para string
            Stream s = new MemoryStream(1024 * 500);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_supernova.ConsultarNfseFaixaEnvio));
            ser.Serialize(s, envioS);
            s.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            string xmlRetorno = System.Text.Encoding.UTF8.GetString(buffer);

            Log.WriteLine("ENVIO convertido\r\n" + OcultaCredenciais(xmlRetorno));

            // Valida XML
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlRetorno);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_supernova_tangua.xsd", doc);

            // Envia consulta
            proxy_tangua.IssDigitalControllerService ws;
            
            ws = new proxy_tangua.IssDigitalControllerService();
            ws.Url = url;
            if (url.StartsWith("https"))
                ws.ClientCertificates.Add(certificado);
            ServicePointManager.Expect100Continue = false;
            
            string respPref = ws.ConsultarNfseFaixa(xmlRetorno);
            Log.WriteLine("RESPOSTA\r\n" + respPref);

            // Converte RESPOSTA

            XmlDocument docResp = new XmlDocument();
            docResp.XmlResolver = null;
            // Parsed outside any try, so a malformed reply throws to the caller.
            docResp.LoadXml(respPref);

            XmlNodeList tagcompnfse = docResp.GetElementsByTagName("CompNfse", "*");
            // Any CompNfse means success. MontaCompNfse handles one or many notes, and the result
            // is wrapped in ListaNfse.
            if (tagcompnfse != null && tagcompnfse.Count > 0)
            {
                string compNfse = MontaCompNfse(respPref, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                              + "<ListaNfse>" + compNfse + "</ListaNfse>"
                            + "</ConsultarNfseFaixaResposta>";
            }
            else
            {
                string msgretorno = "";
                XmlNodeList docListaMensagemRetorno = docResp.GetElementsByTagName("MensagemRetorno", "*");
                XmlNodeList docListaMensagemErros = docResp.GetElementsByTagName("Erro", "*");
                // Erro elements take priority over MensagemRetorno when both appear. Children are
                // matched by local name: ErroID, ErroMensagem and ErroSolucao fill Codigo,
                // Mensagem and Correcao. Missing children leave empty strings, and only the code
                // is trimmed.
                if (docListaMensagemErros != null && docListaMensagemErros.Count > 0)
                {
                    XmlNodeList ListaMensagemErros = docResp.GetElementsByTagName("Erro", "*");
                    // Reading index 0 is fine because the enclosing test already required at least
                    // one Erro element.
                    Log.WriteLine("Erro:" + ListaMensagemErros.Count + "|" + ListaMensagemErros[0].InnerText);
                    if (ListaMensagemErros != null && ListaMensagemErros.Count > 0)
                    {
                        for (int i = 0; i < ListaMensagemErros.Count; i++)
                        {
                            XmlNode node = ListaMensagemErros[i];
                            Log.WriteLine("Erro:" + node.InnerText);
                            string Codigo = "";
                            string Mensagem = "";
                            string MensagemSolucao = "";
                            foreach (XmlNode node1 in node.ChildNodes)
                            {
                                if (node1.LocalName.Equals("ErroID")) Codigo = node1.InnerText;
                                else if (node1.LocalName.Equals("ErroMensagem")) Mensagem = node1.InnerText;
                                else if (node1.LocalName.Equals("ErroSolucao")) MensagemSolucao = node1.InnerText;
                            }
                            msgretorno += "<MensagemRetorno>"
                                        + "<Codigo>" + Codigo.Trim() + "</Codigo>"
                                        + "<Mensagem>" + Mensagem + "</Mensagem>"
                                        + "<Correcao>" + MensagemSolucao + "</Correcao>"
                                        + "</MensagemRetorno>";
                        }
                    }
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                                + "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>" + msgretorno + "</ListaMensagemRetorno>"
                            + "</ConsultarNfseFaixaResposta>";
                }
                else if (docListaMensagemRetorno != null && docListaMensagemRetorno.Count > 0)
                {
                    XmlNodeList ListaMensagemRetorno = docResp.GetElementsByTagName("MensagemRetorno", "*");
                    // Codigo and Mensagem are matched by local name. Correcao gets a fixed hint
                    // because nothing is read from the reply for it.
                    Log.WriteLine("MensagemRetorno:" + ListaMensagemRetorno.Count + "|" + ListaMensagemRetorno[0].InnerText);
                    if (ListaMensagemRetorno != null && ListaMensagemRetorno.Count > 0)
                    {
                        for (int i = 0; i < ListaMensagemRetorno.Count; i++)
                        {
                            XmlNode node = ListaMensagemRetorno[i];
                            Log.WriteLine("erro:" + node.InnerText);
                            string Codigo = "";
                            string Mensagem = "";
                            foreach (XmlNode node1 in node.ChildNodes)
                            {
                                if (node1.LocalName.Equals("Codigo")) Codigo = node1.InnerText;
                                else if (node1.LocalName.Equals("Mensagem")) Mensagem = node1.InnerText;
                            }
                            msgretorno += "<MensagemRetorno>"
                                        + "<Codigo>" + Codigo.Trim() + "</Codigo>"
                                        + "<Mensagem>" + Mensagem + "</Mensagem>"
                                        + "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>"
                                        + "</MensagemRetorno>";
                        }
                    }
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                                + "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<ListaMensagemRetorno>" + msgretorno + "</ListaMensagemRetorno>"
                            + "</ConsultarNfseFaixaResposta>";
                }
            }

            // If the reply has no CompNfse, Erro or MensagemRetorno, resposta is still null when
            // it is logged and left for the caller.
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }

        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_supernova_tangua BeltaroCancelarNfse " + VERSAO); 
            //=========================================================================================
            // Efetua operação de cancelamento de uma nota
            // Nao implementado no Tormeno
            //=========================================================================================
            resposta = Rotinas.OperacaoNaoImplementada("CancelarNfse");
            return;
        } 

        /// <summary>
        /// Returns a ready error reply when credentials are missing or blank after trimming, and
        /// null otherwise; callers treat null as the signal to continue. The root is the operation
        /// name plus "Resposta", so "ConsultarNfse" gives a ConsultarNfseResposta root.
        /// </summary>
        private string VerificaCredenciais(string operacao, nfsetipos.tcCredenciais credenciais)
        {
            if (credenciais == null ||
                credenciais.Usuario == null ||
                credenciais.Usuario.Trim().Length == 0 ||
                credenciais.Senha == null ||
                credenciais.Senha.Trim().Length == 0)
            {
                return "<" + operacao + "Resposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Credenciais nao informadas</Mensagem><Correcao>Informe credenciais: usuario/senha</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
            }
            return null;
        }

        /// <summary>
        /// Masks the text of Senha and FraseSecreta elements, with or without a namespace prefix,
        /// for logging. For example, &lt;ns:Senha&gt;abc&lt;/ns:Senha&gt; becomes
        /// &lt;ns:Senha&gt;***&lt;/ns:Senha&gt;. The match stops at the first "&lt;", so only plain
        /// text content is replaced; null or empty input is returned unchanged.
        /// </summary>
        private static string OcultaCredenciais(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return xml;
            return Regex.Replace(xml, "(<(?:\\w+:)?(?:Senha|FraseSecreta)>)[^<]*(</)", "$1***$2");
        }

        /// <summary>
        /// Builds MensagemRetorno XML from Erro-style nodes by child position: the first child is
        /// the code, the second the message, the third the correction. Missing children read as
        /// empty, and blank values get defaults, so every entry has all three elements.
        /// </summary>
        private void ConverteListaMensagemRetorno(XmlNodeList listadeerros, out string msgRetorno)
        {
            msgRetorno = "";
            string ListaMensagemRetorno_Codigo = "";
            string ListaMensagemRetorno_Mensagem = "";
            string ListaMensagemRetorno_Correcao = "";

            foreach (XmlNode itmListaErros in listadeerros)
            {
                ListaMensagemRetorno_Codigo = itmListaErros.ChildNodes.Item(0) != null ? itmListaErros.ChildNodes.Item(0).InnerText : "";
                ListaMensagemRetorno_Mensagem = itmListaErros.ChildNodes.Item(1) != null ? itmListaErros.ChildNodes.Item(1).InnerText : "";
                ListaMensagemRetorno_Correcao = itmListaErros.ChildNodes.Item(2) != null ? itmListaErros.ChildNodes.Item(2).InnerText : "";

                Log.WriteLine("Cod: " + ListaMensagemRetorno_Codigo);
                Log.WriteLine("Men: " + ListaMensagemRetorno_Mensagem);
                Log.WriteLine("Cor: " + ListaMensagemRetorno_Correcao);

                // A node whose only child is a code X1 yields Codigo X1 with the default message
                // and correction text.
                if (ListaMensagemRetorno_Codigo.Trim().Equals("")) ListaMensagemRetorno_Codigo = "E99";
                if (ListaMensagemRetorno_Mensagem.Trim().Equals("")) ListaMensagemRetorno_Mensagem = "Não foi retornada mensagem de retorno!";
                if (ListaMensagemRetorno_Correcao.Trim().Equals("")) ListaMensagemRetorno_Correcao = "Verficar erro encontrado!";

                msgRetorno += "<MensagemRetorno>"
                            + "<Codigo>" + ListaMensagemRetorno_Codigo + "</Codigo>"
                            + "<Mensagem>" + ListaMensagemRetorno_Mensagem + "</Mensagem>"
                            + "<Correcao>" + ListaMensagemRetorno_Correcao + "</Correcao>"
                            + "</MensagemRetorno>";
            }
        }

        //-- METODOS DE CONVERSAO 

        public nfse_supernova.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            // Maps the lot request to nfse_supernova types. It builds a lot header with version
            // 2.01, then one declaration per RPS, copying values with their Specified flags. It
            // pads the RPS number and CNAE and writes credentials and the environment flag into
            // each RPS's Prestador.
            nfse_supernova.EnviarLoteRpsEnvio dest = new nfse_supernova.EnviarLoteRpsEnvio();

            // Cabeçalho do lote
            dest.LoteRps = new nfse_supernova.tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.01";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;

            dest.LoteRps.CpfCnpj = new nfse_supernova.tcCpfCnpj();
            // Any CpfCnpj kind other than Cpf maps to Cnpj. The same two-way choice is used for
            // every CpfCnpj this class converts.
            dest.LoteRps.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
            dest.LoteRps.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;

            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;

            // RPS
            dest.LoteRps.ListaRps = new nfse_supernova.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            // QuantidadeRps from the source header sizes the array and drives the loop, so it must
            // not exceed the length of the source ListaRps. Source RPS beyond that count are not
            // converted.
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_supernova.tcDeclaracaoPrestacaoServico();

                // dados do rps
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_supernova.tcInfDeclaracaoPrestacaoServico();
                nfse_supernova.tcInfDeclaracaoPrestacaoServico destInf = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfDeclaracaoPrestacaoServico origInf = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;

                destInf.Rps = new nfse_supernova.tcInfRps();
                nfse_supernova.tcInfRps destRps = destInf.Rps;
                nfsetipos.tcInfRps origRps = origInf.Rps;

                destInf.Competencia = origInf.Competencia;

                destInf.Servico = new nfse_supernova.tcDadosServico();
                nfse_supernova.tcDadosServico destSer = destInf.Servico;
                nfsetipos.tcDadosServico origSer = origInf.Servico;


                destRps.Id = origRps.Id;
                destRps.IdentificacaoRps = new nfse_supernova.tcIdentificacaoRps();
                // The number is parsed to int and back, which drops leading zeros, then
                // left-padded to at least five digits. "0042" becomes "00042" and "123456" stays
                // as is; non-numeric text throws FormatException.
                int vint = Int32.Parse(origRps.IdentificacaoRps.Numero);
                destRps.IdentificacaoRps.Numero = vint.ToString();

                while (destRps.IdentificacaoRps.Numero.Length < 5)
                {
                    destRps.IdentificacaoRps.Numero = "0" + destRps.IdentificacaoRps.Numero;
                }

                destRps.IdentificacaoRps.Serie = origRps.IdentificacaoRps.Serie;
                destRps.IdentificacaoRps.Tipo = origRps.IdentificacaoRps.Tipo;
                destRps.DataEmissao = origRps.DataEmissao;
                destRps.Status = origRps.Status;
                destRps.RpsSubstituido = null;


                destInf.RegimeEspecialTributacaoSpecified = origInf.RegimeEspecialTributacaoSpecified;
                destInf.RegimeEspecialTributacao = origInf.RegimeEspecialTributacao;
                destInf.OptanteSimplesNacional = origInf.OptanteSimplesNacional;
                destInf.IncentivoFiscal = origInf.IncentivoFiscal;

                // DADOS DO SERVICO PRESTADO
                destSer.Valores = new nfse_supernova.tcValoresDeclaracaoServico();
                nfse_supernova.tcValoresDeclaracaoServico destSerVal = destSer.Valores;
                nfsetipos.tcValoresDeclaracaoServico origSerVal = origSer.Valores;

                destSerVal.ValorServicos = origSerVal.ValorServicos;
                destSerVal.ValorDeducoes = origSerVal.ValorDeducoes;
                destSerVal.ValorDeducoesSpecified = origSerVal.ValorDeducoesSpecified;
                destSerVal.ValorPis = origSerVal.ValorPis;
                destSerVal.ValorPisSpecified = origSerVal.ValorPisSpecified;
                destSerVal.ValorCofins = origSerVal.ValorCofins;
                destSerVal.ValorCofinsSpecified = origSerVal.ValorCofinsSpecified;
                destSerVal.ValorInss = origSerVal.ValorInss;
                destSerVal.ValorInssSpecified = origSerVal.ValorInssSpecified;
                destSerVal.ValorIr = origSerVal.ValorIr;
                destSerVal.ValorIrSpecified = origSerVal.ValorIrSpecified;
                destSerVal.ValorCsll = origSerVal.ValorCsll;
                destSerVal.ValorCsllSpecified = origSerVal.ValorCsllSpecified;
                destSerVal.OutrasRetencoes = origSerVal.OutrasRetencoes;
                destSerVal.OutrasRetencoesSpecified = origSerVal.OutrasRetencoesSpecified;
                destSerVal.ValorIss = origSerVal.ValorIss;
                destSerVal.ValorIssSpecified = origSerVal.ValorIssSpecified;
                destSerVal.Aliquota = origSerVal.Aliquota;
                destSerVal.AliquotaSpecified = origSerVal.AliquotaSpecified;
                destSerVal.DescontoIncondicionado = origSerVal.DescontoIncondicionado;
                destSerVal.DescontoIncondicionadoSpecified = origSerVal.DescontoIncondicionadoSpecified;
                destSerVal.DescontoCondicionado = origSerVal.DescontoCondicionado;
                destSerVal.DescontoCondicionadoSpecified = origSerVal.DescontoCondicionadoSpecified;

                destSer.IssRetido = origSer.IssRetido;
                destSer.ResponsavelRetencao = origSer.ResponsavelRetencao;
                destSer.ResponsavelRetencaoSpecified = origSer.ResponsavelRetencaoSpecified;
                destSer.ItemListaServico = origSer.ItemListaServico;
                destSer.CodigoCnaeSpecified = origSer.CodigoCnaeSpecified;

                // The CNAE is written as text and left-padded with zeros to seven characters, so
                // 12345 becomes "0012345". ConverteNfse turns it back into a number with
                // Convert.ToInt32.
                destSer.CodigoCnae = origSer.CodigoCnae.ToString();
                while (destSer.CodigoCnae.Length < 7)
                {
                    destSer.CodigoCnae = '0' + destSer.CodigoCnae;
                }

                destSer.CodigoTributacaoMunicipio = origSer.CodigoTributacaoMunicipio;
                destSer.Discriminacao = origSer.Discriminacao;

                destSer.CodigoMunicipio = origSer.CodigoMunicipio;
                destSer.CodigoPais = origSer.CodigoPais;
                destSer.ExigibilidadeISS = origSer.ExigibilidadeISS;
                destSer.MunicipioIncidencia = origSer.MunicipioIncidencia;
                destSer.MunicipioIncidenciaSpecified = origSer.MunicipioIncidenciaSpecified;
                destSer.NumeroProcesso = origSer.NumeroProcesso;

                // PRESTADOR DO SERVICO
                destInf.Prestador = new nfse_supernova.tcIdentificacaoPrestador();
                destInf.Prestador.CpfCnpj = new nfse_supernova.tcCpfCnpj();
                destInf.Prestador.CpfCnpj.ItemElementName = origInf.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
                destInf.Prestador.CpfCnpj.Item = origInf.Prestador.CpfCnpj.Item;
                destInf.Prestador.InscricaoMunicipal = origInf.Prestador.InscricaoMunicipal;

                // TOMADOR DO SERVICO
                if (origInf.Tomador != null)
                {
                    destInf.Tomador = new nfse_supernova.tcDadosTomador();
                    nfse_supernova.tcDadosTomador tomadorDest = destInf.Tomador;
                    nfsetipos.tcDadosTomador tomadorOrig = origInf.Tomador;
                    if (tomadorOrig.IdentificacaoTomador != null)
                    {
                        tomadorDest.IdentificacaoTomador = new nfse_supernova.tcIdentificacaoTomador();
                        if (tomadorOrig.IdentificacaoTomador.CpfCnpj != null)
                        {
                            tomadorDest.IdentificacaoTomador.CpfCnpj = new nfse_supernova.tcCpfCnpj();
                            tomadorDest.IdentificacaoTomador.CpfCnpj.ItemElementName = tomadorOrig.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
                            tomadorDest.IdentificacaoTomador.CpfCnpj.Item = tomadorOrig.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        // Verifica se endereco eh diferente do prestador -> somente fora do municipio
                        if (tomadorOrig.Endereco != null && tomadorOrig.Endereco.CodigoMunicipio != orig.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio)
                        {
                            // The tomador's municipal registration is copied only when an address
                            // exists and its municipality differs from the provider's address in
                            // ComplementoLote. A tomador with no address, or in the same
                            // municipality, is sent without it.
                            tomadorDest.IdentificacaoTomador.InscricaoMunicipal = tomadorOrig.IdentificacaoTomador.InscricaoMunicipal;
                        }
                    }
                    tomadorDest.RazaoSocial = tomadorOrig.RazaoSocial;
                    if (tomadorOrig.Endereco != null)
                    {
                        tomadorDest.Endereco = new nfse_supernova.tcEndereco();
                        tomadorDest.Endereco.Endereco = tomadorOrig.Endereco.Endereco;
                        tomadorDest.Endereco.Numero = tomadorOrig.Endereco.Numero;
                        tomadorDest.Endereco.Complemento = tomadorOrig.Endereco.Complemento;
                        tomadorDest.Endereco.Bairro = tomadorOrig.Endereco.Bairro;
                        tomadorDest.Endereco.CodigoMunicipioSpecified = tomadorOrig.Endereco.CodigoMunicipioSpecified;
                        tomadorDest.Endereco.CodigoMunicipio = tomadorOrig.Endereco.CodigoMunicipio;
                        tomadorDest.Endereco.Uf = tomadorOrig.Endereco.Uf;
                        if (!string.IsNullOrEmpty(orig.ComplementoServicos[0].Servico.CodigoPais))
                        {
                            // The country code comes from ComplementoServicos[0], the first
                            // service complement, for every RPS in the lot. When that code is
                            // empty, CodigoPaisSpecified is false and XmlSerializer omits the
                            // element.
                            tomadorDest.Endereco.CodigoPais = Int32.Parse(orig.ComplementoServicos[0].Servico.CodigoPais);
                            tomadorDest.Endereco.CodigoPaisSpecified = true;
                        }
                        else
                        {
                            tomadorDest.Endereco.CodigoPaisSpecified = false;
                        }
                        tomadorDest.Endereco.Cep = tomadorOrig.Endereco.Cep;
                    }
                    if (tomadorOrig.Contato != null)
                    {
                        tomadorDest.Contato = new nfse_supernova.tcContato();
                        tomadorDest.Contato.Telefone = tomadorOrig.Contato.Telefone;
                        tomadorDest.Contato.Email = tomadorOrig.Contato.Email;
                    }
                }
                // Intermediario is left null here and RpsSubstituido was set to null above, so
                // neither intermediaries nor substitutions are sent.
                destInf.Intermediario = null;


                // Credenciais
                destInf.Prestador.FraseSecreta = orig.Credenciais.Usuario;
                // On every RPS the user name goes into FraseSecreta and the password into Senha;
                // these are the elements OcultaCredenciais masks. Producao, set next, is 1 only
                // when Ambiente equals lowercase "p"; any other value, including "P", gives 2.
                destInf.Prestador.Senha = orig.Credenciais.Senha;

                // Producao vs Homologacao
                destInf.Producao = (orig.Ambiente.Equals("p") ? (sbyte)1 : (sbyte)2);
            }
            return dest;
        }

        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_supernova.EnviarLoteRpsResposta orig)
        {
            // Converts a deserialized lot reply item by item, keeping the choice order. Protocolo
            // values are also stored in the protocolo field, and message lists go through the
            // typed ConverteListaMensagemRetorno. Items with any other element name leave their
            // array slots at default values.
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[orig.Items.Length];

            for (int i = 0; i < orig.Items.Length; i++)
            {
                if (orig.ItemsElementName[i] == nfse_supernova.ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_supernova.ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_supernova.ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                    protocolo = (string)orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_supernova.ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new nfsetipos.ListaMensagemRetorno();
                    ConverteListaMensagemRetorno((nfse_supernova.ListaMensagemRetorno)orig.Items[i], (nfsetipos.ListaMensagemRetorno)dest.Items[i]);
                }
            }
            return dest;
        }

        private nfsetipos.ConsultarLoteRpsResposta ConverteEnviarLoteRpsSincronoResposta(nfse_supernova.EnviarLoteRpsSincronoResposta orig)
        {
            // Chooses by the exact runtime type of Item. Either message-list type gives Situacao
            // 3, and a NFS-e list gives Situacao 4. Any other type leaves Situacao at its default
            // and Item null, and a null Item makes GetType throw.
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetorno))
            {
                dest.Situacao = 3;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_supernova.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetornoLote))
            {
                dest.Situacao = 3;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetornoLote((nfse_supernova.ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_supernova.EnviarLoteRpsSincronoRespostaListaNfse))
            {
                dest.Situacao = 4;
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                // Only the single CompNfse of the synchronous reply is converted, into a
                // one-element array with Nfse version 2.00.
                nfsetipos.tcCompNfse[] dest1 = new nfsetipos.tcCompNfse[1];
                dest1[0] = new nfsetipos.tcCompNfse();

                nfse_supernova.EnviarLoteRpsSincronoRespostaListaNfse orig1 = (nfse_supernova.EnviarLoteRpsSincronoRespostaListaNfse)orig.Item;
                dest1[0].Nfse = new nfsetipos.tcNfse();
                dest1[0].Nfse.versao = "2.00";
                dest1[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_supernova.tcInfNfse origNfse = orig1.CompNfse.Nfse.InfNfse;
                nfsetipos.tcInfNfse destNfse = dest1[0].Nfse.InfNfse;

                ConverteNfse(origNfse, destNfse);

                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item)
                .CompNfse = dest1;
            }
            return dest;
        }


        public nfse_supernova.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            // Builds the lot query from the provider identification and the protocol. Credentials
            // are copied into FraseSecreta and Senha as in the lot submission.
            nfse_supernova.ConsultarLoteRpsEnvio dest = new nfse_supernova.ConsultarLoteRpsEnvio();

            dest.Prestador = new nfse_supernova.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_supernova.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            // Credenciais
            dest.Prestador.FraseSecreta = orig.Credenciais.Usuario;
            dest.Prestador.Senha = orig.Credenciais.Senha;

            return dest;
        }

        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_supernova.ConsultarLoteRpsResposta orig)
        {
            // Copies Situacao as received, logs Item's type name, then converts Item by exact
            // runtime type. The first test stands alone and is followed by a separate if/else-if
            // pair; the three types differ, so at most one branch assigns Item.
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
            dest.Situacao = orig.Situacao;
            Log.WriteLine(orig.Item.GetType().Name);
            if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_supernova.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetornoLote))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetornoLote((nfse_supernova.ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_supernova.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                nfse_supernova.ConsultarLoteRpsRespostaListaNfse orig1 = (nfse_supernova.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                nfsetipos.tcCompNfse[] dest1 = new nfsetipos.tcCompNfse[orig1.CompNfse.Length];
                for (int i = 0; i < dest1.Length; i++)
                {
                    dest1[i] = new nfsetipos.tcCompNfse();

                    dest1[i].Nfse = new nfsetipos.tcNfse();
                    dest1[i].Nfse.versao = "2.00";
                    dest1[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                    nfse_supernova.tcInfNfse origNfse = orig1.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse destNfse = dest1[i].Nfse.InfNfse;
                    ConverteNfse(origNfse, destNfse);
                }
                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).
                CompNfse = dest1;
            }
            return dest;
        }

        public nfse_supernova.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            // Builds the query from the provider identification plus RPS number, series and type.
            // The number is left-padded with zeros to five characters, so "42" gives "00042". It
            // is not parsed, so "000042" keeps all six characters, where the send path would make
            // it "00042".
            nfse_supernova.ConsultarNfseRpsEnvio dest = new nfse_supernova.ConsultarNfseRpsEnvio();

            dest.Prestador = new nfse_supernova.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_supernova.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;

            dest.IdentificacaoRps = new nfse_supernova.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero.PadLeft(5, '0');
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            // Credenciais
            dest.Prestador.FraseSecreta = orig.Credenciais.Usuario;
            dest.Prestador.Senha = orig.Credenciais.Senha;

            return dest;
        }

        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_supernova.ConsultarNfseRpsResposta orig)
        {
            // Converts by the exact Item type: a message list or a single CompNfse. Unlike the
            // list converters, it does not set the Nfse version attribute.
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();

            if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_supernova.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_supernova.tcCompNfse))
            {
                // Define conteudo dos dados da NFe a serem retornados
                nfsetipos.tcCompNfse dest1 = new nfsetipos.tcCompNfse();
                dest1.Nfse = new nfsetipos.tcNfse();
                dest1.Nfse.InfNfse = new nfsetipos.tcInfNfse();

                nfse_supernova.tcInfNfse origNfse = ((nfse_supernova.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse destNfse = dest1.Nfse.InfNfse;

                ConverteNfse(origNfse, destNfse);

                dest.Item = dest1;
            }
            return dest;
        }

        public nfse_supernova.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            // Builds the range query from the provider identification, the page number and the two
            // bounds, plus credentials in FraseSecreta and Senha.
            nfse_supernova.ConsultarNfseFaixaEnvio dest = new nfse_supernova.ConsultarNfseFaixaEnvio();

            dest.Prestador = new nfse_supernova.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_supernova.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;

            dest.Faixa = new nfse_supernova.ConsultarNfseFaixaEnvioFaixa();
            // Each bound loses its first seven characters, so "1234567890" becomes "890". A bound
            // shorter than seven characters throws ArgumentOutOfRangeException, and one of exactly
            // seven gives an empty string.
            dest.Faixa.NumeroNfseInicial = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Substring(7);
            dest.Faixa.NumeroNfseFinal = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal.Substring(7);
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            // Credenciais
            dest.Prestador.FraseSecreta = orig.Credenciais.Usuario;
            dest.Prestador.Senha = orig.Credenciais.Senha;

            return dest;
        }

        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_supernova.ConsultarNfseFaixaResposta orig)
        {
            // Converts a range reply: a message list, or a list of CompNfse, each converted by
            // ConverteNfse with Nfse version 2.00.
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();

            if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_supernova.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_supernova.ConsultarNfseFaixaRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();

                nfse_supernova.ConsultarNfseFaixaRespostaListaNfse orig1 = (nfse_supernova.ConsultarNfseFaixaRespostaListaNfse)orig.Item;
                nfsetipos.tcCompNfse[] dest1 = new nfsetipos.tcCompNfse[orig1.CompNfse.Length];
                for (int i = 0; i < dest1.Length; i++)
                {
                    dest1[i] = new nfsetipos.tcCompNfse();

                    dest1[i].Nfse = new nfsetipos.tcNfse();
                    dest1[i].Nfse.versao = "2.00";
                    dest1[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                    nfse_supernova.tcInfNfse origNfse = orig1.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse destNfse = dest1[i].Nfse.InfNfse;

                    ConverteNfse(origNfse, destNfse);
                }

                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).
                CompNfse = dest1;
            }
            return dest;
        }

        public nfse_supernova.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            // Builds a cancellation request from the host's pedido. The note number loses its
            // first four characters, which removes the four-character prefix MontaCompNfse adds
            // when CarregaParamNumeroNotaPrefeitura returns true.
            nfse_supernova.CancelarNfseEnvio dest = new nfse_supernova.CancelarNfseEnvio();

            dest.Pedido = new nfse_supernova.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_supernova.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;

            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_supernova.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_supernova.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_supernova.ItemChoiceType.Cpf : nfse_supernova.ItemChoiceType.Cnpj;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;

            // Tags do modelo 5 da Abrasf
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4);
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;

            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            // Forcing the Specified flag to true makes XmlSerializer always write
            // CodigoCancelamento.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;

            return dest;
        }

        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_supernova.CancelarNfseResposta orig)
        {
            // Converts a cancellation reply by the exact Item type: a message list or a
            // cancellation return.
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();

            if (orig.Item.GetType() == typeof(nfse_supernova.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_supernova.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_supernova.tcRetCancelamento))
            {
                Stream s = new MemoryStream(1024 * 500);
                XmlSerializer ser = new XmlSerializer(typeof(nfse_supernova.CancelarNfseResposta));
                nfse_supernova.CancelarNfseResposta m = new nfse_supernova.CancelarNfseResposta();
                m.Item = new nfse_supernova.tcRetCancelamento();
                ((nfse_supernova.tcRetCancelamento)m.Item).
                NfseCancelamento = new nfse_supernova.tcCancelamentoNfse[1];
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0] = new nfse_supernova.tcCancelamentoNfse();
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao = new nfse_supernova.tcConfirmacaoCancelamento();
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido = new nfse_supernova.tcPedidoCancelamento();
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento = new nfse_supernova.tcInfPedidoCancelamento();
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_supernova.tcIdentificacaoNfse();
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = "777";
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = 10;
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = "20";
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_supernova.tcCpfCnpj();
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfse_supernova.ItemChoiceType.Cnpj;
                ((nfse_supernova.tcRetCancelamento)m.Item).NfseCancelamento[0].Confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = "11222333000181";
                ser.Serialize(s, m);
                s.Seek(0, SeekOrigin.Begin);
                byte[] buffer = new byte[s.Length];
                s.Read(buffer, 0, (int)s.Length);
                string xmlRetorno = System.Text.Encoding.UTF8.GetString(buffer);

                // Only the first NfseCancelamento of the reply is read. The identification CpfCnpj
                // is labelled Cnpj whatever the source kind, and every "T" is removed from the
                // note number, so "T123" becomes "123".
                nfse_supernova.tcRetCancelamento origRet = (nfse_supernova.tcRetCancelamento)orig.Item;
                nfsetipos.RetCancelamento destRet = new nfsetipos.RetCancelamento();

                destRet.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                destRet.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                destRet.NfseCancelamento[0].versao = origRet.NfseCancelamento[0].versao;
                nfsetipos.tcConfirmacaoCancelamento outRet = new nfsetipos.tcConfirmacaoCancelamento();

                nfse_supernova.tcCancelamentoNfse inRet = origRet.NfseCancelamento[0];
                nfse_supernova.tcConfirmacaoCancelamento inRET = inRet.Confirmacao;
                outRet.Pedido = new nfsetipos.tcPedidoCancelamento();
                outRet.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                outRet.Pedido.InfPedidoCancelamento.Id = inRET.Pedido.InfPedidoCancelamento.Id;
                outRet.Pedido.InfPedidoCancelamento.CodigoCancelamento = inRET.Pedido.InfPedidoCancelamento.CodigoCancelamento;
                outRet.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = inRET.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = inRET.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = inRET.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
                outRet.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = inRET.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Replace("T", "");
                outRet.DataHora = inRET.DataHora;
                destRet.NfseCancelamento[0].Confirmacao = outRet;

                dest.Item = destRet;
            }

            return dest;
        }


        /// <summary>
        /// Copies each message in order. When Codigo is non-empty and Mensagem is an empty string,
        /// the text after the first four characters of Codigo becomes the message: "X001 Campo"
        /// gives " Campo". A null or empty source array leaves dest.MensagemRetorno unset.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_supernova.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();

                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                if (orig.MensagemRetorno[i].Codigo != "" && orig.MensagemRetorno[i].Mensagem == "")
                {
                    dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Codigo.Substring(4);
                }
                else
                {
                    dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                }
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }
        
        /// <summary>
        /// Copies only code and message for lot-level messages; Correcao stays unset. A null or
        /// empty source leaves dest unchanged.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(nfse_supernova.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();

                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Copies a deserialized NFS-e into the host type. Every "T" and "P" in Id and Numero
        /// becomes "0", so "T12P3" gives "01203". Substitution and extra-information fields are
        /// cleared.
        /// </summary>
        private void ConverteNfse(nfse_supernova.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id.Replace("T", "0");
            nfseDest.Id = nfseDest.Id.Replace("P", "0");
            nfseDest.Numero = nfseOrig.Numero.Replace("T", "0");
            nfseDest.Numero = nfseDest.Numero.Replace("P", "0");
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }
            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
            // Only the address is checked for null; PrestadorServico itself must be present or
            // this line throws.
            if (nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                nfseDest.EnderecoPrestadorServico.CodigoPais = nfseOrig.PrestadorServico.Endereco.CodigoPais;
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = nfseOrig.PrestadorServico.Endereco.CodigoPaisSpecified;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }


            if (nfseOrig.DeclaracaoPrestacaoServico != null)
            {
                nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
                nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
                nfsetipos.tcInfDeclaracaoPrestacaoServico destInf = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
                nfse_supernova.tcInfDeclaracaoPrestacaoServico origInf = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

                // Rps must be present inside the declaration. Its status is set to 1 whatever the
                // source says.
                destInf.Rps = new nfsetipos.tcInfRps();
                destInf.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                destInf.Rps.IdentificacaoRps.Numero = origInf.Rps.IdentificacaoRps.Numero;
                destInf.Rps.IdentificacaoRps.Serie = origInf.Rps.IdentificacaoRps.Serie;
                destInf.Rps.IdentificacaoRps.Tipo = origInf.Rps.IdentificacaoRps.Tipo;
                destInf.Rps.DataEmissao = origInf.Rps.DataEmissao;
                destInf.Rps.Status = 1;
                destInf.Rps.RpsSubstituido = null;

                destInf.Competencia = origInf.Competencia;

                if (origInf.Servico != null)
                {

                    // DADOS DO SERVICO PRESTADO
                    destInf.Servico = new nfsetipos.tcDadosServico();
                    nfse_supernova.tcDadosServico origSer = origInf.Servico;
                    nfsetipos.tcDadosServico destSer = destInf.Servico;

                    if (origSer.Valores != null)
                    {

                        destInf.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                        nfse_supernova.tcValoresDeclaracaoServico origSerVal = origSer.Valores;
                        nfsetipos.tcValoresDeclaracaoServico destSerVal = destSer.Valores;

                        destSerVal.ValorServicos = origSerVal.ValorServicos;
                        destSerVal.ValorDeducoesSpecified = origSerVal.ValorDeducoesSpecified;
                        destSerVal.ValorDeducoes = origSerVal.ValorDeducoes;
                        destSerVal.ValorPisSpecified = origSerVal.ValorPisSpecified;
                        destSerVal.ValorPis = origSerVal.ValorPis;
                        destSerVal.ValorCofinsSpecified = origSerVal.ValorCofinsSpecified;
                        destSerVal.ValorCofins = origSerVal.ValorCofins;
                        destSerVal.ValorInssSpecified = origSerVal.ValorInssSpecified;
                        destSerVal.ValorInss = origSerVal.ValorInss;
                        destSerVal.ValorIrSpecified = origSerVal.ValorIrSpecified;
                        destSerVal.ValorIr = origSerVal.ValorIr;
                        destSerVal.ValorCsllSpecified = origSerVal.ValorCsllSpecified;
                        destSerVal.ValorCsll = origSerVal.ValorCsll;
                        destSerVal.OutrasRetencoesSpecified = origSerVal.OutrasRetencoesSpecified;
                        destSerVal.OutrasRetencoes = origSerVal.OutrasRetencoes;
                        destSerVal.ValorIssSpecified = origSerVal.ValorIssSpecified;
                        destSerVal.ValorIss = origSerVal.ValorIss;
                        destSerVal.AliquotaSpecified = origSerVal.AliquotaSpecified;
                        destSerVal.Aliquota = origSerVal.Aliquota;
                        destSerVal.DescontoIncondicionadoSpecified = origSerVal.DescontoIncondicionadoSpecified;
                        destSerVal.DescontoIncondicionado = origSerVal.DescontoIncondicionado;
                        destSerVal.DescontoCondicionadoSpecified = origSerVal.DescontoCondicionadoSpecified;
                        destSerVal.DescontoCondicionado = origSerVal.DescontoCondicionado;

                    }

                    destSer.IssRetido = origSer.IssRetido;
                    destSer.ResponsavelRetencaoSpecified = origSer.ResponsavelRetencaoSpecified;
                    destSer.ResponsavelRetencao = origSer.ResponsavelRetencao;
                    destSer.ItemListaServico = origSer.ItemListaServico;
                    destSer.CodigoCnaeSpecified = origSer.CodigoCnaeSpecified;
                    // CodigoCnae is text in the service type and an int in the host type.
                    // "0012345" converts to 12345, undoing the padding added when sending;
                    // non-numeric text throws.
                    destSer.CodigoCnae = System.Convert.ToInt32(origSer.CodigoCnae);
                    destSer.CodigoTributacaoMunicipio = origSer.CodigoTributacaoMunicipio;
                    destSer.Discriminacao = origSer.Discriminacao;
                    destSer.CodigoMunicipio = origSer.CodigoMunicipio;
                    destSer.CodigoPais = origSer.CodigoPais;
                    destSer.ExigibilidadeISS = origSer.ExigibilidadeISS;
                    destSer.MunicipioIncidenciaSpecified = origSer.MunicipioIncidenciaSpecified;
                    destSer.MunicipioIncidencia = origSer.MunicipioIncidencia;
                    destSer.NumeroProcesso = origSer.NumeroProcesso;
                }

                if (origInf.Prestador != null)
                {
                    // PRESTADOR DO SERVICO
                    destInf.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                    destInf.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                    // The provider CpfCnpj is labelled Cnpj without checking the source kind,
                    // while the tomador below keeps its Cpf/Cnpj choice.
                    destInf.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                    destInf.Prestador.CpfCnpj.Item = origInf.Prestador.CpfCnpj.Item;
                    destInf.Prestador.InscricaoMunicipal = origInf.Prestador.InscricaoMunicipal;
                }

                // TOMADOR DO SERVICO
                if (origInf.Tomador != null)
                {
                    destInf.Tomador = new nfsetipos.tcDadosTomador();
                    // A tomador must carry IdentificacaoTomador with a CpfCnpj; only Endereco and
                    // Contato are checked for null.
                    destInf.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                    destInf.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                    destInf.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origInf.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_supernova.ItemChoiceType.Cpf ? nfsetipos.ItemChoiceType.Cpf : nfsetipos.ItemChoiceType.Cnpj;
                    destInf.Tomador.IdentificacaoTomador.CpfCnpj.Item = origInf.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                    destInf.Tomador.IdentificacaoTomador.InscricaoMunicipal = origInf.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                    destInf.Tomador.RazaoSocial = origInf.Tomador.RazaoSocial;

                    if (origInf.Tomador.Endereco != null)
                    {
                        destInf.Tomador.Endereco = new nfsetipos.tcEndereco();
                        destInf.Tomador.Endereco.Endereco = origInf.Tomador.Endereco.Endereco;
                        destInf.Tomador.Endereco.Numero = origInf.Tomador.Endereco.Numero;
                        destInf.Tomador.Endereco.Complemento = origInf.Tomador.Endereco.Complemento;
                        destInf.Tomador.Endereco.Bairro = origInf.Tomador.Endereco.Bairro;
                        destInf.Tomador.Endereco.CodigoMunicipioSpecified = origInf.Tomador.Endereco.CodigoMunicipioSpecified;
                        destInf.Tomador.Endereco.CodigoMunicipio = origInf.Tomador.Endereco.CodigoMunicipio;
                        destInf.Tomador.Endereco.Uf = origInf.Tomador.Endereco.Uf;
                        destInf.Tomador.Endereco.CodigoPaisSpecified = origInf.Tomador.Endereco.CodigoPaisSpecified;
                        destInf.Tomador.Endereco.CodigoPais = origInf.Tomador.Endereco.CodigoPais;
                        destInf.Tomador.Endereco.Cep = origInf.Tomador.Endereco.Cep.ToString();
                    }
                    if (origInf.Tomador.Contato != null)
                    {
                        destInf.Tomador.Contato = new nfsetipos.tcContato();
                        destInf.Tomador.Contato.Email = origInf.Tomador.Contato.Email;
                        destInf.Tomador.Contato.Telefone = origInf.Tomador.Contato.Telefone;
                    }
                }

                destInf.Intermediario = null;
                destInf.ConstrucaoCivil = null;

                destInf.RegimeEspecialTributacaoSpecified = origInf.RegimeEspecialTributacaoSpecified;
                destInf.RegimeEspecialTributacao = origInf.RegimeEspecialTributacao;
                destInf.OptanteSimplesNacional = origInf.OptanteSimplesNacional;
                destInf.IncentivoFiscal = origInf.IncentivoFiscal;
            }
        }

        // PROXIES


        private string Transmite(string url, X509Certificate2 certificado, string operacao, string soap)
        {
            // Posts a raw SOAP envelope with HttpWebRequest and returns the response body as text.
            // The SOAPAction header is a fixed prefix plus the operation name. HTTP error statuses
            // surface as WebException from GetResponse.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            string soapAction = "urn:uWebServiceIssDigitalIntf-IuWebServiceIssDigital#" + operacao;
            request.Headers.Add("SOAPAction", soapAction);

            UTF8Encoding encoding = new UTF8Encoding();
            // The body is encoded as UTF-8 and its byte count, not the string length, is set as
            // ContentLength before writing.
            byte[] arrBytes = encoding.GetBytes(soap);
            request.ContentLength = arrBytes.Length;
            Stream sEnviar = request.GetRequestStream();
            sEnviar.Write(arrBytes, 0, arrBytes.Length);
            sEnviar.Close();

            WebResponse sResp = request.GetResponse();
            StreamReader sr = new StreamReader(sResp.GetResponseStream());
            string sRetorno = sr.ReadToEnd();
            sr.Close();
            return sRetorno;
        }


        /// <summary>
        /// Converts a lot query reply given as text. If the first parse fails, an XML declaration
        /// is prepended and parsing is retried; a second failure reaches the outer catch and gives
        /// Situacao 1.
        /// </summary>
        public string ConverteConsultarLoteRpsRespostaOrig(string respPref, nfsetipos.BeltaroConsultarLoteRpsEnvio envio)
        {
            // Converte RESPOSTA
            string conv_resposta = "";

            try
            {

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNodeList list2Resp = null;
                XmlNodeList list3Resp = null;

                try
                {
                    doc.LoadXml(respPref);
                }
                catch (Exception)
                {
                    respPref = "<?xml version=\"1.0\"?>" + respPref;
                    doc.LoadXml(respPref);
                }

                list2Resp = doc.GetElementsByTagName("ListaMensagemRetorno", "*");
                list3Resp = doc.GetElementsByTagName("MensagemRetorno", "*");

                // Any ListaMensagemRetorno or MensagemRetorno marks an error with Situacao 3.
                // MensagemRetorno elements are preferred; only when none exist are the
                // ListaMensagemRetorno elements read, again by first and second child.
                if ((list2Resp != null && list2Resp.Count > 0) ||
                    (list3Resp != null && list3Resp.Count > 0))
                {
                    // ERRO
                    string MensagemRetorno = "";
                    string situacao = "3";

                    if (list3Resp != null && list3Resp.Count > 0)
                    {
                        foreach (XmlNode node in list3Resp)
                        {
                            MensagemRetorno += "<MensagemRetorno>"
                                + "<Codigo>" + node.ChildNodes.Item(0).InnerText + "</Codigo>"
                                + "<Mensagem>" + node.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                + "</MensagemRetorno>";
                        }
                    }
                    else
                    {
                        if (list2Resp != null && list2Resp.Count > 0)
                        {
                            foreach (XmlNode node in list2Resp)
                            {
                                MensagemRetorno += "<MensagemRetorno>"
                                    + "<Codigo>" + node.ChildNodes.Item(0).InnerText + "</Codigo>"
                                    + "<Mensagem>" + node.ChildNodes.Item(1).InnerText + "</Mensagem>"
                                    + "</MensagemRetorno>";
                            }
                        }
                    }

                    conv_resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                        + "<Situacao>" + situacao + "</Situacao>"
                        + "<ListaMensagemRetorno>" + MensagemRetorno + "</ListaMensagemRetorno>"
                      + "</ConsultarLoteRpsResposta>";
                }
                else
                {
                    // No messages: the whole reply goes to MontaCompNfse with the provider's
                    // CpfCnpj, and the result is wrapped as Situacao 4 inside ListaNfse.
                    string xmlnfse = MontaCompNfse(respPref, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);
                    conv_resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                        + "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                        + "<Situacao>4</Situacao>"
                        + "<ListaNfse>" + xmlnfse + "</ListaNfse>"
                        + "</ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception)
            {
                conv_resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                + "<Situacao>1</Situacao>"
                                    + "<ListaMensagemRetorno>"
                                        + "<MensagemRetorno>"
                                            + "<Codigo>E99</Codigo>"
                                            + "<Mensagem>Erro de exceção no plugin_supernova_tangua</Mensagem>"
                                            + "<Correcao>Verificar Log do integrador para identificar erro.</Correcao>"
                                        + "</MensagemRetorno>"
                                    + "</ListaMensagemRetorno>"
                            + "</ConsultarLoteRpsResposta>";
            }

            return conv_resposta;
        }

        /// <summary>
        /// Rebuilds a reduced CompNfse from a reply text. With more than one CompNfse it recurses
        /// on each element's OuterXml and joins the results. With zero or one, it reads the first
        /// matching elements of the whole document.
        /// </summary>
        public static string MontaCompNfse(string respPrefeitura, string cnpj)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(respPrefeitura);

            // Resposta com varias notas: monta cada CompNfse
            XmlNodeList notas = doc.GetElementsByTagName("CompNfse", "*");
            if (notas.Count > 1)
            {
                string todas = "";
                foreach (XmlNode nota in notas)
                    todas += MontaCompNfse(nota.OuterXml, cnpj);
                return todas;
            }

            // Numero, CodigoVerificacao and OptanteSimplesNacional are found by local name in any
            // namespace. IdentificacaoRps and DataEmissao use the single-argument overload, which
            // matches the qualified name, so prefixed forms of those two are not found. The first
            // Numero in document order becomes the NFS-e number.
            XmlNodeList list1Resp = doc.GetElementsByTagName("Numero", "*");
            XmlNodeList list2Resp = doc.GetElementsByTagName("CodigoVerificacao", "*");
            XmlNodeList list3Resp = doc.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList list4Resp = doc.GetElementsByTagName("DataEmissao");
            XmlNodeList list5Resp = doc.GetElementsByTagName("OptanteSimplesNacional", "*");

            // The RPS Numero, Serie and Tipo are the first three children of IdentificacaoRps, by
            // position. A missing IdentificacaoRps, child or DataEmissao makes these lookups
            // throw.
            string Numero_IdentificacaoRps = list3Resp[0].ChildNodes[0].InnerText;
            string Serie_IdentificacaoRps = list3Resp[0].ChildNodes[1].InnerText;
            string Tipo_IdentificacaoRps = list3Resp[0].ChildNodes[2].InnerText;
            string DataEmissao = list4Resp[0].InnerText;
            string numeroNfse;

            // When the provider's parameter is set, the note number gets the first four characters
            // of DataEmissao as a prefix, so a Numero of 15 becomes six characters long.
            // ConverteCancelarNfseEnvio strips four leading characters again.
            if (!Funcoes.FunGenericas.CarregaParamNumeroNotaPrefeitura(cnpj))
            {
                numeroNfse = list1Resp[0].InnerText;
            }
            else
            {
                numeroNfse = DataEmissao.Substring(0, 4) + list1Resp[0].InnerText;
            }

            // Every rebuilt note gets IncentivoFiscal 2 and RPS Status 1, whatever the reply
            // contains.
            const string IncentivoFiscal = "2";

            // A date with fewer than 12 characters, such as ten characters in YYYY-MM-DD form,
            // gets "T00:00:00" appended and becomes a 19-character date-time. The number prefix
            // above was taken before this change.
            if (DataEmissao.Length < 12)
                DataEmissao += "T00:00:00";

            var resposta = "<CompNfse><Nfse><InfNfse>"
                        + "<Numero>" + numeroNfse + "</Numero>"
                        + "<CodigoVerificacao>" + list2Resp[0].InnerText + "</CodigoVerificacao>"
                        + "<DataEmissao>" + DataEmissao + "</DataEmissao>"
                        + "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>"
                            + "<Rps>"
                                + "<IdentificacaoRps>"
                                    + "<Numero>" + Numero_IdentificacaoRps + "</Numero>"
                                    + "<Serie>" + Serie_IdentificacaoRps + "</Serie>"
                                    + "<Tipo>" + Tipo_IdentificacaoRps + "</Tipo>"
                                + "</IdentificacaoRps>"
                                + "<DataEmissao>" + DataEmissao + "</DataEmissao> <Status>1</Status>"
                            + "</Rps>"
                            + "<Competencia>" + DataEmissao + "</Competencia>";

            // OptanteSimplesNacional is written only when the reply has it. Competencia and the
            // RPS date both reuse the note's emission date.
            if (list5Resp != null && list5Resp.Count > 0)
                resposta += "<OptanteSimplesNacional>" + list5Resp[0].InnerText + "</OptanteSimplesNacional>";

            resposta += "<IncentivoFiscal>" + IncentivoFiscal + "</IncentivoFiscal>";

            resposta += "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";

            return resposta;
        }

        /// <summary>
        /// Converts a range reply given as text, retrying once with a prepended declaration on
        /// parse failure. Then MontaCompNfse runs when any Numero exists; otherwise a
        /// MensagemRetorno list is read by position, with empty Correcao.
        /// </summary>
        public string ConverteConsultarNfseFaixaRespostaOrig(string respostaWS, nfsetipos.BeltaroConsultarNfseEnvio envio)
        {
            // Converte RESPOSTA
            string conv_resposta = "";

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;


                XmlNodeList list1Resp = null;

                try
                {
                    doc.LoadXml(respostaWS);
                }
                catch (Exception ex)
                {
                    Log.WriteLine("ERRO ConverteConsultarNfseFaixaRespostaOrig: " + ex.Message);
                    respostaWS = "<?xml version=\"1.0\"?>" + respostaWS;
                    doc.LoadXml(respostaWS);
                }

                list1Resp = doc.GetElementsByTagName("Numero", "*");

                if (list1Resp != null && list1Resp.Count > 0)
                {
                    // The rebuilt notes go directly under ConsultarNfseFaixaResposta, without the
                    // ListaNfse wrapper that BeltaroConsultarNfse adds.
                    conv_resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                                MontaCompNfse(respostaWS, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item) +
                    "</ConsultarNfseFaixaResposta>";
                }
                else
                {
                    XmlNodeList list4Resp = doc.GetElementsByTagName("MensagemRetorno", "*");

                    string MensagemRetorno = "";
                    foreach (XmlNode node in list4Resp)
                    {
                        MensagemRetorno += "<MensagemRetorno>"
                            + "<Codigo>" + node.ChildNodes.Item(0).InnerText + "</Codigo>"
                            + "<Mensagem>" + node.ChildNodes.Item(1).InnerText + "</Mensagem>"
                            + "<Correcao></Correcao>"
                            + "</MensagemRetorno>";
                    }

                    conv_resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                        + "<ListaMensagemRetorno>" + MensagemRetorno + "</ListaMensagemRetorno>"
                    + "</ConsultarNfseFaixaResposta>";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a second parse error, produces one E99 message with the
                // exception text as Correcao.
                Log.WriteLine("Nota com erro 2: catch");
                conv_resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                                    + "<ListaMensagemRetorno>"
                                        + "<MensagemRetorno>"
                                            + "<Codigo>E99</Codigo>"
                                            + "<Mensagem>Erro de exceção no plugin_supernova_tangua</Mensagem>"
                                            + "<Correcao>" + ex.Message + "</Correcao>"
                                        + "</MensagemRetorno>"
                                    + "</ListaMensagemRetorno>"
                            + "</ConsultarNfseFaixaResposta>";
            }

            return conv_resposta;
        }
    }
}
