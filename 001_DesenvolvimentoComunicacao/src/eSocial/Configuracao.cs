namespace Desenvolvimento_Comunicacao.eSocial
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    /// <summary>
    /// A Classe de configuração do eSocial.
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

        /// <summary>Pega ou define os schemas da versão atual do eSocial.</summary>
        public static List<Base.SchemaXML> ListaXSD { get; set; } = new List<Base.SchemaXML>();

        /// <summary>Pega ou define os schemas da versão anterior do eSocial.</summary>
        public static List<Base.SchemaXML> ListaXSDOld { get; set; } = new List<Base.SchemaXML>();

        /// <summary>Endereço do serviço de envio de lotes por ambiente.</summary>
        public static Dictionary<Ws, String> URL_Envio { get; } = new Dictionary<Ws, String>();

        /// <summary>Endereço do serviço de consulta de lotes por ambiente.</summary>
        public static Dictionary<Ws, String> URL_Consulta { get; } = new Dictionary<Ws, String>();

        /// <summary>Método para carregar os schemas e os endereços do eSocial.</summary>
        /// <param name="arquivo">Arquivo de configuração, relativo à pasta atual</param>
        /// <param name="lista">1 ListaXSD; 2 ListaXSDOld</param>
        public static void Carrega(String arquivo, Int32 lista)
        {
            if (!File.Exists(arquivo))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(arquivo);
            if (lista == 1)
            {
                ListaXSD = Base.SchemaXML.Carrega(doc);
            }
            else
            {
                ListaXSDOld = Base.SchemaXML.Carrega(doc);
            }

            foreach (XmlElement it in doc.GetElementsByTagName("WebService"))
            {
                Ws tipo = (Ws)Convert.ToInt32(it.GetAttribute("tipo"));
                URL_Envio[tipo] = it.GetAttribute("envio");
                URL_Consulta[tipo] = it.GetAttribute("consulta");
            }
        }
    }
}
