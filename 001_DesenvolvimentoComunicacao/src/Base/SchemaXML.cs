namespace Desenvolvimento_Comunicacao.Base
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    /// <summary>
    /// Um evento do catálogo de schemas lido dos arquivos de configuração.
    /// </summary>
    internal class SchemaXML
    {
        /// <summary>Pega ou define o número do evento, por exemplo 2200.</summary>
        public Int32 Evento { get; set; }

        /// <summary>Pega ou define o namespace (URI) do evento.</summary>
        public String URI { get; set; }

        /// <summary>Pega ou define o arquivo XSD do evento.</summary>
        public String Arquivo { get; set; }

        /// <summary>Pega ou define a tag que carrega o Id do evento.</summary>
        public String TagID { get; set; }

        /// <summary>Lê os elementos Schema de um arquivo de configuração.</summary>
        /// <returns>Lista com os eventos do arquivo, na ordem em que aparecem.</returns>
        public static List<SchemaXML> Carrega(XmlDocument doc)
        {
            List<SchemaXML> lista = new List<SchemaXML>();
            foreach (XmlElement it in doc.GetElementsByTagName("Schema"))
            {
                lista.Add(new SchemaXML
                {
                    Evento = Convert.ToInt32(it.GetAttribute("evento")),
                    URI = it.GetAttribute("uri"),
                    Arquivo = it.GetAttribute("arquivo"),
                    TagID = it.GetAttribute("tagID")
                });
            }
            return lista;
        }
    }
}
