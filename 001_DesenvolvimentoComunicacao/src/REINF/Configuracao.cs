namespace Desenvolvimento_Comunicacao.REINF
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    /// <summary>
    /// A Classe de configuração da EFD-Reinf.
    /// </summary>
    internal static class Configuracao
    {
        /// <summary>Ambiente do WebService</summary>
        public enum Ws
        {
            /// <summary>Produção</summary>
            [Description("1 Produção")]
            ValidacaoProdução = 1,
            /// <summary>Produção restrita</summary>
            [Description("2 Produção restrita")]
            ProducaoRestrita = 2,
            /// <summary>Homologação</summary>
            [Description("3 Homologação")]
            Homologacao = 3
        }

        /// <summary>Pega ou define o ambiente do WebService em uso.</summary>
        public static Ws TP_Webservice { get; set; } = Ws.ProducaoRestrita;

        /// <summary>Pega ou define o certificado digital usado na assinatura e no envio.</summary>
        public static X509Certificate2 Certificado { get; set; }

        /// <summary>Pega ou define os schemas da Reinf.</summary>
        public static List<Base.SchemaXML> ListaXSD { get; set; } = new List<Base.SchemaXML>();

        /// <summary>Endereço do serviço de recepção de lotes por ambiente.</summary>
        public static Dictionary<Ws, String> URL_Envio { get; } = new Dictionary<Ws, String>();

        /// <summary>Método para carregar os schemas e os endereços do arquivo REINF.xml.</summary>
        public static void Carrega()
        {
            if (!File.Exists(@"REINF.xml"))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(@"REINF.xml");
            ListaXSD = Base.SchemaXML.Carrega(doc);

            foreach (XmlElement it in doc.GetElementsByTagName("WebService"))
            {
                URL_Envio[(Ws)Convert.ToInt32(it.GetAttribute("tipo"))] = it.GetAttribute("envio");
            }
        }
    }
}
