/*
 * These tests run send-and-query round trips of Principal against a local web-service stub. Each
 * test instance starts WebServiceStub on a free loopback port. It copies eSocial.xml and REINF.xml
 * into a fresh temp folder, pointing WebService entries with tipo "2" at the stub and the others
 * at free ports where nothing listens. It then makes that folder the working directory before
 * building Principal and loading certificates for both kinds. Dispose stops the stub, restores the
 * directory and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Desenvolvimento_Comunicacao;
using Xunit;

/// <summary>Envio e consulta através do substituto dos web services (stubs/), que responde em 127.0.0.1.
/// A produção restrita aponta para o substituto; a produção e a homologação, para portas onde nada escuta.</summary>
public class EnvioTests : IDisposable
{
    readonly string pasta = Path.Combine(Path.GetTempPath(), "enviotestes-" + Guid.NewGuid().ToString("N"));
    readonly WebServiceStub servidor;
    readonly Principal principal;

    /// <summary>
    /// Binding to port 0 makes the OS choose a free port. The number is read and the listener
    /// released so the stub or the rewritten config can use it.
    /// </summary>
    static int PortaLivre()
    {
        TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int porta = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return porta;
    }

    static void ApontaPara(string arquivo, string destino, int restrita, int outras)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo));
        foreach (XmlElement ws in doc.GetElementsByTagName("WebService"))
        {
            int porta = ws.GetAttribute("tipo") == "2" ? restrita : outras;
            foreach (XmlAttribute endereco in ws.Attributes.Cast<XmlAttribute>().Where(a => a.Name != "tipo"))
                endereco.Value = "http://127.0.0.1:" + porta + "/" + endereco.Name;
        }
        doc.Save(Path.Combine(destino, arquivo));
    }

    public EnvioTests()
    {
        int porta = PortaLivre();
        servidor = new WebServiceStub(porta);
        Directory.CreateDirectory(pasta);
        // The second PortaLivre call yields a port with no listener, so sends in the other
        // environments fail with an error.
        ApontaPara("eSocial.xml", pasta, porta, PortaLivre());
        ApontaPara("REINF.xml", pasta, porta, PortaLivre());
        // The rewritten files exist only in pasta, so the working directory is switched there
        // before Principal is constructed.
        Directory.SetCurrentDirectory(pasta);
        principal = new Principal();
        // Environment 2 is selected for kind 1 (eSocial) and kind 2 (Reinf), both pointing at the
        // stub.
        principal.DefineWS(2, 1);
        principal.DefineWS(2, 2);
        Assert.True(Xml.Certificado.Value);
        Assert.True(principal.BuscaConfiguracaoCertificado(Xml.Subject, 1));
        Assert.True(principal.BuscaConfiguracaoCertificado(Xml.Subject, 2));
    }

    public void Dispose()
    {
        servidor.Dispose();
        // The directory is moved back first, because Windows refuses to delete a folder that is
        // the process's current directory.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Directory.Delete(pasta, true);
    }

    string Assinado(string id, int evento, int tipo)
    {
        string assinado;
        // Kind 1 signs an Admissao and kind 2 an InfoContri, each carrying the given Id.
        principal.AssinaXML(evento, tipo == 1 ? Xml.Admissao(id) : Xml.InfoContri(id), out assinado, tipo);
        Assert.NotEqual("", assinado);
        return assinado;
    }

    /// <summary>
    /// This sends an eSocial lote by the given method. It checks for an empty error, that the
    /// envelope wraps the lote in EnviarLoteEventos, a 201 answer, and a non-empty protocol that
    /// getProtocoloRecebimento also finds.
    /// </summary>
    string Envia(string lote, int metodo)
    {
        string envelope, erro, cd, desc, app, dh, protocolo, ocorrencias;
        string retorno = principal.EnviarLote(lote, out envelope, out erro, 1, metodo);
        Assert.Equal("", erro);
        Assert.Contains("<ns:EnviarLoteEventos><ns:loteEventos><eSocial", envelope);
        principal.RetornoEnvioEvento(retorno, out cd, out desc, out app, out dh, out protocolo, out ocorrencias);
        Assert.Equal("201", cd);
        Assert.Equal(protocolo, principal.getProtocoloRecebimento(retorno));
        Assert.NotEqual("", protocolo);
        return protocolo;
    }

    [Fact]
    public void Envia_lote_eSocial_pelos_dois_metodos()
    {
        string lote = Xml.LoteESocial(Assinado("ID1123456780000002026121311000000011", 2200, 1), Assinado("ID1123456780000002026121311000000012", 2200, 1));
        // The same lote sent by both methods must get two different protocols.
        Assert.NotEqual(Envia(lote, 1), Envia(lote, 2));
    }

    [Fact]
    public void Consulta_o_lote_com_recibo_e_com_erro_de_assinatura()
    {
        // Digits are changed after signing, so the second event's signature no longer matches and
        // the stub rejects only that event.
        string alterado = Assinado("ID1123456780000002026121311000000022", 2200, 1).Replace("12345678901", "10987654321");
        string protocolo = Envia(Xml.LoteESocial(Assinado("ID1123456780000002026121311000000021", 2200, 1), alterado), 2);
        // QuebraXML returns one evento element per line, and the events are expected in send
        // order.
        string[] eventos = principal.QuebraXML(principal.ConsultaLote(protocolo, 1), "evento", "").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, eventos.Length);

        string cd, desc, app, dh, ocorrencias, recibo, hash;
        principal.RetornoProcessamento(eventos[0], out cd, out desc, out app, out dh, out ocorrencias, out recibo, out hash);
        Assert.Equal(new[] { "201", "" }, new[] { cd, ocorrencias });
        Assert.NotEqual("", recibo);
        Assert.NotEqual("", hash);
        principal.RetornoProcessamento(eventos[1], out cd, out desc, out app, out dh, out ocorrencias, out recibo, out hash);
        // The rejected event gets 401, one occurrence formatted codigo|descricao|tipo|localizacao,
        // and no recibo.
        Assert.Equal(new[] { "401", "142|Assinatura do evento inválida.|1|Signature\n", "" }, new[] { cd, ocorrencias, recibo });

        // Querying protocol "1.1.000" with second argument 2 must answer 501.
        principal.RetornoProcessamento(principal.ConsultaLote("1.1.000", 2), out cd, out desc, out app, out dh, out ocorrencias, out recibo, out hash);
        Assert.Equal("501", cd);
    }

    [Fact]
    public void Envia_lote_Reinf()
    {
        string id = "ID1123456780000002026121311000000031";
        string envelope, erro, cd, desc, hash, dh, ocorrencias, idRetorno, idEvento, recibo;
        // The Reinf send passes kind 2 and no method argument.
        string retorno = principal.EnviarLote(Xml.LoteReinf(Assinado(id, 1000, 2)), out envelope, out erro, 2);
        Assert.Equal("", erro);
        principal.RetornoReinf(retorno, out cd, out desc, out hash, out dh, out ocorrencias, out idRetorno, out idEvento, out recibo);
        Assert.Equal(new[] { "0", "", id }, new[] { cd, ocorrencias, idEvento });
        Assert.NotEqual("", recibo);
        Assert.NotEqual("", hash);
    }

    [Fact]
    public void DefineWS_escolhe_o_endereco_e_sem_servidor_o_erro_volta()
    {
        string lote = Xml.LoteESocial(Assinado("ID1123456780000002026121311000000041", 2200, 1));
        string envelope, erro;
        // Environments 1 and 3 point at ports where nothing listens, so each send returns "" and
        // fills erro for both kinds.
        foreach (short ambiente in new short[] { 1, 3 })
        {
            principal.DefineWS(ambiente, 1);
            Assert.Equal("", principal.EnviarLote(lote, out envelope, out erro, 1, 1));
            Assert.NotEqual("", erro);
            principal.DefineWS(ambiente, 2);
            Assert.Equal("", principal.EnviarLote(Xml.LoteReinf(Assinado("ID2", 1000, 2)), out envelope, out erro, 2));
            Assert.NotEqual("", erro);
        }
        // Switching back to environment 2 must again reach the stub, so DefineWS replaces the
        // endpoint on every call.
        principal.DefineWS(2, 1);
        Envia(lote, 1);
    }
}
