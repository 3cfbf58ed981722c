/*
 * Exercises the zip wrapper through calls that return strings, where an empty string means success
 * and any other text is the error message. xUnit creates a fresh instance for each test, so each
 * test gets its own temporary folder holding one text file and one 1000-byte file, and Dispose
 * deletes that folder. Most tests first write backup.zip through CriaZip and then reopen it in
 * mode 2 to list, compare or extract entries. In these tests mode 1 writes and mode 2 reads.
 * Parallel test runs are turned off for the whole assembly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DratetecZipLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ZipTests : IDisposable
{
    /// <summary>
    /// The Guid gives each test instance its own folder, so no test sees another test's files.
    /// </summary>
    readonly string pasta = Path.Combine(Path.GetTempPath(), "ziptestes-" + Guid.NewGuid().ToString("N"));
    readonly string arquivoZip, a, b;
    readonly DratetecZip zip = new DratetecZip();

    public ZipTests()
    {
        Directory.CreateDirectory(pasta);
        arquivoZip = Path.Combine(pasta, "backup.zip");
        a = Path.Combine(pasta, "a.txt");
        b = Path.Combine(pasta, "b.dat");
        File.WriteAllText(a, "conteúdo de a, com mais de oito bytes");
        // The byte cast wraps, so index 256 becomes 0 again and the file repeats 0 to 255. At 1000
        // bytes it differs in size from a.txt, which is 38 bytes in UTF-8.
        File.WriteAllBytes(b, Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray());
    }

    public void Dispose()
    {
        Directory.Delete(pasta, true);
    }

    void CriaZip()
    {
        Assert.Equal("", zip.Open(arquivoZip, 1));
        Assert.Equal("", zip.Zip(a, "a.txt"));
        Assert.Equal("", zip.Zip(b, "dados/b.dat"));
        // The zip is only expected to be complete once Close has run. The test below checks the
        // file only after this call.
        zip.Close();
    }

    [Fact]
    public void Cria_um_zip_valido_no_Close()
    {
        CriaZip();
        using (ZipArchive lido = ZipFile.OpenRead(arquivoZip))
        {
            Assert.Equal(new[] { "a.txt", "dados/b.dat" }, lido.Entries.Select(e => e.FullName));
            // Asking for 2000 bytes and comparing the result with the 1000-byte original proves
            // that the entry holds exactly those bytes and nothing more, since ReadBytes stops at
            // the end of the stream.
            Assert.Equal(File.ReadAllBytes(b), new BinaryReader(lido.GetEntry("dados/b.dat").Open()).ReadBytes(2000));
        }
    }

    [Fact]
    public void Lista_as_entradas()
    {
        CriaZip();
        Assert.Equal("", zip.Open(arquivoZip, 2));
        Assert.Equal(new[] { "a.txt", "dados/b.dat" }, zip.ZipEntries());
        zip.Close();
    }

    [Fact]
    public void Test_compara_cada_entrada_com_o_original()
    {
        CriaZip();
        Assert.Equal("", zip.Open(arquivoZip, 2));
        Assert.Equal("", zip.Test(a, "a.txt"));
        Assert.Equal("", zip.Test(b, "dados/b.dat"));
        Assert.Equal("O caminho do arquivo original não foi informado.", zip.Test("", "a.txt"));
        Assert.Equal("O caminho relativo do arquivo dentro do zip não foi informado.", zip.Test(a, ""));
        string faltando = Path.Combine(pasta, "nao-existe.txt");
        Assert.Equal("Arquivo " + faltando + " não encontrado na pasta raiz.", zip.Test(faltando, "a.txt"));
        Assert.Equal("Arquivo x.txt não encontrado no arquivo zip.", zip.Test(a, "x.txt"));
        // Comparing a.txt (38 bytes) against the 1000-byte entry trips the size check before any
        // content is read.
        Assert.Equal("Arquivo dados/b.dat com tamanho diferente entre o arquivo zip e a pasta raiz.", zip.Test(a, "dados/b.dat"));
        byte[] alterado = File.ReadAllBytes(b);
        // Flipping the lowest bit of byte 997 (229 becomes 228) keeps the length at 1000. Only the
        // content comparison can then catch the change.
        alterado[997] ^= 1;
        File.WriteAllBytes(b, alterado);
        Assert.Equal("Arquivo dados/b.dat com conteúdo diferente entre o arquivo zip e a pasta raiz.", zip.Test(b, "dados/b.dat"));
        zip.Close();
    }

    [Fact]
    public void UnZip_extrai_mantendo_o_caminho()
    {
        CriaZip();
        string destino = Path.Combine(pasta, "destino");
        Assert.Equal("", zip.Open(arquivoZip, 2));
        Assert.Equal("", zip.UnZip(destino, "dados/b.dat"));
        zip.Close();
        // The relative entry path is rebuilt under destino, so a "dados" subfolder is created
        // there.
        Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(destino, "dados", "b.dat")));
    }

    [Fact]
    public void Modo_invalido_e_versao()
    {
        // Mode 3 is refused. Version must report the library assembly's own version string.
        Assert.Equal("Modo inválido", zip.Open(arquivoZip, 3));
        Assert.Equal(typeof(DratetecZip).Assembly.GetName().Version.ToString(), zip.Version());
    }
}
