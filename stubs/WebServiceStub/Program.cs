// Substituto (stand-in) dos web services do eSocial e da EFD-Reinf, para esta máquina: os serviços do
// governo não podem ser alcançados daqui. Não é o serviço real; atende só as três operações SOAP 1.1 que
// a biblioteca chama (EnviarLoteEventos, ConsultarLoteEventos e ReceberLoteEventos), em
// http://127.0.0.1:PORTA/, sem TLS e sem verificar o certificado da conexão. Confere a assinatura XML de
// cada evento e guarda os lotes em memória enquanto roda. Uso: mono WebServiceStub.exe PORTA
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

public static class Program
{
    static void Main(string[] args)
    {
        new WebServiceStub(int.Parse(args[0]));
        Console.WriteLine("Substituto do eSocial e da EFD-Reinf em http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }
}

/// <summary>O servidor: um HttpListener que responde cada POST pela sua SOAPAction.</summary>
public class WebServiceStub : IDisposable
{
    const string NsEnvio = "http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/v1_1_0";
    const string NsConsulta = "http://www.esocial.gov.br/servicos/empregador/lote/eventos/envio/consulta/retornoProcessamento/v1_1_0";
    const string NsReinf = "http://sped.fazenda.gov.br/";
    const string Versao = "WebServiceStub-1.0";
    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, XmlElement[]> lotes = new Dictionary<string, XmlElement[]>();
    int sequencia;

    public WebServiceStub(int porta)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        listener.Start();
        listener.BeginGetContext(Atende, null);
    }

    public void Dispose()
    {
        listener.Close();
    }

    void Atende(IAsyncResult ar)
    {
        HttpListenerContext contexto;
        try
        {
            contexto = listener.EndGetContext(ar);
            listener.BeginGetContext(Atende, null);
        }
        catch (Exception)
        {
            return; // parado
        }
        string acao = (contexto.Request.Headers["SOAPAction"] ?? "").Trim('"');
        XmlDocument pedido = new XmlDocument { PreserveWhitespace = true };
        try
        {
            pedido.Load(contexto.Request.InputStream);
        }
        catch (XmlException)
        {
            pedido = null;
        }

        string resposta;
        if (acao == NsEnvio + "/ServicoEnviarLoteEventos/EnviarLoteEventos")
            resposta = Envelope(NsEnvio, "EnviarLoteEventos", EnviarLote(pedido));
        else if (acao == NsConsulta + "/ServicoConsultarLoteEventos/ConsultarLoteEventos")
            resposta = Envelope(NsConsulta, "ConsultarLoteEventos", ConsultarLote(pedido));
        else if (acao == NsReinf + "RecepcaoLoteReinf/ReceberLoteEventos")
            resposta = Envelope(NsReinf, "ReceberLoteEventos", ReceberLoteReinf(pedido));
        else
        {
            contexto.Response.StatusCode = 500;
            resposta = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Client</faultcode>"
                     + "<faultstring>SOAPAction desconhecida: " + System.Security.SecurityElement.Escape(acao) + "</faultstring></s:Fault></s:Body></s:Envelope>";
        }
        byte[] corpo = Encoding.UTF8.GetBytes(resposta);
        contexto.Response.ContentType = "text/xml; charset=utf-8";
        contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
        contexto.Response.Close();
    }

    static string Envelope(string ns, string operacao, XElement resultado)
    {
        XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/", n = ns;
        return new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", s.NamespaceName),
            new XElement(s + "Body", new XElement(n + (operacao + "Response"), new XElement(n + (operacao + "Result"), resultado)))).ToString(SaveOptions.DisableFormatting);
    }

    static IEnumerable<XmlElement> Elementos(XmlNode pai, string nome)
    {
        return pai == null ? Enumerable.Empty<XmlElement>() : pai.SelectNodes(".//*[local-name()='" + nome + "']").Cast<XmlElement>();
    }

    static XElement Copia(XmlElement elemento, XNamespace ns)
    {
        return elemento == null ? null : new XElement(ns + elemento.LocalName, elemento.ChildNodes.OfType<XmlElement>().Select(e => new XElement(ns + e.LocalName, e.InnerText)));
    }

    static XElement Ocorrencia(XNamespace ns, int codigo, string descricao, string localizacao)
    {
        return new XElement(ns + "ocorrencias", new XElement(ns + "ocorrencia",
            new XElement(ns + "tipo", 1), new XElement(ns + "codigo", codigo), new XElement(ns + "descricao", descricao), new XElement(ns + "localizacao", localizacao)));
    }

