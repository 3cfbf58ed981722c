namespace Desenvolvimento_Comunicacao.Funcao
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    /// <summary>
    /// Assinatura digital dos eventos.
    /// </summary>
    internal class Assinatura
    {
        /// <summary>Assina o XML com RSA-SHA256 (assinatura envelopada).</summary>
        /// <param name="lnEvento">Número do evento</param>
        /// <param name="lxXML">XML a assinar</param>
        /// <param name="lxRaiz">Elemento que recebe a assinatura: eSocial ou Reinf</param>
        /// <param name="lxTagID">Tag do evento dentro da raiz</param>
        /// <param name="loCertificado">Certificado com a chave privada</param>
        /// <param name="lxReferencia">URI da referência: vazio (eSocial) ou "#id" (Reinf)</param>
        /// <returns>XML assinado; vazio quando não for possível assinar</returns>
        public String AssinarSHA256(Int32 lnEvento, String lxXML, String lxRaiz, String lxTagID, X509Certificate2 loCertificado, String lxReferencia)
        {
            try
            {
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(lxXML);
                XmlElement raiz = null;
                foreach (XmlElement it in doc.GetElementsByTagName(lxRaiz))
                {
                    if (it.GetElementsByTagName(lxTagID).Count > 0)
                    {
                        raiz = it;
                        break;
                    }
                }
                RSA chave = loCertificado.GetRSAPrivateKey();
                if (raiz == null || chave == null)
                {
                    return "";
                }

                SignedXml signedXml = new SignedXml(doc) { SigningKey = chave };
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                Reference reference = new Reference(lxReferencia) { DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256" };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(loCertificado));
                signedXml.KeyInfo = keyInfo;
                signedXml.ComputeSignature();

                raiz.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
                return doc.OuterXml;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
