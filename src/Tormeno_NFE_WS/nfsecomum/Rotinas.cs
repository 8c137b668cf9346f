/*
 * Builds a fixed E99 error reply for an unsupported operation; for ConsultarNfse it is wrapped in
 * ConsultarNfseResposta, with no namespace.
 */
namespace nfsecomum
{
    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Operacao " + operacao + " nao implementada no integrador</Mensagem><Correcao>Execute a operacao no site da prefeitura</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}
