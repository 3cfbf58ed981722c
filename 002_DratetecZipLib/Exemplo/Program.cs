// Exemplo: faz a parte do programa chamador, como um cliente COM faria pelo ProgId DratetecZipLib.DratetecZip.
// Uso: mono ExemploZip.exe ARQUIVO.zip PASTA_DESTINO ARQUIVO1 [ARQUIVO2 ...]
using System;
using System.IO;
using DratetecZipLib;

class Program
{
    static int Main(string[] args)
    {
        // With fewer than three arguments there is no file to add, so the usage line is printed
        // and the process exits with code 1.
        if (args.Length < 3)
        {
            Console.WriteLine("Uso: ExemploZip.exe ARQUIVO.zip PASTA_DESTINO ARQUIVO1 [ARQUIVO2 ...]");
            return 1;
        }
        DratetecZip zip = new DratetecZip();
        Console.WriteLine("Version() = " + zip.Version());
        // The archive is opened with mode 1 for the Zip calls, then closed and reopened with mode
        // 2 for listing, testing and extracting.
        Console.WriteLine("Open(" + args[0] + ", 1) = \"" + zip.Open(args[0], 1) + "\"");
        for (int i = 2; i < args.Length; i++)
            Console.WriteLine("Zip(" + args[i] + ") = \"" + zip.Zip(args[i], "arquivos/" + Path.GetFileName(args[i])) + "\"");
        zip.Close();
        Console.WriteLine("Close()");
        Console.WriteLine("Open(" + args[0] + ", 2) = \"" + zip.Open(args[0], 2) + "\"");
        string[] entradas = zip.ZipEntries();
        Console.WriteLine("ZipEntries() = " + string.Join(", ", entradas));
        for (int i = 2; i < args.Length; i++)
        {
            // This must rebuild the same entry name used when zipping, or Test and UnZip look up
            // an entry that does not exist.
            string nome = "arquivos/" + Path.GetFileName(args[i]);
            Console.WriteLine("Test(" + args[i] + ", " + nome + ") = \"" + zip.Test(args[i], nome) + "\"");
            Console.WriteLine("UnZip(" + args[1] + ", " + nome + ") = \"" + zip.UnZip(args[1], nome) + "\"");
        }
        zip.Close();
        return 0;
    }
}
