// Exemplo: faz a parte do programa chamador, como um cliente COM faria pelo ProgId DratetecComunicacao.Principal.
// Uso, na pasta do programa (onde estão eSocial.xml e Schemas/): mono ExemploComunicacao.exe "CN=Subject" evento.xml
using System;
using System.IO;
using System.Xml;
using Desenvolvimento_Comunicacao;

class Program
{
    /// <summary>
    /// Runs one event end to end: it sets the certificate subject, then signs and validates the
    /// event, wraps it in a batch, sends it and queries the batch by protocol. It returns 1 when
    /// arguments are missing, 2 on a send error, and 0 otherwise.
    /// </summary>
    static int Main(string[] args)
    {
        // Both arguments are required: the certificate subject and the path of the event XML.
        if (args.Length < 2)
        {
            Console.WriteLine("Uso: ExemploComunicacao.exe \"CN=Subject do certificado\" evento.xml");
            return 1;
        }
        Principal principal = new Principal();
        Console.WriteLine("BuscaConfiguracaoCertificado = " + principal.BuscaConfiguracaoCertificado(args[0], 1));

        string xml = File.ReadAllText(args[1]);
        // The event number from GetCodigo is reused for signing, validation and the batch evento
        // Id.
        int evento = principal.GetCodigo(xml, 1);
        string assinado, retornos, tpInsc, nrInsc;
        principal.AssinaXML(evento, xml, out assinado, 1);
        // Only a non-empty result counts as signed, and the run continues either way.
        Console.WriteLine("Evento " + evento + " assinado: " + (assinado != ""));
        Console.WriteLine("ValidaXML = " + principal.ValidaXML(evento, assinado, true, out retornos, false, 1) + " " + retornos);

        // PreserveWhitespace stops the signed element from being reformatted when its OuterXml is
        // copied into the batch, which would change the signed content.
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(assinado);
        principal.GetCabecalhoEnvio(assinado, out tpInsc, out nrInsc, 1);
        // The same inscription type and number fill both ideEmpregador and ideTransmissor.
        string ide = "<tpInsc>" + tpInsc + "</tpInsc><nrInsc>" + nrInsc + "</nrInsc>";
        string lote = "<eSocial xmlns=\"http://www.esocial.gov.br/schema/lote/eventos/envio/v1_1_1\"><envioLoteEventos grupo=\"1\">"
                    + "<ideEmpregador>" + ide + "</ideEmpregador><ideTransmissor>" + ide + "</ideTransmissor><eventos><evento Id=\""
                    + principal.getID(evento, assinado, 1) + "\">" + doc.DocumentElement.OuterXml + "</evento></eventos></envioLoteEventos></eSocial>";

        string envelope, erro, cd, desc, app, dh, protocolo, ocorrencias, recibo, hash;
        // A non-empty erro ends the run with exit code 2, before the return is parsed.
        string retorno = principal.EnviarLote(lote, out envelope, out erro, 1, 1);
        if (erro != "")
        {
            Console.WriteLine("EnviarLote: erro " + erro);
            return 2;
        }
        principal.RetornoEnvioEvento(retorno, out cd, out desc, out app, out dh, out protocolo, out ocorrencias);
        Console.WriteLine("RetornoEnvioEvento: " + cd + " " + desc + " " + dh + " " + ocorrencias);
        // The protocolo from RetornoEnvioEvento is overwritten by this value, and this value is
        // the one used for the query.
        protocolo = principal.getProtocoloRecebimento(retorno);
        Console.WriteLine("Protocolo: " + protocolo);

        string consulta = principal.ConsultaLote(protocolo, 1);
        // The QuebraXML result is split on line breaks with empty entries dropped, and each
        // remaining piece is read as one evento.
        foreach (string ev in principal.QuebraXML(consulta, "evento", "").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
        {
            principal.RetornoProcessamento(ev, out cd, out desc, out app, out dh, out ocorrencias, out recibo, out hash);
            Console.WriteLine("RetornoProcessamento: " + cd + " " + desc + " " + dh + " recibo " + recibo + " hash " + hash + " " + ocorrencias);
        }
        return 0;
    }
}
