using System.Configuration;

namespace Funcoes
{
    public static class FunGenericas
    {
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            // S: o numero da NFS-e e informado com o ano de emissao na frente
            string valor = ConfigurationManager.AppSettings["NumeroNotaPrefeitura_" + cnpj];
            return valor != null && valor.Trim().ToUpper() == "S";
        }
    }
}
