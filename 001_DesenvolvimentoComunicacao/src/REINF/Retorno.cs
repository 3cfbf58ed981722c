namespace Desenvolvimento_Comunicacao.REINF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Desenvolvimento_Comunicacao.Funcao;
    /// <summary>
    /// Leitura dos retornos da EFD-Reinf.
    /// </summary>
    internal class Retorno
    {
        /// <summary>Código do status do lote.</summary>
        public String lxRecepcaocdStatus = "";
        /// <summary>Descrição do status do lote.</summary>
        public String lxRecepcaodescRetorno = "";
        /// <summary>Id do evento enviado.</summary>
        public String lxIDEvento = "";
        /// <summary>Id do evento de retorno (evtTotal).</summary>
        public String lxIDRetorno = "";
        /// <summary>Data e hora do processamento.</summary>
        public String lxdhProcessamento = "";
        /// <summary>Hash do evento.</summary>
        public String lxhash = "";
        /// <summary>Número do recibo.</summary>
        public String lxRecibo = "";
        /// <summary>Ocorrências do retorno.</summary>
        public List<Base.OcorrenciaReinf> lstOcorrencia = new List<Base.OcorrenciaReinf>();

        /// <summary>Lê o retorno da recepção do lote.</summary>
        public void RetornoRecepcao(String lxXML)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            XElement status = FuncaoXML.Elemento(raiz, "status");
            lxRecepcaocdStatus = FuncaoXML.Texto(status, "cdStatus");
            lxRecepcaodescRetorno = FuncaoXML.Texto(status, "descRetorno");
            lxIDEvento = (String)FuncaoXML.Elemento(raiz, "evento")?.Attribute("id") ?? "";
            lxIDRetorno = (String)FuncaoXML.Elemento(raiz, "evtTotal")?.Attribute("id") ?? "";
            lxdhProcessamento = FuncaoXML.Texto(raiz, "dhProcess");
            lxhash = FuncaoXML.Texto(raiz, "hash");
            lxRecibo = FuncaoXML.Texto(raiz, "nrRecArqBase");

            foreach (XElement it in raiz.Descendants().Where(e => e.Name.LocalName == "regOcorrs"))
            {
                Int32 tipo;
                Int32.TryParse(FuncaoXML.Texto(it, "tpOcorr"), out tipo);
                lstOcorrencia.Add(new Base.OcorrenciaReinf
                {
                    codigo = FuncaoXML.Texto(it, "codResp"),
                    tipo = tipo,
                    descricao = FuncaoXML.Texto(it, "dscResp"),
                    localizacao = FuncaoXML.Texto(it, "localErroAviso")
                });
            }
        }
    }
}
