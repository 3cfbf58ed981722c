/*
 * These are unit tests of Principal that need no server. They cover the configuration file round
 * trip, event-catalog lookups, signing and validating eSocial and Reinf events, Id comparison,
 * parsing of send, processing and totalizer returns, and string helpers. Every test builds a new
 * Principal after resetting the working directory to the base directory, so relative file names
 * resolve there. Sample documents come from Xml, and tests that sign first require Xml.Certificado
 * and a certificate found by Xml.Subject for the given kind.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using Desenvolvimento_Comunicacao;
using Xunit;

public class PrincipalTests
{
    /// <summary>
    /// The two Ids differ only in the last digit, which is enough to make ComparaXML report a
    /// mismatch.
    /// </summary>
    const string IdAdmissao = "ID1123456780000002026121311000000001";
    const string IdReinf = "ID1123456780000002026121311000000002";
    readonly Principal principal;

    public PrincipalTests()
    {
        // The working directory is process-wide and EnvioTests changes it, so it is reset before
        // Principal reads or writes its relative configuration file.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        principal = new Principal();
    }

    /// <summary>
    /// This asserts that a certificate exists for the kind, signs xml as event evento, and returns
    /// the text without checking it.
    /// </summary>
    string Assina(int evento, string xml, int tipo)
    {
        Assert.True(Xml.Certificado.Value);
        Assert.True(principal.BuscaConfiguracaoCertificado(Xml.Subject, tipo));
        string assinado;
        principal.AssinaXML(evento, xml, out assinado, tipo);
        return assinado;
    }

    [Fact]
    public void Construtor_grava_e_le_as_configuracoes()
    {
        // Without the file, the constructor writes a default one that contains an empty Proxy_IP
        // element.
        File.Delete("Desenvolvimento_Comunicacao.xml");
        new Principal();
        Assert.Contains("<Proxy_IP />", File.ReadAllText("Desenvolvimento_Comunicacao.xml"));
        // The hand-written file sets only three keys. The FTP value has surrounding spaces that
        // must come back trimmed, "True" must load as a bool and 8080 as an int.
        File.WriteAllText("Desenvolvimento_Comunicacao.xml", "<Config><FTP> ftp.teste </FTP><FTP_Active>True</FTP_Active><Proxy_Port>8080</Proxy_Port></Config>");
        new Principal();
        Assert.Equal("ftp.teste", Configuracao.FTP);
        Assert.True(Configuracao.FTP_Active);
        Assert.Equal(8080, Configuracao.Proxy_Port);
        // The file is removed so later tests do not load these values.
        File.Delete("Desenvolvimento_Comunicacao.xml");
    }

    [Fact]
    public void Catalogo_de_eventos()
    {
        // Kind 1 lists five event codes and kind 2 lists two, in ascending order.
        Assert.Equal(new[] { 1000, 2200, 5001, 5002, 5003 }, principal.GetXSDs(1));
        Assert.Equal(new[] { 1000, 2010 }, principal.GetXSDs(2));

        string uri, arquivo, tag;
        // The last argument true gives the S-1.3 schema and current namespace; false gives the
        // v_S_01_02_00 namespace for the same event.
        principal.GetURIFileEvento(2200, out uri, out arquivo, out tag, 1, true);
        Assert.Equal(new[] { Xml.NsAdmissao, "Schemas/S-1.3/evtAdmissao.xsd", "evtAdmissao" }, new[] { uri, arquivo, tag });
        principal.GetURIFileEvento(2200, out uri, out arquivo, out tag, 1, false);
        Assert.Equal("http://www.esocial.gov.br/schema/evt/evtAdmissao/v_S_01_02_00", uri);
        principal.GetURIFileEvento(2010, out uri, out arquivo, out tag, 2, true);
        Assert.Equal("evtServTom", tag);
        // An unknown code leaves all three outputs empty instead of throwing.
        principal.GetURIFileEvento(9999, out uri, out arquivo, out tag, 1, true);
        Assert.Equal(new[] { "", "", "" }, new[] { uri, arquivo, tag });

        int evento;
        principal.GetEventoURIFile(out evento, Xml.NsInfoContri, 2, true);
        Assert.Equal(1000, evento);
        // The reverse lookup returns 0 for a namespace that is not in the catalog.
        principal.GetEventoURIFile(out evento, "http://desconhecido", 1, true);
        Assert.Equal(0, evento);

        // An Admissao under the older namespace must still resolve to 2200 and give its Id.
        // GetCodigo also finds the event when it is wrapped in a lote.
        string antigo = Xml.Admissao(IdAdmissao, "http://www.esocial.gov.br/schema/evt/evtAdmissao/v_S_01_02_00");
        Assert.Equal(2200, principal.GetCodigo(Xml.Admissao(IdAdmissao), 1));
        Assert.Equal(2200, principal.GetCodigo(antigo, 1));
        Assert.Equal(2200, principal.GetCodigo(Xml.LoteESocial(Xml.Admissao(IdAdmissao)), 1));
        Assert.Equal(1000, principal.GetCodigo(Xml.InfoContri(IdReinf), 2));
        Assert.Equal(IdAdmissao, principal.getID(2200, antigo, 1));
        Assert.Equal(IdReinf, principal.getID(1000, Xml.InfoContri(IdReinf), 2));
    }

    [Fact]
    public void Assina_e_valida_eSocial()
    {
        string assinado = Assina(2200, Xml.Admissao(IdAdmissao), 1);
        string retornos;
        // With the fifth argument false the signature is checked as well as the schema, and a
        // valid result leaves retornos empty.
        Assert.True(principal.ValidaXML(2200, assinado, true, out retornos, false, 1), retornos);
        Assert.Equal("", retornos);
        // PreserveWhitespace keeps the signed text as it was when loaded.
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(assinado);
        // The eSocial signature sits under the root eSocial element and its Reference URI is
        // empty, so it covers the whole document.
        Assert.Equal("eSocial", doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0].ParentNode.LocalName);
        Assert.Equal("", ((XmlElement)doc.GetElementsByTagName("Reference", SignedXml.XmlDsigNamespaceUrl)[0]).GetAttribute("URI"));
    }

    [Fact]
    public void Assina_e_valida_Reinf()
    {
        string assinado = Assina(1000, Xml.InfoContri(IdReinf), 2);
        string retornos;
        Assert.True(principal.ValidaXML(1000, assinado, true, out retornos, false, 2), retornos);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(assinado);
        // The Reinf signature instead references the event by "#" plus its Id.
        Assert.Equal("#" + IdReinf, ((XmlElement)doc.GetElementsByTagName("Reference", SignedXml.XmlDsigNamespaceUrl)[0]).GetAttribute("URI"));
    }

    [Fact]
    public void Certificado_desconhecido_nao_e_encontrado()
    {
        // Both an unknown subject and an empty subject return false.
        Assert.False(principal.BuscaConfiguracaoCertificado("CN=Nao Existe", 1));
        Assert.False(principal.BuscaConfiguracaoCertificado("", 2));
        // Sem certificado, getSubject abre a janela de seleção; o timer a cancela.
        System.Windows.Forms.Timer cancela = new System.Windows.Forms.Timer { Interval = 500 };
        // Each tick closes the first open form and stops there. The modal dialog's own message
        // loop is what lets this Windows Forms timer fire.
        cancela.Tick += (s, e) => { foreach (System.Windows.Forms.Form janela in System.Windows.Forms.Application.OpenForms) { janela.Close(); break; } };
        cancela.Start();
        // A cancelled selection must make getSubject return "".
        Assert.Equal("", principal.getSubject(1));
        cancela.Dispose();
    }

    [Fact]
    public void ValidaXML_recusa_schema_assinatura_e_XML_invalidos()
    {
        string retornos;
        // An unsigned event passes when the fifth argument is true, so that flag skips the
        // signature check.
        Assert.True(principal.ValidaXML(2200, Xml.Admissao(IdAdmissao), true, out retornos, true, 1), retornos);
        // The same XML with the flag false fails with exactly one line about the missing
        // signature.
        Assert.False(principal.ValidaXML(2200, Xml.Admissao(IdAdmissao), true, out retornos, false, 1));
        Assert.Equal("XML não assinado." + Environment.NewLine, retornos);
        // Removing the Id attribute breaks the schema, and the message mentions Id.
        Assert.False(principal.ValidaXML(2200, Xml.Admissao(IdAdmissao).Replace(" Id=\"" + IdAdmissao + "\"", ""), true, out retornos, true, 1));
        Assert.Contains("Id", retornos);
        // Malformed text comes back as a message starting "XML mal formado" rather than an
        // exception.
        Assert.False(principal.ValidaXML(2200, "<eSocial>", true, out retornos, true, 1));
        Assert.StartsWith("XML mal formado", retornos);
        // An event code outside the schema list returns a single message without a trailing
        // newline.
        Assert.False(principal.ValidaXML(1234, Xml.Admissao(IdAdmissao), true, out retornos, true, 1));
        Assert.Equal("Evento 1234 não encontrado na lista de schemas.", retornos);

        // Changing signed content after signing must be reported as an invalid signature.
        string alterado = Assina(2200, Xml.Admissao(IdAdmissao), 1).Replace("12345678901", "12345678902");
        Assert.False(principal.ValidaXML(2200, alterado, true, out retornos, false, 1));
        Assert.Equal("Assinatura digital inválida." + Environment.NewLine, retornos);
    }

    [Fact]
    public void ComparaXML_compara_os_Ids()
    {
        // Only the Ids are compared. Different content with the same Id is true, a different Id is
        // false, and a document without an Id is false.
        Assert.True(principal.ComparaXML(2200, Xml.Admissao(IdAdmissao), Xml.Admissao(IdAdmissao).Replace("12345678901", "1"), 1, true));
        Assert.False(principal.ComparaXML(2200, Xml.Admissao(IdAdmissao), Xml.Admissao(IdReinf), 1, true));
        Assert.False(principal.ComparaXML(1000, Xml.InfoContri(IdReinf), "<Reinf/>", 2, true));
        Assert.True(principal.ComparaXML(1000, Xml.InfoContri(IdReinf), Xml.InfoContri(IdReinf), 2, true));
    }

    [Fact]
    public void Le_o_retorno_do_envio_eSocial()
    {
        // The sample has two ocorrencia elements whose child order differs from the output order,
        // so the test checks that fields are picked by name.
        string xml = "<eSocial xmlns=\"http://www.esocial.gov.br/schema/lote/eventos/envio/retornoEnvio/v1_1_0\"><retornoEnvioLoteEventos>"
                   + "<status><cdResposta>401</cdResposta><descResposta>Lote Incorreto</descResposta><ocorrencias>"
                   + "<ocorrencia><tipo>1</tipo><codigo>107</codigo><descricao>A</descricao><localizacao>X</localizacao></ocorrencia>"
                   + "<ocorrencia><tipo>2</tipo><codigo>108</codigo><descricao>B</descricao><localizacao>Y</localizacao></ocorrencia></ocorrencias></status>"
                   + "<dadosRecepcaoLote><dhRecepcao>2026-12-13T10:00:00</dhRecepcao><versaoAplicativoRecepcao>1.5</versaoAplicativoRecepcao>"
                   + "<protocoloEnvio>1.2.202612.0001</protocoloEnvio></dadosRecepcaoLote></retornoEnvioLoteEventos></eSocial>";
        string cd, desc, app, dh, protocolo, ocorrencias;
        principal.RetornoEnvioEvento(xml, out cd, out desc, out app, out dh, out protocolo, out ocorrencias);
        Assert.Equal(new[] { "401", "Lote Incorreto", "1.5", "2026-12-13T10:00:00", "1.2.202612.0001" }, new[] { cd, desc, app, dh, protocolo });
        // Each occurrence becomes codigo|descricao|tipo|localizacao plus "\n", in document order.
        Assert.Equal("107|A|1|X\n108|B|2|Y\n", ocorrencias);
        Assert.Equal("1.2.202612.0001", principal.getProtocoloRecebimento(xml));
        // Text that is not XML yields an empty protocol instead of an exception.
        Assert.Equal("", principal.getProtocoloRecebimento("não é xml"));
    }

    [Fact]
    public void Le_o_retorno_do_processamento_eSocial()
    {
        // The return is nested inside evento and retornoEvento wrappers, as QuebraXML produces
        // from a lote query.
        string evento = "<evento><retornoEvento><eSocial xmlns=\"http://www.esocial.gov.br/schema/evt/retornoEvento/v1_2_1\"><retornoEvento>"
                      + "<processamento><cdResposta>401</cdResposta><descResposta>Erro</descResposta><versaoAppProcessamento>2.0</versaoAppProcessamento>"
                      + "<dhProcessamento>2026-12-13T10:01:00</dhProcessamento><ocorrencias><ocorrencia><tipo>1</tipo><codigo>142</codigo>"
                      + "<descricao>Assinatura</descricao><localizacao>Signature</localizacao></ocorrencia></ocorrencias></processamento>"
                      + "<recibo><nrRecibo>1.1.99</nrRecibo><hash>abc=</hash></recibo></retornoEvento></eSocial></retornoEvento></evento>";
        string cd, desc, app, dh, ocorrencias, recibo, hash;
        principal.RetornoProcessamento(evento, out cd, out desc, out app, out dh, out ocorrencias, out recibo, out hash);
        Assert.Equal(new[] { "401", "Erro", "2.0", "2026-12-13T10:01:00", "142|Assinatura|1|Signature\n", "1.1.99", "abc=" },
                     new[] { cd, desc, app, dh, ocorrencias, recibo, hash });

        // Without a processamento element the lote status is read instead, and every field that is
        // absent comes back "".
        principal.RetornoProcessamento("<eSocial><retornoProcessamentoLoteEventos><status><cdResposta>101</cdResposta><descResposta>Aguardando</descResposta></status></retornoProcessamentoLoteEventos></eSocial>",
                                       out cd, out desc, out app, out dh, out ocorrencias, out recibo, out hash);
        Assert.Equal(new[] { "101", "Aguardando", "", "", "", "" }, new[] { cd, desc, app, dh, ocorrencias, recibo });
    }

    [Fact]
    public void Le_o_retorno_da_Reinf()
    {
        // Status code and description come from the outer status. Hash, time and occurrences come
        // from evtTotal. idRetorno is evtTotal's id, idEvento is the evento element's id, and
        // recibo is nrRecArqBase.
        string xml = "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/retornoLoteEventos/v1_05_01\"><retornoLoteEventos><status><cdStatus>1</cdStatus><descRetorno>ERRO</descRetorno></status>"
                   + "<retornoEventos><evento id=\"ID9\"><Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/evtTotal/v1_05_01\"><evtTotal id=\"ID8\"><ideRecRetorno><ideStatus><cdRetorno>1</cdRetorno>"
                   + "<regOcorrs><tpOcorr>1</tpOcorr><localErroAviso>Signature</localErroAviso><codResp>MS0030</codResp><dscResp>Assinatura</dscResp></regOcorrs></ideStatus></ideRecRetorno>"
                   + "<infoRecEv><dhProcess>2026-12-13T10:02:00</dhProcess><hash>h=</hash></infoRecEv><infoTotal><nrRecArqBase>7-202612-0007</nrRecArqBase></infoTotal></evtTotal></Reinf></evento></retornoEventos></retornoLoteEventos></Reinf>";
        string cd, desc, hash, dh, ocorrencias, idRetorno, idEvento, recibo;
        principal.RetornoReinf(xml, out cd, out desc, out hash, out dh, out ocorrencias, out idRetorno, out idEvento, out recibo);
        // Reinf occurrences are formatted codResp|dscResp|tpOcorr|localErroAviso.
        Assert.Equal(new[] { "1", "ERRO", "h=", "2026-12-13T10:02:00", "MS0030|Assinatura|1|Signature\n", "ID8", "ID9", "7-202612-0007" },
                     new[] { cd, desc, hash, dh, ocorrencias, idRetorno, idEvento, recibo });
    }

    [Fact]
    public void Le_os_totalizadores()
    {
        // Each matching element becomes one line of its leaf texts joined by pipes. For example,
        // two ideEstabLot elements give "1|9\n4|8\n", and the root namespace does not matter.
        string s5001 = "<eSocial xmlns=\"x\"><evtBasesTrab><ideTrabalhador><cpfTrab>111</cpfTrab></ideTrabalhador><infoCpCalc><tpCR>1</tpCR><vrCpSeg>10.5</vrCpSeg></infoCpCalc>"
                     + "<infoCp><ideEstabLot><tpInsc>1</tpInsc><nrInsc>9</nrInsc></ideEstabLot><ideEstabLot><tpInsc>4</tpInsc><nrInsc>8</nrInsc></ideEstabLot></infoCp>"
                     + "<calcTerc><tpCR>2</tpCR><vrCsSegTerc>3</vrCsSegTerc></calcTerc></evtBasesTrab></eSocial>";
        string cpf, cpCalc, estab, infoIrrf, irrf, dep, terc;
        principal.RetornoProcessamentoTotalizador(5001, s5001, out cpf, out cpCalc, out estab, out infoIrrf, out irrf, out dep, out terc, "");
        // For 5001 the three IRRF outputs stay "".
        Assert.Equal(new[] { "111\n", "1|10.5\n", "1|9\n4|8\n", "", "", "", "2|3\n" }, new[] { cpf, cpCalc, estab, infoIrrf, irrf, dep, terc });

        string s5002 = "<eSocial><evtIrrfBenef><cpfTrab>222</cpfTrab><cpfBenef>333</cpfBenef><basesIrrf><valor>5</valor></basesIrrf><irrf><vrIrrf>6</vrIrrf></irrf>"
                     + "<infoDep><vrDedDep>7</vrDedDep></infoDep><infoIR><tpInfoIR>11</tpInfoIR><valor>8</valor></infoIR></evtIrrfBenef></eSocial>";
        // Version "v2.05.00" reads cpfTrab, basesIrrf, irrf and infoDep.
        principal.RetornoProcessamentoTotalizador(5002, s5002, out cpf, out cpCalc, out estab, out infoIrrf, out irrf, out dep, out terc, "v2.05.00");
        Assert.Equal(new[] { "222\n", "5\n", "6\n", "7\n" }, new[] { cpf, infoIrrf, irrf, dep });
        // Version "vs1.00" reads cpfBenef, puts infoIR in the basesIrrf slot, and leaves irrf and
        // infoDep empty.
        principal.RetornoProcessamentoTotalizador(5002, s5002, out cpf, out cpCalc, out estab, out infoIrrf, out irrf, out dep, out terc, "vs1.00");
        Assert.Equal(new[] { "333\n", "11|8\n", "", "" }, new[] { cpf, infoIrrf, irrf, dep });

        string s5003 = "<eSocial><evtBasesFGTS><cpfTrab>444</cpfTrab><basePerApur><tpValor>11</tpValor><remFGTS>100</remFGTS></basePerApur><basePerAntE><remFGTSE>9</remFGTSE></basePerAntE>"
                     + "<dpsPerApur><dpsFGTS>8</dpsFGTS></dpsPerApur><dpsPerAntE><dpsFGTSE>1</dpsFGTSE></dpsPerAntE></evtBasesFGTS></eSocial>";
        string b, bAnt, d, dAnt;
        principal.RetornoProcessamentoTotalizadorFGTS(s5003, out cpf, out b, out bAnt, out d, out dAnt, "v2.05.00");
        Assert.Equal(new[] { "444\n", "11|100\n", "9\n", "8\n", "1\n" }, new[] { cpf, b, bAnt, d, dAnt });
        // For "vs1.00" the two deposit outputs stay "" even though the document contains them.
        principal.RetornoProcessamentoTotalizadorFGTS(s5003, out cpf, out b, out bAnt, out d, out dAnt, "vs1.00");
        Assert.Equal(new[] { "444\n", "11|100\n", "9\n", "", "" }, new[] { cpf, b, bAnt, d, dAnt });
    }

    [Fact]
    public void Auxiliares_de_XML()
    {
        string tpInsc, nrInsc;
        // The eSocial header is read from the lote and the Reinf header directly from the event,
        // and both samples give type 1 and 12345678.
        principal.GetCabecalhoEnvio(Xml.LoteESocial(Xml.Admissao(IdAdmissao)), out tpInsc, out nrInsc, 1);
        Assert.Equal(new[] { "1", "12345678" }, new[] { tpInsc, nrInsc });
        principal.GetCabecalhoEnvio(Xml.InfoContri(IdReinf), out tpInsc, out nrInsc, 2);
        Assert.Equal(new[] { "1", "12345678" }, new[] { tpInsc, nrInsc });

        string identado;
        // The declaration is kept and children are indented by two spaces, with
        // Environment.NewLine between lines.
        principal.IdentaXML("<?xml version=\"1.0\" encoding=\"utf-8\"?><a><b>1</b></a>", out identado);
        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + "<a>" + Environment.NewLine + "  <b>1</b>" + Environment.NewLine + "</a>", identado);

        string lote = "<r><tot tipo=\"S5001\"><eSocial xmlns=\"x\"><cpfTrab>1</cpfTrab></eSocial></tot><tot tipo=\"S5002\"><eSocial xmlns=\"y\"><cpfBenef>2</cpfBenef></eSocial></tot></r>";
        // With an empty filter every tot element is returned without its tipo attribute,
        // namespaces kept, each followed by a newline.
        Assert.Equal("<tot><eSocial xmlns=\"x\"><cpfTrab>1</cpfTrab></eSocial></tot>" + Environment.NewLine + "<tot><eSocial xmlns=\"y\"><cpfBenef>2</cpfBenef></eSocial></tot>" + Environment.NewLine,
                     principal.QuebraXML(lote, "tot", ""));
        // With a filter only the matching tot is returned. It is rebuilt with " tipo ='S5002'"
        // (two spaces, single quotes) and no namespaces, with no trailing newline.
        Assert.Equal("<tot  tipo ='S5002'><eSocial><cpfBenef>2</cpfBenef></eSocial></tot>", principal.QuebraXML(lote, "tot", "S5002"));
        // A filter that matches nothing yields "".
        Assert.Equal("", principal.QuebraXML(lote, "tot", "S5003"));
        // A default namespace on the root does not stop tot from being found.
        Assert.Equal("<tot  tipo ='S5003'><nrRecibo>3</nrRecibo></tot>", principal.QuebraXML("<r xmlns=\"x\"><tot tipo=\"S5003\"><nrRecibo>3</nrRecibo></tot></r>", "tot", "S5003"));

        string linhas;
        principal.QuebraLinhaPipe("a|b|c", out linhas);
        // Pipes become CRLF line breaks, with no break added at the end.
        Assert.Equal("a\r\nb\r\nc", linhas);
        // Only xmlns declarations are dropped, and ordinary attributes stay.
        Assert.Equal("<a x=\"1\"><b y=\"2\">t</b></a>", Principal.RemoveAllNamespaces("<a xmlns=\"n\" x=\"1\"><b y=\"2\">t</b></a>"));
        Assert.Equal(typeof(Principal).Assembly.GetName().Version.ToString(), principal.getVersion());
    }
}
