namespace Desenvolvimento_Comunicacao.eSocial
{
    using System;
    /// <summary>
    /// Consulta do processamento de lotes do eSocial (SOAP 1.1).
    /// </summary>
    internal class Consulta
    {
        /// <summary>Namespace do serviço de consulta de lotes.</summary>
        private const String Namespace = "http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/consulta/retornoProcessamento/v1_1_0";

        /// <summary>Consulta o lote no ambiente definido em Configuracao.TP_Webservice.</summary>
        /// <param name="lxProtocolo">Protocolo de envio do lote</param>
        /// <param name="lnMetodo">1 síncrono; 2 assíncrono</param>
        /// <returns>XML de retorno do processamento; vazio em caso de falha</returns>
        public String Lote(String lxProtocolo, Int32 lnMetodo)
        {
            String lxConsulta = "<eSocial xmlns=\"http://www.esocial.gov.br/schema/lote/eventos/envio/consulta/retornoProcessamento/v1_0_0\">"
                              + "<consultaLoteEventos><protocoloEnvio>" + lxProtocolo + "</protocoloEnvio></consultaLoteEventos></eSocial>";
            try
            {
                return Envio.Post(Configuracao.URL_Consulta[Configuracao.TP_Webservice], Namespace + "/ServicoConsultarLoteEventos/ConsultarLoteEventos",
                                  Envio.Envelope(Namespace, "ConsultarLoteEventos", "consulta", lxConsulta), "ConsultarLoteEventosResult", Configuracao.Certificado, lnMetodo);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
