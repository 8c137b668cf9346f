using System;
using System.Configuration;

namespace Funcoes
{
    public static class FunGenericas
    {
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            // S: o numero da NFS-e e informado com o ano de emissao na frente (appSettings do .config do programa)
            ExeConfigurationFileMap arquivo = new ExeConfigurationFileMap();
            arquivo.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            KeyValueConfigurationElement valor = ConfigurationManager.OpenMappedExeConfiguration(arquivo, ConfigurationUserLevel.None).AppSettings.Settings["NumeroNotaPrefeitura_" + cnpj];
            return valor != null && valor.Value.Trim().ToUpper() == "S";
        }
    }
}
