namespace Desenvolvimento_Comunicacao.REINF
{
    using System;
    /// <summary>
    /// Envio de lotes de eventos à EFD-Reinf (SOAP 1.1).
    /// </summary>
    internal class Envio
    {
        /// <summary>Namespace do serviço de recepção de lotes.</summary>
        private const String Namespace = "http://sped.fazenda.gov.br/";

        /// <summary>Envia o lote ao ambiente definido em Configuracao.TP_Webservice.</summary>
        /// <param name="lxXML">XML do lote</param>
        /// <param name="lxErro">Mensagem da falha; vazio quando o envio funcionou</param>
        /// <returns>XML de retorno do lote; vazio em caso de falha</returns>
        public String Lote(String lxXML, out String lxErro)
        {
            lxErro = "";
            try
            {
                return eSocial.Envio.Post(Configuracao.URL_Envio[Configuracao.TP_Webservice], Namespace + "RecepcaoLoteReinf/ReceberLoteEventos",
                                          eSocial.Envio.Envelope(Namespace, "ReceberLoteEventos", "loteEventos", lxXML), "ReceberLoteEventosResult", Configuracao.Certificado, 1);
            }
            catch (Exception ex)
            {
                lxErro = ex.Message;
                return "";
            }
        }
    }
}
