/*
 * Calls the IssDigital SOAP endpoint: each method sends an already serialized request XML as one
 * string parameter named xml through SoapHttpClientProtocol.Invoke and returns the text of the
 * unqualified return element. Because the XML travels as string content, its markup is escaped
 * inside the SOAP body, and callers serialize the request and parse the reply with the
 * nfse_supernova classes themselves. Calls go to the inherited Url, which the caller sets first.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

// Proxy da referencia web do servico IssDigital (SOAP 1.1, document/literal, wrapped)
namespace proxy_tangua
{
    [WebServiceBinding(Name = "IssDigitalControllerPortBinding", Namespace = IssDigitalControllerService.NAMESPACE)]
    public partial class IssDigitalControllerService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Used as the binding namespace and as the namespace of every request and response wrapper
        /// element.
        /// </summary>
        public const string NAMESPACE = "http://ws.issdigital/";

        /// <summary>
        /// The empty first argument is the SOAPAction header; Wrapped puts the xml parameter inside
        /// an element named after the method, here RecepcionarLoteRps in NAMESPACE.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string RecepcionarLoteRps([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            // The name given to Invoke must match this method; the reply's return value sits at
            // index 0.
            return (string)Invoke("RecepcionarLoteRps", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string RecepcionarLoteRpsSincrono([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            return (string)Invoke("RecepcionarLoteRpsSincrono", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarLoteRps([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            return (string)Invoke("ConsultarLoteRps", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarNfsePorRps([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            return (string)Invoke("ConsultarNfsePorRps", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarNfseFaixa([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            return (string)Invoke("ConsultarNfseFaixa", new object[] { xml })[0];
        }
    }
}
