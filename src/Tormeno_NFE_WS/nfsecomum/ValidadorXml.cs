/*
 * Validates an already loaded XmlDocument against one XSD beside the executable, registered under
 * namespace ns; every message is collected, then one exception lists them all. The document's
 * Schemas property is replaced as a side effect.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace nfsecomum
{
    public static class ValidadorXml
    {
        public static void ValidaXML(string ns, string arquivoXsd, XmlDocument doc)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivoXsd));

            string erros = "";
            doc.Schemas = schemas;
            doc.Validate((sender, e) => erros += e.Severity + ": " + e.Message + "\r\n");

            if (erros.Length > 0)
                throw new Exception("XML invalido conforme " + arquivoXsd + ":\r\n" + erros);
        }
    }
}
