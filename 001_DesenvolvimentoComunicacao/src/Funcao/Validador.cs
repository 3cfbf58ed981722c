namespace Desenvolvimento_Comunicacao.Funcao
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    /// <summary>
    /// Validação dos XMLs com os schemas dos eventos e com a assinatura digital.
    /// </summary>
    internal class Validador
    {
        /// <summary>Valida o XML com o XSD do evento e, se pedido, a sua assinatura.</summary>
        /// <param name="lxXML">XML do evento</param>
        /// <param name="lnEvento">Número do evento</param>
        /// <param name="lSemMensagem">True não exibe a mensagem de aprovação</param>
        /// <param name="lxRetornos">Erros encontrados, um por linha</param>
        /// <param name="lIgnoraAssinatura">True não verifica a assinatura</param>
        /// <param name="lista">Lista de schemas</param>
        /// <returns>True quando o XML é válido</returns>
        public Boolean ValidacaoXSD(String lxXML, Int32 lnEvento, Boolean lSemMensagem, out String lxRetornos, Boolean lIgnoraAssinatura, List<Base.SchemaXML> lista)
        {
            String lxUriEvento, lxFileEvento, lxTagID;
            FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagID, lista);
            if (String.IsNullOrEmpty(lxFileEvento))
            {
                lxRetornos = String.Format("Evento {0} não encontrado na lista de schemas.", lnEvento);
                return false;
            }

            StringBuilder erros = new StringBuilder();
            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(lxUriEvento, lxFileEvento);
            settings.ValidationEventHandler += (s, e) => erros.AppendLine(e.Message);
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(lxXML), settings))
                {
                    doc.Load(reader);
                }
            }
            catch (XmlException ex)
            {
                lxRetornos = "XML mal formado: " + ex.Message;
                return false;
            }

            if (!lIgnoraAssinatura && erros.Length == 0)
            {
                XmlNodeList assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (assinaturas.Count == 0)
                {
                    erros.AppendLine("XML não assinado.");
                }
                else
                {
                    SignedXml signedXml = new SignedXml(doc);
                    signedXml.LoadXml((XmlElement)assinaturas[0]);
                    if (!signedXml.CheckSignature())
                    {
                        erros.AppendLine("Assinatura digital inválida.");
                    }
                }
            }

            lxRetornos = erros.ToString();
            if (erros.Length > 0)
            {
                return false;
            }
            if (!lSemMensagem)
            {
                System.Windows.Forms.MessageBox.Show("XML aprovado na validação.", "Dratetec Sistemas");
            }
            return true;
        }
    }
}
