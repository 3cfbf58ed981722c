using Desenvolvimento_Comunicacao.Funcao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Configuracao = Desenvolvimento_Comunicacao.Configuracao;

namespace Desenvolvimento_Comunicacao
{
    /// <summary>
    /// Sistema de comunicação do eSocial.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("DratetecComunicacao.Principal")]        
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class Principal
    {
        /// <summary>Trecho do namespace que identifica a versão anterior do eSocial.</summary>
        private string lxVersaoAnterioreSocial = "/v_S_01_02_00";

        /// <summary>
        /// Construtor do Sistema de comunicação.
        /// </summary>
        public Principal()
        {
            // COM callers can only use this parameterless constructor, so every settings source is
            // loaded here. Each new instance reloads them and overwrites the shared static values
            // set by earlier instances.
            Configuracao.Carrega();
            eSocial.Configuracao.Carrega("eSocial.xml", 1);
            eSocial.Configuracao.Carrega("eSocialOld.xml", 2);
            REINF.Configuracao.Carrega();
        }

        /// <summary>
        /// Testa se o componente está rodando, ele exibe uma mensagem confirmando se a dll foi instanciada 
        /// com sucesso.
        /// </summary>
        public void Teste()
        {
            MessageBox.Show("Se está mensagem foi exibida sua dll foi instanciada com sucesso..", "Dratetec Sistemas");
        }

        /// <summary>
        /// Método que exibe uma mensagem com as informações do desenvolvedor.
        /// </summary>
        public void Sobre()
        {
            MessageBox.Show("Obrigado por usar.\r\nDratetec Sistemas.\r\nDll desenvolvida por Dossiê Sistemas.", "Gardevan says:");
        }

        /// <summary>Define o WebService desejado.</summary>
        /// <param name="TpWebservice">Tipo do Webservice</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        public void DefineWS(short TpWebservice, int lnTipo)
        {
            // Any lnTipo other than 1 is treated as REINF, here and in every other method that
            // takes lnTipo.
            if (lnTipo == 1)
            {
                // The short code is compared with the enum's underlying number. A code matching
                // neither Homologacao nor ValidacaoProdução selects ProducaoRestrita.
                if (TpWebservice == Convert.ToInt32(eSocial.Configuracao.Ws.Homologacao))
                {
                    eSocial.Configuracao.TP_Webservice = eSocial.Configuracao.Ws.Homologacao;
                    return;
                }
                if (TpWebservice == Convert.ToInt32(eSocial.Configuracao.Ws.ValidacaoProdução))
                {
                    eSocial.Configuracao.TP_Webservice = eSocial.Configuracao.Ws.ValidacaoProdução;
                    return;
                }

                eSocial.Configuracao.TP_Webservice = eSocial.Configuracao.Ws.ProducaoRestrita;
                return;
            }
            else
            {
                if (TpWebservice == Convert.ToInt32(REINF.Configuracao.Ws.Homologacao))
                {
                    REINF.Configuracao.TP_Webservice = REINF.Configuracao.Ws.Homologacao;
                    return;
                }
                if (TpWebservice == Convert.ToInt32(REINF.Configuracao.Ws.ValidacaoProdução))
                {
                    REINF.Configuracao.TP_Webservice = REINF.Configuracao.Ws.ValidacaoProdução;
                    return;
                }
                
                REINF.Configuracao.TP_Webservice = REINF.Configuracao.Ws.ProducaoRestrita;
            }
        }

        /// <summary>Faz a leitura dos certificados cadastrados na máquina atual.</summary>
        /// <param name="Certificado">Certificado Digital</param>
        /// <param name="Mensagem">Mensagem de validação do certificado</param>
        public void PegaNomeCertificado(out string Certificado, out string Mensagem)
        {
            Certificado = "";
            Mensagem = "";

            CertificadoDigital loCertificadoDigital = new CertificadoDigital();
            if (!loCertificadoDigital.SelecionarCertificado())
            {
                Mensagem = "Nenhum certificado válido foi selecionado para sequência da operação.";
                return;
            }

            // Only the eSocial certificate is set here. A failed selection returns before this
            // line and leaves the stored certificate untouched.
            eSocial.Configuracao.Certificado = loCertificadoDigital.oCertificado;

            Certificado = loCertificadoDigital.sSubject;
        }

        /// <summary>Valida o XML recebido com o xsd do respectivo evento, ele também faz algumas outras validações netes método, 
        /// a assinatura é uma delas.</summary>
        /// <param name="NumeroEvento">Número do Evento</param>
        /// <param name="lxXML">XML Evento</param>
        /// <param name="lSemMensagem">Caso seu retorno for true ele não exibe a mensagem de aprovação do XML</param>
        /// <param name="lxRetornos">Retorno dos erros de validação do XML</param>
        /// <param name="lIgnoraAssinatura">Ignora assinatura do XML</param>
        /// <param name="lnTipo">1 eSocial;2 Reinf</param>
        /// <returns>Resultado da comparação no boolean</returns>
        public bool ValidaXML(int NumeroEvento, string lxXML, Boolean lSemMensagem, out string lxRetornos, bool lIgnoraAssinatura, int lnTipo)
        {
            Validador loValidador = new Validador();
            if (lnTipo == 1)
            {
                // The layout is chosen by a plain substring search for the previous-version
                // fragment anywhere in the text. The same text inside element content also selects
                // the old schema list. AssinaXML, GetCodigo and getID use the same test.
                if (lxXML.Contains(lxVersaoAnterioreSocial))
                {
                    return loValidador.ValidacaoXSD(lxXML, NumeroEvento, lSemMensagem, out lxRetornos, lIgnoraAssinatura, eSocial.Configuracao.ListaXSDOld);
                }
                else
                {
                    return loValidador.ValidacaoXSD(lxXML, NumeroEvento, lSemMensagem, out lxRetornos, lIgnoraAssinatura, eSocial.Configuracao.ListaXSD);
                }
            }
            else
            {
                return loValidador.ValidacaoXSD(lxXML, NumeroEvento, lSemMensagem, out lxRetornos, lIgnoraAssinatura, REINF.Configuracao.ListaXSD);
            }
        }

        /// <summary>Pesquisa a URI do evento atual </summary>
        /// <param name="lnEvento">Número do Evento</param>
        /// <param name="lxUriEvento">URI do Evento</param>
        /// <param name="lxFileEvento">Layout do Evento</param>
        /// <param name="lxTagIDAssinatura">TAG de assinatura do evento</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <param name="lVersaoAtual">Versão do eSocial S_01_03_00 // S_01_02_00</param>
        public void GetURIFileEvento(int lnEvento, out string lxUriEvento, out string lxFileEvento, out string lxTagIDAssinatura, int lnTipo, bool lVersaoAtual)
        {
            // lVersaoAtual chooses the schema list explicitly here, unlike ValidaXML and
            // AssinaXML, which detect the version from the XML text.
            if (lnTipo == 1)
            {
                if (lVersaoAtual)
                {
                    FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, eSocial.Configuracao.ListaXSD);
                }
                else
                {
                    FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, eSocial.Configuracao.ListaXSDOld);
                }
            }
            else
            {
                FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, REINF.Configuracao.ListaXSD);
            }
        }

        /// <summary>Compara as tags identificadoras dos dois XMLs, elas devem ser iguais na 
        /// contrução do xml caso contrário seu retorno é falso.</summary>
        /// <param name="lnEvento">Número do Evento</param>
        /// <param name="lxXML1">XML 1</param>
        /// <param name="lxXML2">XML 2</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <param name="lVersaoAtual">Versão do eSocial S_01_03_00 // S_01_02_00</param>
        /// <returns>Boolean do resultado</returns>
        public bool ComparaXML(int lnEvento, string lxXML1, string lxXML2, int lnTipo, Boolean lVersaoAtual)
        {
            if (lnTipo == 1)
            {
                if (lVersaoAtual)
                {
                    return FuncaoXML.ComparaXML(lnEvento, lxXML1, lxXML2, eSocial.Configuracao.ListaXSD);
                }
                else
                {
                    return FuncaoXML.ComparaXML(lnEvento, lxXML1, lxXML2, eSocial.Configuracao.ListaXSDOld);
                }
            }
            else
            {
                return FuncaoXML.ComparaXML(lnEvento, lxXML1, lxXML2, REINF.Configuracao.ListaXSD);
            }
        }

        /// <summary>Pega o número do Evento através de sua URI</summary>
        /// <param name="lnEvento">Evento</param>
        /// <param name="lxUriEvento">URI</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <param name="lVersaoAtual">Versão do eSocial S_01_03_00 // S_01_02_00</param>
        public void GetEventoURIFile(out int lnEvento, string lxUriEvento, int lnTipo, Boolean lVersaoAtual)
        {
            if (lnTipo == 1)
            {
                if (lVersaoAtual)
                {
                    lnEvento = FuncaoXML.GetEventoURIFile(lxUriEvento, eSocial.Configuracao.ListaXSD);
                }
                else
                {
                    lnEvento = FuncaoXML.GetEventoURIFile(lxUriEvento, eSocial.Configuracao.ListaXSDOld);
                }
            }
            else
            {
                lnEvento = FuncaoXML.GetEventoURIFile(lxUriEvento, REINF.Configuracao.ListaXSD);
            }
        }

        /// <summary>Assina o XML.</summary>
        /// <param name="lnEvento">O número do evento precisa assinado</param>
        /// <param name="lcXml">XML que precisa ser assinado</param>
        /// <param name="lcXmlAssinado">XML após ser assinado. Caso não seja possivel assinar o XML retorna vazio.</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        public void AssinaXML(int lnEvento, string lcXml, out string lcXmlAssinado, int lnTipo)
        {
            lcXmlAssinado = "";
            if (lnTipo == 1)
            {
                // With no stored certificate, the selection dialog is shown once. If the
                // certificate is still null afterwards, signing is skipped and lcXmlAssinado stays
                // "".
                if (eSocial.Configuracao.Certificado == null)
                {
                    CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                    loCertificadoDigital.SelecionarCertificado();
                    eSocial.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }

                if (eSocial.Configuracao.Certificado != null)
                {
                    Assinatura loAss = new Assinatura();
                    string lxUriEvento, lxFileEvento, lxTagIDAssinatura;
                    if (lcXml.Contains(lxVersaoAnterioreSocial))
                    {
                        FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, eSocial.Configuracao.ListaXSDOld);
                    }
                    else
                    {
                        FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, eSocial.Configuracao.ListaXSD);
                    }
                    // eSocial is signed with an empty reference ID. REINF instead passes "#"
                    // followed by the event's id attribute.
                    lcXmlAssinado = loAss.AssinarSHA256(lnEvento, lcXml, "eSocial", lxTagIDAssinatura, eSocial.Configuracao.Certificado, "");
                }
            }
            else
            {
                // The ID is read before any certificate check, so malformed XML throws here even
                // when no certificate is available. An event with no id attribute gives a
                // reference of just "#".
                string lxID = "#" + this.getID(lnEvento, lcXml, 2);
                if (REINF.Configuracao.Certificado == null)
                {
                    CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                    loCertificadoDigital.SelecionarCertificado();
                    REINF.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }

                if (REINF.Configuracao.Certificado != null)
                {
                    Assinatura loAss = new Assinatura();
                    string lxUriEvento, lxFileEvento, lxTagIDAssinatura;
                    FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, REINF.Configuracao.ListaXSD);
                    lcXmlAssinado = loAss.AssinarSHA256(lnEvento, lcXml, "Reinf", lxTagIDAssinatura, REINF.Configuracao.Certificado, lxID);
                }
            }
        }

        /// <summary>Faz a tradução do retorno do envio do evento.</summary>
        /// <param name="lxXMLRetorno">XML retorno</param>
        /// <param name="lxRecepcaoCDResposta">Código retorno</param>
        /// <param name="lxRecepcaodescResposta">Mensagem retorno</param>
        /// <param name="lxRecepcaoAPP">APP</param>
        /// <param name="lxRecepcaoDateTime">Data e hora do retorno</param>
        /// <param name="lxRecepcaoProtocolo">Protocolo do retorno</param>
        /// <param name="lxRetornoOcorrencia">Ocorrência</param>
        public void RetornoEnvioEvento(string lxXMLRetorno, out string lxRecepcaoCDResposta, out string lxRecepcaodescResposta
                                , out string lxRecepcaoAPP, out string lxRecepcaoDateTime, out string lxRecepcaoProtocolo
                                , out string lxRetornoOcorrencia)
        {
            eSocial.Retorno loRetorno = new eSocial.Retorno();
            loRetorno.RecepcaoEvento(lxXMLRetorno);

            lxRecepcaoCDResposta = loRetorno.lxRecepcaoCDResposta;
            lxRecepcaodescResposta = loRetorno.lxRecepcaodescResposta;
            lxRecepcaoAPP = loRetorno.lxRecepcaoAPP;
            lxRecepcaoDateTime = loRetorno.lxRecepcaoDateTime;
            lxRecepcaoProtocolo = loRetorno.lxRecepcaoProtocolo;
            lxRetornoOcorrencia = "";
            // Each occurrence becomes "codigo|descricao|tipo|localizacao" followed by "\n". Two
            // occurrences give two lines, the last one also newline-terminated, and an empty list
            // gives "".
            foreach (Base.Ocorrencia i in loRetorno.lstOcorrencia)
            {
                lxRetornoOcorrencia += i.codigo.ToString().Trim() + "|" + i.descricao.Trim() + "|" + i.tipo.ToString().Trim() + "|" + i.localizacao.Trim() + "\n";
            }
        }

        /// <summary>Faz a tradução do retorno do envio do evento para a Reinf.</summary>
        /// <param name="lxXMLRetorno">XML retorno</param>
        /// <param name="lxRecepcaoCDResposta">Código retorno</param>
        /// <param name="lxRecepcaodescResposta">Mensagem retorno</param>
        /// <param name="lxHash">HASH de assinatura</param>
        /// <param name="lxRecepcaoDateTime">Data e hora do retorno</param>
        /// <param name="lxRetornoOcorrencia">Ocorrência</param>
        /// <param name="lxIDRetorno">ID do retorno</param>
        /// <param name="lxIDEvento">ID evento processado</param>
        /// <param name="lxRecibo">Número do recibo</param>
        public void RetornoReinf(string lxXMLRetorno, out string lxRecepcaoCDResposta, out string lxRecepcaodescResposta
                                , out string lxHash, out string lxRecepcaoDateTime
                                , out string lxRetornoOcorrencia, out string lxIDRetorno, out string lxIDEvento, out string lxRecibo)
        {
            lxRecepcaoCDResposta = "";
            lxRecepcaodescResposta = "";
            lxRecepcaoDateTime = "";
            // Starts as "" because the loop below appends with +=.
            lxRetornoOcorrencia = "";
            lxRecibo = "";
            lxHash = "";
            lxIDRetorno = "";
            lxIDEvento = "";
            REINF.Retorno loRetorno = new REINF.Retorno();
            loRetorno.RetornoRecepcao(lxXMLRetorno);

            lxRecepcaoDateTime = loRetorno.lxdhProcessamento;
            lxRecepcaodescResposta = loRetorno.lxRecepcaodescRetorno;
            lxRecepcaoCDResposta = loRetorno.lxRecepcaocdStatus;
            lxHash = loRetorno.lxhash;
            lxIDRetorno = loRetorno.lxIDRetorno;
            lxIDEvento = loRetorno.lxIDEvento;
            lxRecibo = loRetorno.lxRecibo;

            // Uses the same line format as RetornoEnvioEvento, built from the REINF occurrence
            // list.
            foreach (Base.OcorrenciaReinf i in loRetorno.lstOcorrencia)
            {
                lxRetornoOcorrencia += i.codigo.ToString().Trim() + "|" + i.descricao.Trim() + "|" + i.tipo.ToString().Trim() + "|" + i.localizacao.Trim() + "\n";
            }
        }

        /// <summary>Faz a tradução do retorno do processamento dos eventos dentro do lote.</summary>
        /// <param name="lxXMLRetorno">XML retorno</param>
        /// <param name="lxProcessamentoCDResposta">Código retorno</param>
        /// <param name="lxProcessamentodescResposta">Mensagem retorno</param>
        /// <param name="lxProcessamentoAPP">APP</param>
        /// <param name="lxProcessamentoDateTime">Data e hora do retorno</param>
        /// <param name="lxRetornoOcorrencia">Ocorrência</param>
        /// <param name="lxProcessamentoRecibo">Recibo para consulta posterior do processamento</param>
        /// <param name="lxProcessamentoHASH">Número de HASH</param>
        public void RetornoProcessamento(string lxXMLRetorno, out string lxProcessamentoCDResposta, out string lxProcessamentodescResposta
                                , out string lxProcessamentoAPP, out string lxProcessamentoDateTime
                                , out string lxRetornoOcorrencia, out string lxProcessamentoRecibo, out string lxProcessamentoHASH)
        {
            eSocial.Retorno loRetorno = new eSocial.Retorno();
            loRetorno.ProcessamentoLote(lxXMLRetorno);

            lxProcessamentoCDResposta = loRetorno.lxProcessamentoCDResposta;
            lxProcessamentodescResposta = loRetorno.lxProcessamentodescResposta;
            lxProcessamentoAPP = loRetorno.lxProcessamentoAPP;
            lxProcessamentoDateTime = loRetorno.lxProcessamentoDateTime;
            lxRetornoOcorrencia = "";
            lxProcessamentoRecibo = loRetorno.lxProcessamentoRecibo;
            lxProcessamentoHASH = loRetorno.lxProcessamentoHASH;
            // Uses the same pipe-separated, newline-terminated lines as RetornoEnvioEvento.
            foreach (Base.Ocorrencia i in loRetorno.lstOcorrencia)
            {
                lxRetornoOcorrencia += i.codigo.ToString().Trim() + "|" + i.descricao.Trim() + "|" + i.tipo.ToString().Trim() + "|" + i.localizacao.Trim() + "\n";
            }
        }

        /// <summary>Monta os totalizadores do eSocial.</summary>
        /// <param name="lnEvento">Número do evento</param>
        /// <param name="lxXMLRetorno">XML</param>
        /// <param name="lxCPF">CPF do funcionário</param>
        /// <param name="lxInfoCpCalc">INSS Patronal</param>
        /// <param name="lxIdeEstabelecimento">Valor total do INSS</param>
        /// <param name="lxInfoIRRF">IRRF</param>
        /// <param name="lxirrf">Valor IRRF</param>
        /// <param name="lxDep">Dependentes</param>
        /// <param name="lxInfoCpCalcTerc">INSS de terceiros</param>
        /// <param name="lxVersaoeSocial">Versão eSocial</param>
        public void RetornoProcessamentoTotalizador(int lnEvento, string lxXMLRetorno, out string lxCPF
                                                        , out string lxInfoCpCalc, out string lxIdeEstabelecimento, out string lxInfoIRRF
                                                        , out string lxirrf, out string lxDep, out string lxInfoCpCalcTerc, string lxVersaoeSocial)
        {
            lxInfoIRRF = "";
            lxCPF = "";
            lxInfoCpCalc = "";
            lxIdeEstabelecimento = "";
            lxirrf = "";
            lxDep = "";
            lxInfoCpCalcTerc = "";
            eSocial.Retorno loRetorno = new eSocial.Retorno();
            // Only totalizers 5001 and 5002 are read; any other event number returns every output
            // as "".
            switch (lnEvento)
            {
                case 5001:
                    // 5001 fills only the CPF and contribution outputs; the IRRF outputs stay "".
                    loRetorno.Processamento5001(lxXMLRetorno, out lxCPF, out lxInfoCpCalc, out lxIdeEstabelecimento, out lxInfoCpCalcTerc);
                    break;
                case 5002:
                    // This is an exact match on "v2.05.00". Any other text, including null, uses
                    // the S-1.0 layout, which leaves lxirrf and lxDep as "".
                    if (lxVersaoeSocial == "v2.05.00")
                    {
                        loRetorno.Processamento5002_2_5(lxXMLRetorno, out lxCPF, out lxInfoIRRF, out lxirrf, out lxDep);
                    }
                    else
                    {
                        loRetorno.Processamento5002_VS1_0(lxXMLRetorno, out lxCPF, out lxInfoIRRF);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>Monta os totalizadores de FGTS do eSocial.</summary>
        /// <param name="lxXMLRetorno">XML</param>
        /// <param name="lxCPF">CPF do funcionário</param>
        /// <param name="lxBaseFGTS">Tag baseFGTS</param>
        /// <param name="lxBaseFGTSAnt">Tag baseFGTSAnt</param>
        /// <param name="lxDescontoFGTS">Tag descontoFGTS</param>
        /// <param name="lxDescontoFGTSAnt">Tag descontoFGTSAnt</param>
        /// <param name="lxVersaoeSocial">Versão do eSocial</param>
        public void RetornoProcessamentoTotalizadorFGTS(string lxXMLRetorno, out string lxCPF
                                                        , out string lxBaseFGTS, out string lxBaseFGTSAnt
                                                        , out string lxDescontoFGTS, out string lxDescontoFGTSAnt
                                                        , string lxVersaoeSocial)
        {
            lxCPF = "";
            lxBaseFGTS = "";
            lxBaseFGTSAnt = "";
            lxDescontoFGTS = "";
            lxDescontoFGTSAnt = "";
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws XmlException here, before any field is read.
            doc.LoadXml(lxXMLRetorno);
            eSocial.Retorno loRetorno = new eSocial.Retorno();
            // Unknown version strings fall back to the 2.05 layout. "vs1.00" leaves both desconto
            // outputs as "".
            switch (lxVersaoeSocial)
            {
                case "v2.05.00":
                    loRetorno.Processamento5003_2_5(lxXMLRetorno, out lxCPF, out lxBaseFGTS, out lxBaseFGTSAnt, out lxDescontoFGTS, out lxDescontoFGTSAnt);
                    break;
                case "vs1.00":
                    loRetorno.Processamento5003_VS1_0(lxXMLRetorno, out lxCPF, out lxBaseFGTS, out lxBaseFGTSAnt);
                    break;
                default:
                    loRetorno.Processamento5003_2_5(lxXMLRetorno, out lxCPF, out lxBaseFGTS, out lxBaseFGTSAnt, out lxDescontoFGTS, out lxDescontoFGTSAnt);
                    break;
            }
        }

        /// <summary>Remove os namespaces envolvidos no XML</summary>
        /// <param name="xmlDocument">XML de entrada</param>
        /// <returns>XML sem os namespaces</returns>
        public static string RemoveAllNamespaces(string xmlDocument)
        {
            // XElement.Parse needs a single root element, so a fragment with several top-level
            // elements throws. Reloading through XmlDocument drops the indentation
            // XElement.ToString adds, so the result comes back on one line.
            XElement xmlDocumentWithoutNs = RemoveAllNamespaces(XElement.Parse(xmlDocument));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlDocumentWithoutNs.ToString());
            return doc.InnerXml;
        }

        /// <summary>Opção recusrsiva par remover os namespaces.</summary>
        /// <param name="xmlDocument">XML de entrada</param>
        /// <returns>XML sem os namespaces</returns>
        private static XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            // Every element keeps its text and attributes, less the namespace declarations. For
            // example, <a xmlns="n" x="1"><b y="2">t</b></a> becomes <a x="1"><b y="2">t</b></a>.
            if (!xmlDocument.HasElements)
            {
                XElement xElement = new XElement(xmlDocument.Name.LocalName);
                xElement.Value = xmlDocument.Value;
                foreach (XAttribute attribute in xmlDocument.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    xElement.Add(attribute);
                }
                return xElement;
            }
            else
            {
                return new XElement(xmlDocument.Name.LocalName, xmlDocument.Attributes().Where(a => !a.IsNamespaceDeclaration),
                                    from el in xmlDocument.Nodes() select el is XElement ? RemoveAllNamespaces((XElement)el) : el);
            }
        }

        /// <summary>Método para fazer a quebra do XML e obter dados específicos do XML</summary>
        /// <param name="lxXML">XML de entrada</param>
        /// <param name="lxTag">Tag a ser procurada</param>
        /// <param name="lxValor">Valor no atributo Tipo</param>
        /// <returns>String de retorno com as informações procuradas no XML</returns>
        public string QuebraXML(string lxXML, string lxTag, string lxValor)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(lxXML);
            XmlNodeList xmlNodeListXML = doc.GetElementsByTagName(lxTag);
            string value = "";
            if (string.IsNullOrEmpty(lxValor))
            {
                if (xmlNodeListXML.Count > 0)
                {
                    foreach (XmlNode item in xmlNodeListXML)
                    {
                        // Each match gets a "{0}" marker that string.Format turns into a newline.
                        // Two "x" matches holding a and b give "<x>a</x>\r\n<x>b</x>\r\n". Braces
                        // inside the matched content are doubled so that they come back as they are.
                        value += "<" + lxTag + ">" + item.InnerXml.Trim().Replace("{", "{{").Replace("}", "}}") + "</" + lxTag + ">{0}";
                    }

                    value = string.Format(value, Environment.NewLine);

                    return value;
                }
            }
            else
            {
                if (xmlNodeListXML.Count > 0)
                {
                    foreach (XmlNode item in xmlNodeListXML)
                    {
                        // Only the first attribute is compared, whatever its name, and only the
                        // first matching element is returned.
                        if (item.Attributes[0].Value == lxValor)
                        {
                            // The matched content must be a single element for RemoveAllNamespaces
                            // to parse it.
                            return "<" + lxTag + "  tipo ='" + lxValor + "'>" + RemoveAllNamespaces(item.InnerXml) + "</" + lxTag + ">";
                        }
                    }
                }
            }
            // No matching tag, or no element whose first attribute equals lxValor, returns "".
            return "";
        }

        /// <summary>Quebra as linhas como o caracter pipe</summary>
        /// <param name="lxEntrada">Input</param>
        /// <param name="lxRetorno">Output</param>
        public void QuebraLinhaPipe(string lxEntrada, out string lxRetorno)
        {
            // For example, "a|b|c" becomes "a", "b" and "c" joined by CRLF, with no trailing line
            // break.
            lxRetorno = lxEntrada.Replace("|", "\r\n");
        }

        /// <summary>Retorna os tipos de eventos disponíveis para o sistema.</summary>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>Lista com os eventos disponíveis</returns>
        public List<int> GetXSDs(int lnTipo)
        {
            List<int> listEvento = new List<int>();
            if (lnTipo == 1)
            {
                foreach (Base.SchemaXML loSchema in eSocial.Configuracao.ListaXSD)
                {
                    // Entries with Evento 0 are skipped. The order follows the schema list and
                    // duplicates are kept.
                    if (loSchema.Evento != 0)
                    {
                        listEvento.Add(loSchema.Evento);
                    }
                }
            }
            else
            {
                foreach (Base.SchemaXML loSchema in REINF.Configuracao.ListaXSD)
                {
                    if (loSchema.Evento != 0)
                    {
                        listEvento.Add(loSchema.Evento);
                    }
                }
            }
            return listEvento;
        }

        /// <summary>Retorna o número do evento no XML</summary>
        /// <param name="lxXML">XML de entrada</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>Número do Evento em formato inteiro</returns>
        public int GetCodigo(string lxXML, int lnTipo)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(lxXML);
            XmlNodeList NS = null;
            string lxUriEvento = "";
            int lnEvento;
            if (lnTipo == 1)
            {
                // In a batch, each evento wraps one eSocial root. The inner break only stops the
                // scan of children, so with several events the namespace of the last one is used.
                NS = xmlDocument.GetElementsByTagName("evento");
                if (NS.Count > 0)
                {
                    foreach (XmlNode xmlNode in NS)
                    {
                        foreach (XmlNode tag in xmlNode.ChildNodes)
                        {
                            // Name is the qualified name, so a prefixed root such as "p:eSocial"
                            // does not match. If no root is found, an empty URI is passed to the
                            // lookup.
                            if (tag.Name.Equals("eSocial"))
                            {
                                lxUriEvento = tag.NamespaceURI;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Without evento wrappers, the first eSocial element anywhere in the document
                    // supplies the namespace.
                    NS = xmlDocument.GetElementsByTagName("eSocial");
                    foreach (XmlNode xmlNode in NS)
                    {
                        lxUriEvento = xmlNode.NamespaceURI;
                        break;
                    }
                }

                if (lxXML.Contains(lxVersaoAnterioreSocial))
                {
                    lnEvento = FuncaoXML.GetEventoURIFile(lxUriEvento, eSocial.Configuracao.ListaXSDOld);
                }
                else
                {
                    lnEvento = FuncaoXML.GetEventoURIFile(lxUriEvento, eSocial.Configuracao.ListaXSD);
                }
            }
            else
            {
                NS = xmlDocument.GetElementsByTagName("evento");
                if (NS.Count > 0)
                {
                    foreach (XmlNode xmlNode in NS)
                    {
                        foreach (XmlNode tag in xmlNode.ChildNodes)
                        {
                            if (tag.Name.Equals("Reinf"))
                            {
                                lxUriEvento = tag.NamespaceURI;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    NS = xmlDocument.GetElementsByTagName("Reinf");
                    foreach (XmlNode xmlNode in NS)
                    {
                        lxUriEvento = xmlNode.NamespaceURI;
                        break;
                    }
                }
                lnEvento = FuncaoXML.GetEventoURIFile(lxUriEvento, REINF.Configuracao.ListaXSD);
            }
            return lnEvento;
        }

        /// <summary>Faz o envio de lotes de eventos.</summary>
        /// <param name="lcXML">XML de entrada</param>
        /// <param name="lcEnvelopeCompleto">XML envelopado</param>
        /// <param name="lcErro">Possíveis erros que podem ocorrer durante o envio.</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <param name="lnESocialMetodo">1 EnviarLoteEventos; 2 EnviarLoteEventosAssincrono</param>
        /// <returns>XML de resposta com o protocolo de entrega do lote.</returns>
        public string EnviarLote(string lcXML, out string lcEnvelopeCompleto, out string lcErro, int lnTipo, int? lnESocialMetodo = null)
        {
            // REINF ignores lnESocialMetodo and always returns an empty envelope.
            int lnMetodo = lnESocialMetodo ?? 2; //Default do eSocial = ASync
            string lcRetorno;
            if (lnTipo == 1)
            {
                // The dialog appears only when no certificate is stored. The send is attempted
                // afterwards whether or not a certificate ends up stored.
                if (eSocial.Configuracao.Certificado == null)
                {
                    CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                    loCertificadoDigital.SelecionarCertificado();
                    eSocial.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }
                eSocial.Envio loEnvio = new eSocial.Envio();
                lcRetorno = loEnvio.Lote(lcXML, out lcEnvelopeCompleto, out lcErro, lnMetodo);
            }
            else
            {
                if (REINF.Configuracao.Certificado == null)
                {
                    CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                    loCertificadoDigital.SelecionarCertificado();
                    REINF.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }
                REINF.Envio loEnvio = new REINF.Envio();
                lcEnvelopeCompleto = "";
                lcRetorno = loEnvio.Lote(lcXML, out lcErro);
            }

            return lcRetorno;
        }

        /// <summary>Pesquisa o protocolo de envio no XML de recebimento do lote.</summary>
        /// <param name="lcXml">XML de retorno do envio do lote</param>
        /// <returns>Protocolo de envio; vazio caso o XML seja inválido ou não possua protocolo</returns>
        public string getProtocoloRecebimento(string lcXml)
        {
            string lcProtocolo = "";
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(lcXml);
            }
            catch
            {
                return "";
            }

            // The first dadosRecepcaoLote that contains a protocoloEnvio wins.
            foreach (XmlNode node in doc.GetElementsByTagName("dadosRecepcaoLote"))
            {
                XmlElement it = (XmlElement)node;
                if (it.GetElementsByTagName("protocoloEnvio").Count > 0)
                {
                    lcProtocolo = it["protocoloEnvio"].InnerText.Trim();
                    break;
                }
            }
            return lcProtocolo;
        }

        /// <summary>Pesquisa o retorno do processamento do lote</summary>
        /// <param name="lcProtocolo">Protocolo do lote que retornou do método de envio.</param>
        /// <param name="lnESocialMetodo">1 EnviarLoteEventos; 2 EnviarLoteEventosAssincrono</param>
        /// <returns>XML de retorno do processamento</returns>
        public string ConsultaLote(string lcProtocolo, int? lnESocialMetodo = null)
        {
            // This always queries eSocial; the method takes no lnTipo.
            int lnMetodo = lnESocialMetodo ?? 2; //Default do eSocial = ASync
            eSocial.Consulta loConsulta = new eSocial.Consulta();
            return loConsulta.Lote(lcProtocolo, lnMetodo);
        }

        /// <summary>Pega a versão da Dll.</summary>
        /// <returns>Versão da Dll, por exemplo: 3.0.8.2025</returns>
        public string getVersion()
        {
            System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        /// <summary>Pesquisa o certificado pelo subject antes da assinatura.</summary>
        /// <param name="lxSubject">Subject do certificado</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>Boolean do resultado</returns>
        public bool BuscaConfiguracaoCertificado(string lxSubject, int lnTipo)
        {
            bool lbRetorno = false;
            // A null or empty subject returns false and keeps the stored certificate. Any other
            // lookup replaces it, with null when nothing matches.
            if (!string.IsNullOrEmpty(lxSubject))
            {
                CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                if (lnTipo == 1)
                {
                    eSocial.Configuracao.Certificado = loCertificadoDigital.BuscaConfiguracaoCertificado(lxSubject.Trim());
                    if (eSocial.Configuracao.Certificado == null)
                    {
                        lbRetorno = false;
                    }
                    else
                    {
                        lbRetorno = true;
                    }
                }
                else
                {
                    REINF.Configuracao.Certificado = loCertificadoDigital.BuscaConfiguracaoCertificado(lxSubject.Trim());
                    if (REINF.Configuracao.Certificado == null)
                    {
                        lbRetorno = false;
                    }
                    else
                    {
                        lbRetorno = true;
                    }
                }
            }
            return lbRetorno;
        }

        /// <summary>Abre a janela de pesquisa de certificado.</summary>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>Boolean do resultado</returns>
        public Boolean SelecionaCertificado(int lnTipo)
        {
            try
            {
                CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                // A true result only means no exception occurred. The stored certificate is
                // replaced by whatever oCertificado holds after the dialog, whether or not one was
                // picked.
                loCertificadoDigital.SelecionarCertificado();
                if (lnTipo == 1)
                {
                    eSocial.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }
                else
                {
                    REINF.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>Limpa o subject do certificado da configuração.</summary>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>Boolean do resultado</returns>
        public Boolean LimpaCertificado(int lnTipo)
        {
            try
            {
                // After clearing, the next AssinaXML, EnviarLote or getSubject call for that type
                // opens the selection dialog again.
                if (lnTipo == 1)
                {
                    eSocial.Configuracao.Certificado = null;
                }
                else
                {
                    REINF.Configuracao.Certificado = null;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>Pesquisa o subject do certificado atual.</summary>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>String contendo o subject do certificado</returns>
        public string getSubject(int lnTipo)
        {
            if (lnTipo == 1)
            {
                // If the dialog still leaves the certificate null, the subject is "".
                if (eSocial.Configuracao.Certificado == null)
                {
                    CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                    loCertificadoDigital.SelecionarCertificado();
                    eSocial.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }
                return eSocial.Configuracao.Certificado == null ? "" : eSocial.Configuracao.Certificado.Subject;
            }
            else
            {
                if (REINF.Configuracao.Certificado == null)
                {
                    CertificadoDigital loCertificadoDigital = new CertificadoDigital();
                    loCertificadoDigital.SelecionarCertificado();
                    REINF.Configuracao.Certificado = loCertificadoDigital.oCertificado;
                }
                return REINF.Configuracao.Certificado == null ? "" : REINF.Configuracao.Certificado.Subject;
            }
        }

        /// <summary>Pesquisa as informações da tag Cabeçalho do XML de Envio.</summary>
        /// <param name="lxXML">XML de entrada</param>
        /// <param name="lxtpInsc">Tipo Empregador</param>
        /// <param name="lxNRInsc">Número do CNPJ do Empregador</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        public void GetCabecalhoEnvio(string lxXML, out string lxtpInsc, out string lxNRInsc, int lnTipo)
        {
            lxtpInsc = "";
            lxNRInsc = "";

            // Null or empty input returns both outputs as "" without parsing.
            if (!string.IsNullOrEmpty(lxXML))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(lxXML);

                XmlNodeList lxNodelistcabecalho;
                if (lnTipo == 1)
                {
                    lxNodelistcabecalho = xmlDocument.GetElementsByTagName("ideEmpregador");
                }
                else
                {
                    lxNodelistcabecalho = xmlDocument.GetElementsByTagName("ideContri");
                }

                // With several header elements, the last one supplies the values. A value absent
                // from a later element keeps the one read earlier.
                foreach (XmlNode node in lxNodelistcabecalho)
                {
                    XmlElement xmlElement = (XmlElement)node;

                    if (xmlElement.GetElementsByTagName("tpInsc").Count > 0)
                        lxtpInsc = xmlElement["tpInsc"].InnerText.Trim();

                    if (xmlElement.GetElementsByTagName("nrInsc").Count > 0)
                        lxNRInsc = xmlElement["nrInsc"].InnerText.Trim();
                }
            }
        }

        /// <summary>Faz a identação do XML</summary>
        /// <param name="XMLinput">XML de entrada</param>
        /// <param name="lxXml">XML de saída</param>
        public void IdentaXML(string XMLinput, out string lxXml)
        {
            lxXml = "";
            if (!string.IsNullOrEmpty(XMLinput))
            {
                // Null or empty input returns "" without calling IdentaXml.
                lxXml = FuncaoXML.IdentaXml(XMLinput);
            }
        }

        /// <summary>Pesquisa o ID do evento no XML de entrada.</summary>
        /// <param name="lnEvento">Número do evento</param>
        /// <param name="lcXml">XML de entrada</param>
        /// <param name="lnTipo">1 eSocial; 2 REINF</param>
        /// <returns>String do ID</returns>
        public string getID(int lnEvento, string lcXml, int lnTipo)
        {
            string lcID = "";
            string lxUriEvento, lxFileEvento, lxTagIDAssinatura;
            if (lnTipo == 1)
            {
                if (lcXml.Contains(lxVersaoAnterioreSocial))
                {
                    FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, eSocial.Configuracao.ListaXSDOld);
                }
                else
                {
                    FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, eSocial.Configuracao.ListaXSD);
                }
            }
            else
            {
                FuncaoXML.GetURIFileEvento(lnEvento, out lxUriEvento, out lxFileEvento, out lxTagIDAssinatura, REINF.Configuracao.ListaXSD);
            }
            // lcXml must be well-formed; otherwise LoadXml throws XmlException.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(lcXml);
            foreach (XmlNode node in doc.GetElementsByTagName(lxTagIDAssinatura))
            {
                XmlElement it = (XmlElement)node;
                // Attribute names are case-sensitive: eSocial reads "Id" and REINF reads "id".
                // Only the first element with the signature tag is read. A missing attribute or no
                // such element yields "".
                if (lnTipo == 1)
                {
                    lcID = it.GetAttribute("Id");
                    break;
                }
                else
                {
                    lcID = it.GetAttribute("id");
                    break;
                }
            }
            return lcID;
        }
    }
}
