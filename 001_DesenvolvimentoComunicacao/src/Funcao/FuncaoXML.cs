namespace Desenvolvimento_Comunicacao.Funcao
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    /// <summary>
    /// Funções de consulta ao catálogo de schemas e de tratamento de XML.
    /// </summary>
    internal static class FuncaoXML
    {
        /// <summary>Pesquisa a URI, o XSD e a tag de Id de um evento.</summary>
        /// <param name="lnEvento">Número do evento</param>
        /// <param name="lxUriEvento">URI do evento; vazio quando o evento não existe na lista</param>
        /// <param name="lxFileEvento">Arquivo XSD do evento; vazio quando o evento não existe na lista</param>
        /// <param name="lxTagIDAssinatura">Tag que carrega o Id; vazio quando o evento não existe na lista</param>
        /// <param name="lista">Lista de schemas</param>
        public static void GetURIFileEvento(Int32 lnEvento, out String lxUriEvento, out String lxFileEvento, out String lxTagIDAssinatura, List<Base.SchemaXML> lista)
        {
            Base.SchemaXML loSchema = lista.Find(s => s.Evento == lnEvento);
            lxUriEvento = loSchema?.URI ?? "";
            lxFileEvento = loSchema?.Arquivo ?? "";
            lxTagIDAssinatura = loSchema?.TagID ?? "";
        }

        /// <summary>Pesquisa o número do evento pela sua URI.</summary>
        /// <returns>Número do evento; 0 quando a URI não existe na lista</returns>
        public static Int32 GetEventoURIFile(String lxUriEvento, List<Base.SchemaXML> lista)
        {
            Base.SchemaXML loSchema = lista.Find(s => s.URI == lxUriEvento);
            return loSchema == null ? 0 : loSchema.Evento;
        }

        /// <summary>Compara o Id da tag identificadora do evento nos dois XMLs.</summary>
        /// <returns>True quando os dois XMLs possuem a tag do evento com o mesmo Id</returns>
        public static Boolean ComparaXML(Int32 lnEvento, String lxXML1, String lxXML2, List<Base.SchemaXML> lista)
        {
            String lxUriEvento, lxFileEvento, lxTagID;
            GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagID, lista);
            String lxID1 = LeID(lxXML1, lxTagID);
            return lxID1 != null && lxID1 == LeID(lxXML2, lxTagID);
        }

        /// <summary>Lê o atributo Id (eSocial) ou id (Reinf) da primeira tag informada.</summary>
        /// <returns>O Id; null quando o XML é inválido ou não possui a tag</returns>
        private static String LeID(String lxXML, String lxTagID)
        {
            if (String.IsNullOrEmpty(lxTagID))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(lxXML);
            }
            catch (XmlException)
            {
                return null;
            }
            XmlElement it = doc.GetElementsByTagName(lxTagID)[0] as XmlElement;
            if (it == null)
            {
                return null;
            }
            return it.HasAttribute("Id") ? it.GetAttribute("Id") : it.GetAttribute("id");
        }

        /// <summary>Pesquisa o primeiro elemento com o nome local informado, qualquer que seja o namespace.</summary>
        /// <returns>O próprio pai ou um descendente; null quando não existe</returns>
        public static XElement Elemento(XElement pai, String lxTag)
        {
            return pai?.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == lxTag);
        }

        /// <summary>Texto do primeiro elemento com o nome local informado; vazio quando não existe.</summary>
        public static String Texto(XElement pai, String lxTag)
        {
            return Elemento(pai, lxTag)?.Value.Trim() ?? "";
        }

        /// <summary>Faz a identação do XML.</summary>
        /// <returns>XML identado, com a declaração quando o original a possui</returns>
        public static String IdentaXml(String lxXML)
        {
            XDocument doc = XDocument.Parse(lxXML);
            return (doc.Declaration == null ? "" : doc.Declaration + Environment.NewLine) + doc.ToString();
        }
    }
}
