/*
 * Signs XML elements in place with enveloped XML-DSig: AssinaXML finds every element named tag in
 * any namespace, optionally narrows to its child named tagAssinada, and inserts a Signature right
 * after the signed element, referencing it by its atributoId attribute. SignedXmlId makes that
 * reference resolve to the exact element being signed, even when the same Id occurs elsewhere.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace nfsecomum
{
    public static class AssinadorXml
    {
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagAssinada, ref XmlDocument doc)
        {
            XmlNodeList lista = doc.GetElementsByTagName(tag, "*");
            // Snapshot of the live node list, so inserting Signature nodes during the loop cannot
            // shift iteration.
            XmlElement[] elementos = new XmlElement[lista.Count];
            for (int i = 0; i < lista.Count; i++)
                elementos[i] = (XmlElement)lista[i];

            foreach (XmlElement elemento in elementos)
            {
                XmlElement assinado = elemento;
                if (tagAssinada != null)
                {
                    assinado = null;
                    foreach (XmlNode filho in elemento.ChildNodes)
                    {
                        // If several children match, the last one is signed.
                        if (filho.LocalName == tagAssinada)
                            assinado = (XmlElement)filho;
                    }
                    // Elements lacking that child are skipped and stay unsigned.
                    if (assinado == null)
                        continue;
                }

                string id = assinado.GetAttribute(atributoId);
                SignedXmlId signedXml = new SignedXmlId(doc, assinado, id);
                signedXml.SigningKey = certificado.PrivateKey;

                // Id L1 gives the reference #L1; an empty Id gives a reference to the whole
                // document.
                Reference reference = new Reference(id.Length > 0 ? "#" + id : "");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                signedXml.KeyInfo = keyInfo;

                signedXml.ComputeSignature();
                // The Signature becomes the next sibling of the signed element, not its child.
                assinado.ParentNode.InsertAfter(doc.ImportNode(signedXml.GetXml(), true), assinado);
            }
        }

        // Os Ids do lote se repetem (lote e declaracoes com o numero do lote): a referencia aponta o elemento assinado
        class SignedXmlId : SignedXml
        {
            XmlElement elemento;
            string id;

            public SignedXmlId(XmlDocument doc, XmlElement elemento, string id) : base(doc)
            {
                this.elemento = elemento;
                this.id = id;
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                // Only the Id of this signature is redirected; other values use the default
                // lookup.
                return idValue == id ? elemento : base.GetIdElement(document, idValue);
            }
        }
    }
}
