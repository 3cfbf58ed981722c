namespace Desenvolvimento_Comunicacao.eSocial
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Desenvolvimento_Comunicacao.Funcao;
    /// <summary>
    /// Leitura dos retornos do eSocial.
    /// </summary>
    internal class Retorno
    {
        /// <summary>Código da resposta da recepção do lote.</summary>
        public String lxRecepcaoCDResposta = "";
        /// <summary>Descrição da resposta da recepção do lote.</summary>
        public String lxRecepcaodescResposta = "";
        /// <summary>Versão do aplicativo de recepção.</summary>
        public String lxRecepcaoAPP = "";
        /// <summary>Data e hora da recepção.</summary>
        public String lxRecepcaoDateTime = "";
        /// <summary>Protocolo de envio do lote.</summary>
        public String lxRecepcaoProtocolo = "";
        /// <summary>Código da resposta do processamento.</summary>
        public String lxProcessamentoCDResposta = "";
        /// <summary>Descrição da resposta do processamento.</summary>
        public String lxProcessamentodescResposta = "";
        /// <summary>Versão do aplicativo de processamento.</summary>
        public String lxProcessamentoAPP = "";
        /// <summary>Data e hora do processamento.</summary>
        public String lxProcessamentoDateTime = "";
        /// <summary>Número do recibo do evento.</summary>
        public String lxProcessamentoRecibo = "";
        /// <summary>Hash do evento.</summary>
        public String lxProcessamentoHASH = "";
        /// <summary>Ocorrências do retorno.</summary>
        public List<Base.Ocorrencia> lstOcorrencia = new List<Base.Ocorrencia>();

        /// <summary>Lê o retorno do envio do lote.</summary>
        public void RecepcaoEvento(String lxXML)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            XElement status = FuncaoXML.Elemento(raiz, "status");
            lxRecepcaoCDResposta = FuncaoXML.Texto(status, "cdResposta");
            lxRecepcaodescResposta = FuncaoXML.Texto(status, "descResposta");
            XElement dados = FuncaoXML.Elemento(raiz, "dadosRecepcaoLote");
            lxRecepcaoAPP = FuncaoXML.Texto(dados, "versaoAplicativoRecepcao");
            lxRecepcaoDateTime = FuncaoXML.Texto(dados, "dhRecepcao");
            lxRecepcaoProtocolo = FuncaoXML.Texto(dados, "protocoloEnvio");
            LeOcorrencias(raiz);
        }

        /// <summary>Lê o retorno do processamento de um evento; sem evento processado, o status do lote.</summary>
        public void ProcessamentoLote(String lxXML)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            XElement processamento = FuncaoXML.Elemento(raiz, "processamento") ?? FuncaoXML.Elemento(raiz, "status");
            lxProcessamentoCDResposta = FuncaoXML.Texto(processamento, "cdResposta");
            lxProcessamentodescResposta = FuncaoXML.Texto(processamento, "descResposta");
            lxProcessamentoAPP = FuncaoXML.Texto(processamento, "versaoAppProcessamento");
            lxProcessamentoDateTime = FuncaoXML.Texto(processamento, "dhProcessamento");
            XElement recibo = FuncaoXML.Elemento(raiz, "recibo");
            lxProcessamentoRecibo = FuncaoXML.Texto(recibo, "nrRecibo");
            lxProcessamentoHASH = FuncaoXML.Texto(recibo, "hash");
            LeOcorrencias(raiz);
        }

        /// <summary>Totalizador S-5001.</summary>
        public void Processamento5001(String lxXML, out String lxCPF, out String lxInfoCpCalc, out String lxIdeEstabLot, out String lxCalcTerc)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            lxCPF = Linhas(raiz, "cpfTrab");
            lxInfoCpCalc = Linhas(raiz, "infoCpCalc");
            lxIdeEstabLot = Linhas(raiz, "ideEstabLot");
            lxCalcTerc = Linhas(raiz, "calcTerc");
        }

        /// <summary>Totalizador S-5002 do leiaute 2.05.</summary>
        public void Processamento5002_2_5(String lxXML, out String lxCPF, out String lxBasesIrrf, out String lxIrrf, out String lxInfoDep)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            lxCPF = Linhas(raiz, "cpfTrab");
            lxBasesIrrf = Linhas(raiz, "basesIrrf");
            lxIrrf = Linhas(raiz, "irrf");
            lxInfoDep = Linhas(raiz, "infoDep");
        }

        /// <summary>Totalizador S-5002 do leiaute S-1.0.</summary>
        public void Processamento5002_VS1_0(String lxXML, out String lxCPF, out String lxInfoIR)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            lxCPF = Linhas(raiz, "cpfBenef");
            lxInfoIR = Linhas(raiz, "infoIR");
        }

        /// <summary>Totalizador S-5003 do leiaute 2.05.</summary>
        public void Processamento5003_2_5(String lxXML, out String lxCPF, out String lxBasePerApur, out String lxBasePerAntE, out String lxDpsPerApur, out String lxDpsPerAntE)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            lxCPF = Linhas(raiz, "cpfTrab");
            lxBasePerApur = Linhas(raiz, "basePerApur");
            lxBasePerAntE = Linhas(raiz, "basePerAntE");
            lxDpsPerApur = Linhas(raiz, "dpsPerApur");
            lxDpsPerAntE = Linhas(raiz, "dpsPerAntE");
        }

        /// <summary>Totalizador S-5003 do leiaute S-1.0.</summary>
        public void Processamento5003_VS1_0(String lxXML, out String lxCPF, out String lxBasePerApur, out String lxBasePerAntE)
        {
            XElement raiz = XDocument.Parse(lxXML).Root;
            lxCPF = Linhas(raiz, "cpfTrab");
            lxBasePerApur = Linhas(raiz, "basePerApur");
            lxBasePerAntE = Linhas(raiz, "basePerAntE");
        }

        /// <summary>Uma linha por elemento com o nome local informado: os textos dos seus elementos
        /// sem filhos separados por pipe, cada linha terminada em "\n".</summary>
        private static String Linhas(XElement raiz, String lxTag)
        {
            return String.Concat(raiz.DescendantsAndSelf().Where(e => e.Name.LocalName == lxTag)
                .Select(e => String.Join("|", e.DescendantsAndSelf().Where(f => !f.HasElements).Select(f => f.Value.Trim())) + "\n"));
        }

        /// <summary>Lê cada ocorrência do retorno.</summary>
        private void LeOcorrencias(XElement raiz)
        {
            foreach (XElement it in raiz.Descendants().Where(e => e.Name.LocalName == "ocorrencia"))
            {
                Int32 codigo, tipo;
                Int32.TryParse(FuncaoXML.Texto(it, "codigo"), out codigo);
                Int32.TryParse(FuncaoXML.Texto(it, "tipo"), out tipo);
                lstOcorrencia.Add(new Base.Ocorrencia
                {
                    codigo = codigo,
                    tipo = tipo,
                    descricao = FuncaoXML.Texto(it, "descricao"),
                    localizacao = FuncaoXML.Texto(it, "localizacao")
                });
            }
        }
    }
}
