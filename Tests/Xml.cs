/*
 * Builds the XML strings the tests feed in: single eSocial admission and Reinf contributor events
 * carrying a given Id, and batch envelopes that wrap events which have already been signed. Each
 * batch copies every event's own Id into the evento element that wraps it. Certificado runs a
 * shell script lazily, only on the first read of its Value, to install the test certificate named
 * by Subject, and reports whether the script succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>Os XMLs de entrada que os testes montam, e o certificado de teste no repositório do usuário.</summary>
static class Xml
{
    public const string Subject = "CN=Dratetec Teste";
    public const string NsAdmissao = "http://www.esocial.gov.br/schema/evt/evtAdmissao/v_S_01_03_00";
    public const string NsInfoContri = "http://www.reinf.esocial.gov.br/schemas/evtInfoContribuinte/v1_05_01";

    public static string Admissao(string id, string ns = NsAdmissao)
    {
        return "<eSocial xmlns=\"" + ns + "\"><evtAdmissao Id=\"" + id + "\"><ideEvento><tpAmb>2</tpAmb></ideEvento>"
             + "<ideEmpregador><tpInsc>1</tpInsc><nrInsc>12345678</nrInsc></ideEmpregador><trabalhador><cpfTrab>12345678901</cpfTrab></trabalhador></evtAdmissao></eSocial>";
    }

    public static string InfoContri(string id)
    {
        return "<Reinf xmlns=\"" + NsInfoContri + "\"><evtInfoContri id=\"" + id + "\"><ideContri><tpInsc>1</tpInsc><nrInsc>12345678</nrInsc></ideContri></evtInfoContri></Reinf>";
    }

    public static string LoteESocial(params string[] eventosAssinados)
    {
        return "<eSocial xmlns=\"http://www.esocial.gov.br/schema/lote/eventos/envio/v1_1_1\"><envioLoteEventos grupo=\"2\">"
             + "<ideEmpregador><tpInsc>1</tpInsc><nrInsc>12345678</nrInsc></ideEmpregador><ideTransmissor><tpInsc>1</tpInsc><nrInsc>12345678000199</nrInsc></ideTransmissor><eventos>"
             + string.Concat(eventosAssinados.Select(e => "<evento Id=\"" + Id(e, "Id") + "\">" + e + "</evento>")) + "</eventos></envioLoteEventos></eSocial>";
    }

    public static string LoteReinf(params string[] eventosAssinados)
    {
        return "<Reinf xmlns=\"http://www.reinf.esocial.gov.br/schemas/envioLoteEventos/v1_05_01\"><loteEventos>"
             + string.Concat(eventosAssinados.Select(e => "<evento id=\"" + Id(e, "id") + "\">" + e + "</evento>")) + "</loteEventos></Reinf>";
    }

    static string Id(string evento, string atributo)
    {
        // The search includes the leading space, equals sign and quote, and is case-sensitive. For
        // `<evtAdmissao Id="X1">`, the match starts at the space, and adding the name length 2
        // plus 3 skips the space, "Id", '=' and the quote to land on 'X'. The value then runs to
        // the next quote, giving "X1".
        int inicio = evento.IndexOf(" " + atributo + "=\"") + atributo.Length + 3;
        return evento.Substring(inicio, evento.IndexOf('"', inicio) - inicio);
    }

    /// <summary>Põe o certificado de teste no repositório pessoal, uma vez por execução.</summary>
    public static readonly Lazy<bool> Certificado = new Lazy<bool>(() =>
    {
        // Substring(3) drops the "CN=" prefix, so the script gets only the name. The working
        // directory is the test output folder, which is where the relative script path is
        // resolved.
        Process processo = Process.Start(new ProcessStartInfo("sh", "certificado-teste.sh \"" + Subject.Substring(3) + "\"")
        { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        processo.WaitForExit();
        // A zero exit code gives true. Lazy keeps that first result, so a failed install is not
        // retried within the same run.
        return processo.ExitCode == 0;
    });
}