    static string Agora()
    {
        return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
    }

    /// <summary>O elemento raiz do evento (eSocial ou Reinf) dentro do seu elemento evento, num documento só seu.</summary>
    static XmlDocument Evento(XmlElement evento)
    {
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        XmlElement raiz = evento.ChildNodes.OfType<XmlElement>().FirstOrDefault();
        if (raiz != null)
            doc.AppendChild(doc.ImportNode(raiz, true));
        return doc;
    }

    static bool AssinaturaValida(XmlDocument evento)
    {
        try
        {
            XmlElement assinatura = evento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0] as XmlElement;
            if (assinatura == null)
                return false;
            SignedXml signedXml = new SignedXml(evento);
            signedXml.LoadXml(assinatura);
            return signedXml.CheckSignature();
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    static string Hash(XmlDocument evento)
    {
        using (SHA256 sha = SHA256.Create())
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(evento.OuterXml)));
    }

    XElement EnviarLote(XmlDocument pedido)
    {
        XNamespace ns = "http://www.esocial.gov.br/schema/lote/eventos/envio/retornoEnvio/v1_1_0";
        XmlElement lote = Elementos(pedido, "envioLoteEventos").FirstOrDefault();
        XmlElement[] eventos = Elementos(lote, "evento").ToArray();
        XElement retorno = new XElement(ns + "retornoEnvioLoteEventos",
            Copia(Elementos(lote, "ideEmpregador").FirstOrDefault(), ns), Copia(Elementos(lote, "ideTransmissor").FirstOrDefault(), ns));
        if (eventos.Length == 0)
        {
            retorno.Add(new XElement(ns + "status", new XElement(ns + "cdResposta", 401), new XElement(ns + "descResposta", "Lote Incorreto - Erro preenchimento."),
                Ocorrencia(ns, 107, lote == null ? "O lote não pôde ser lido." : "O lote não possui eventos.", "envioLoteEventos")));
            return new XElement(ns + "eSocial", retorno);
        }
        string protocolo;
        lock (lotes)
        {
            string tpInsc = Elementos(Elementos(lote, "ideEmpregador").FirstOrDefault(), "tpInsc").Select(e => e.InnerText).FirstOrDefault() ?? "1";
            protocolo = "1." + tpInsc + "." + DateTime.Now.ToString("yyyyMM") + "." + Interlocked.Increment(ref sequencia).ToString("D19");
            lotes[protocolo] = eventos;
        }
        retorno.Add(new XElement(ns + "status", new XElement(ns + "cdResposta", 201), new XElement(ns + "descResposta", "Lote Recebido com Sucesso.")),
            new XElement(ns + "dadosRecepcaoLote", new XElement(ns + "dhRecepcao", Agora()), new XElement(ns + "versaoAplicativoRecepcao", Versao), new XElement(ns + "protocoloEnvio", protocolo)));
        return new XElement(ns + "eSocial", retorno);
    }

    XElement ConsultarLote(XmlDocument pedido)
    {
        XNamespace ns = "http://www.esocial.gov.br/schema/lote/eventos/envio/retornoProcessamento/v1_0_0";
        XNamespace nsEvento = "http://www.esocial.gov.br/schema/evt/retornoEvento/v1_2_1";
        string protocolo = Elementos(pedido, "protocoloEnvio").Select(e => e.InnerText.Trim()).FirstOrDefault() ?? "";
        XmlElement[] eventos;
        lock (lotes)
            lotes.TryGetValue(protocolo, out eventos);
        XElement retorno = new XElement(ns + "retornoProcessamentoLoteEventos");
        if (eventos == null)
        {
            retorno.Add(new XElement(ns + "status", new XElement(ns + "cdResposta", 501), new XElement(ns + "descResposta", "Solicitação de consulta incorreta - Erro preenchimento."),
                Ocorrencia(ns, 501, "Protocolo " + protocolo + " não encontrado.", "protocoloEnvio")));
            return new XElement(ns + "eSocial", retorno);
        }
        XElement retornoEventos = new XElement(ns + "retornoEventos");
        foreach (XmlElement evento in eventos)
        {
            XmlDocument doc = Evento(evento);
            // Only the XML signature of each event is checked, and only when the batch is queried.
            // The event content is never validated against the event schemas, which the eSocial
            // service does.
            bool valido = AssinaturaValida(doc);
            string id = evento.GetAttribute("Id");
            XElement processamento = new XElement(nsEvento + "processamento",
                new XElement(nsEvento + "cdResposta", valido ? 201 : 401),
                new XElement(nsEvento + "descResposta", valido ? "Sucesso." : "Evento com erro."),
                new XElement(nsEvento + "versaoAppProcessamento", Versao),
                new XElement(nsEvento + "dhProcessamento", Agora()),
                valido ? null : Ocorrencia(nsEvento, 142, "Assinatura do evento inválida.", "Signature"));
            // Every query draws a new number from the shared sequence. Querying the same protocol
            // twice therefore gives new receipt numbers and processing times, whereas eSocial
            // keeps the receipt it issued for an event.
            XElement recibo = valido ? new XElement(nsEvento + "recibo", new XElement(nsEvento + "nrRecibo", "1.1." + Interlocked.Increment(ref sequencia).ToString("D19")), new XElement(nsEvento + "hash", Hash(doc))) : null;
            retornoEventos.Add(new XElement(ns + "evento", new XAttribute("Id", id), new XElement(ns + "retornoEvento",
                new XElement(nsEvento + "eSocial", new XElement(nsEvento + "retornoEvento", new XAttribute("Id", id), processamento, recibo)))));
        }
        retorno.Add(new XElement(ns + "status", new XElement(ns + "cdResposta", 201), new XElement(ns + "descResposta", "Lote processado com sucesso.")),
            new XElement(ns + "dadosRecepcaoLote", new XElement(ns + "protocoloEnvio", protocolo)), retornoEventos);
        return new XElement(ns + "eSocial", retorno);
    }

    XElement ReceberLoteReinf(XmlDocument pedido)
    {
        XNamespace ns = "http://www.reinf.esocial.gov.br/schemas/retornoLoteEventos/v1_05_01";
        XNamespace nsTotal = "http://www.reinf.esocial.gov.br/schemas/evtTotal/v1_05_01";
        XmlElement[] eventos = Elementos(Elementos(pedido, "loteEventos").FirstOrDefault(), "evento").ToArray();
        XElement retornoEventos = new XElement(ns + "retornoEventos");
        bool todosValidos = eventos.Length > 0;
        foreach (XmlElement evento in eventos)
        {
            XmlDocument doc = Evento(evento);
            // As with eSocial batches, only the signature decides success here. No schema or
            // content check is done, unlike the Reinf service.
            bool valido = AssinaturaValida(doc);
            todosValidos &= valido;
            int numero = Interlocked.Increment(ref sequencia);
            retornoEventos.Add(new XElement(ns + "evento", new XAttribute("id", evento.GetAttribute("id")),
                new XElement(nsTotal + "Reinf", new XElement(nsTotal + "evtTotal", new XAttribute("id", "ID" + numero.ToString("D34")),
                    new XElement(nsTotal + "ideRecRetorno", new XElement(nsTotal + "ideStatus",
                        new XElement(nsTotal + "cdRetorno", valido ? 0 : 1),
                        new XElement(nsTotal + "descRetorno", valido ? "SUCESSO" : "ERRO"),
                        valido ? null : new XElement(nsTotal + "regOcorrs", new XElement(nsTotal + "tpOcorr", 1), new XElement(nsTotal + "localErroAviso", "Signature"),
                            new XElement(nsTotal + "codResp", "MS0030"), new XElement(nsTotal + "dscResp", "Assinatura do evento inválida.")))),
                    new XElement(nsTotal + "infoRecEv", new XElement(nsTotal + "dhProcess", Agora()), new XElement(nsTotal + "hash", Hash(doc))),
                    valido ? new XElement(nsTotal + "infoTotal", new XElement(nsTotal + "nrRecArqBase", numero + "-" + DateTime.Now.ToString("yyyyMM") + "-" + numero.ToString("D4"))) : null))));
        }
        return new XElement(ns + "Reinf", new XElement(ns + "retornoLoteEventos",
            new XElement(ns + "status", new XElement(ns + "cdStatus", todosValidos ? 0 : 1),
                new XElement(ns + "descRetorno", eventos.Length == 0 ? "Lote sem eventos." : todosValidos ? "SUCESSO" : "ERRO")),
            retornoEventos));
    }
}
