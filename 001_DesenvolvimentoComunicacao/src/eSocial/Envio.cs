namespace Desenvolvimento_Comunicacao.eSocial
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;
    /// <summary>
    /// Envio de lotes de eventos ao eSocial (SOAP 1.1).
    /// </summary>
    internal class Envio
    {
        /// <summary>Namespace do serviço de envio de lotes.</summary>
        private const String Namespace = "http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/v1_1_0";

        /// <summary>Envia o lote ao ambiente definido em Configuracao.TP_Webservice.</summary>
        /// <param name="lxXML">XML do lote</param>
        /// <param name="lxEnvelope">Envelope SOAP enviado</param>
        /// <param name="lxErro">Mensagem da falha; vazio quando o envio funcionou</param>
        /// <param name="lnMetodo">1 síncrono; 2 assíncrono</param>
        /// <returns>XML de retorno do envio; vazio em caso de falha</returns>
        public String Lote(String lxXML, out String lxEnvelope, out String lxErro, Int32 lnMetodo)
        {
            lxEnvelope = "";
            lxErro = "";
            try
            {
                lxEnvelope = Envelope(Namespace, "EnviarLoteEventos", "loteEventos", lxXML);
                return Post(Configuracao.URL_Envio[Configuracao.TP_Webservice], Namespace + "/ServicoEnviarLoteEventos/EnviarLoteEventos",
                            lxEnvelope, "EnviarLoteEventosResult", Configuracao.Certificado, lnMetodo);
            }
            catch (Exception ex)
            {
                lxErro = ex.Message;
                return "";
            }
        }

        /// <summary>Monta o envelope SOAP 1.1 com o XML dentro do parâmetro da operação.</summary>
        internal static String Envelope(String lxNamespace, String lxOperacao, String lxParametro, String lxXML)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(lxXML);
            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns=\"" + lxNamespace + "\">"
                 + "<soapenv:Header/><soapenv:Body><ns:" + lxOperacao + "><ns:" + lxParametro + ">" + doc.DocumentElement.OuterXml
                 + "</ns:" + lxParametro + "></ns:" + lxOperacao + "></soapenv:Body></soapenv:Envelope>";
        }

        /// <summary>Faz o POST do envelope, com o certificado do cliente e o proxy da configuração.</summary>
        /// <param name="lnMetodo">1 espera a chamada; 2 faz a chamada assíncrona e espera o seu resultado</param>
        /// <returns>O conteúdo do elemento de resultado da resposta</returns>
        internal static String Post(String lxURL, String lxSoapAction, String lxEnvelope, String lxResultado, X509Certificate2 loCertificado, Int32 lnMetodo)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lxURL);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + lxSoapAction + "\"");
            if (loCertificado != null)
            {
                request.ClientCertificates.Add(loCertificado);
            }
            if (!String.IsNullOrEmpty(Desenvolvimento_Comunicacao.Configuracao.Proxy_IP))
            {
                WebProxy proxy = new WebProxy(Desenvolvimento_Comunicacao.Configuracao.Proxy_IP, Desenvolvimento_Comunicacao.Configuracao.Proxy_Port);
                if (!String.IsNullOrEmpty(Desenvolvimento_Comunicacao.Configuracao.Proxy_User))
                {
                    proxy.Credentials = new NetworkCredential(Desenvolvimento_Comunicacao.Configuracao.Proxy_User, Desenvolvimento_Comunicacao.Configuracao.Proxy_Pass);
                }
                request.Proxy = proxy;
            }

            byte[] corpo = Encoding.UTF8.GetBytes(lxEnvelope);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(corpo, 0, corpo.Length);
            }
            using (WebResponse response = lnMetodo == 1 ? request.GetResponse() : request.GetResponseAsync().GetAwaiter().GetResult())
            {
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(response.GetResponseStream());
                XmlNode resultado = doc.GetElementsByTagName(lxResultado, "*")[0];
                return resultado == null ? "" : resultado.InnerXml;
            }
        }
    }
}
