/*
 * Exposes zip archive handling to COM clients through one shared archive. Open must run first; Zip
 * then adds files, Test and UnZip read entries back, ZipEntries lists them, and Close releases the
 * archive. The open mode must suit the call, since adding entries needs a created archive. Most
 * methods catch exceptions and return the message as a string, so callers check the result rather
 * than handle errors.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DratetecZipLib
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("DratetecZipLib.DratetecZip")]
    [ComSourceInterfaces(typeof(IDratetecZip))]
    public class DratetecZip : IDratetecZip
    {
        /// <summary>
        /// Static, so every DratetecZip instance in the process shares this one archive. Opening a
        /// second archive replaces the first for all callers.
        /// </summary>
        public static ZipArchive ZipArchiveProperty;
        /// <summary>
        /// COM activation needs this public parameterless constructor; it holds no state, as
        /// everything lives in the static field.
        /// </summary>
        public DratetecZip()
        {
        }
        /// <summary>
        /// Mode 1 creates a new archive and mode 2 opens one read-only. Any other mode leaves the
        /// current archive unchanged. Modes 1 and 2 first close the archive left open, if any. An
        /// empty return string means success; otherwise it holds an error message.
        /// </summary>
        public string Open(string backupPath, int mode)
        {
            string mensagemErro = "";
            // Unlike the other methods, exceptions here are not caught, so a bad path or locked
            // file reaches the caller as a COM error.
            switch (mode)
            {
                case 1:
                    ZipArchiveProperty?.Dispose();
                    ZipArchiveProperty = ZipFile.Open(backupPath, ZipArchiveMode.Create);
                    break;
                case 2:
                    ZipArchiveProperty?.Dispose();
                    ZipArchiveProperty = ZipFile.OpenRead(backupPath);
                    break;
                default:
                    mensagemErro = "Modo inválido";
                    break;
            }
            return mensagemErro;
        }

        public void Close()
        {
            // Throws if no archive was ever opened. The field keeps pointing at the disposed
            // archive until the next Open replaces it.
            ZipArchiveProperty.Dispose();
        }

        public string Zip(string filePath, string zipRelativeName)
        {
            string mensagemErro = "";
            try
            {
                // A read-only archive from mode 2, or no open archive, yields a message here
                // instead of an exception.
                ZipFileExtensions.CreateEntryFromFile(ZipArchiveProperty, filePath, zipRelativeName);
            }
            catch (Exception ex)
            {
                mensagemErro = ex.Message;
            }
            return mensagemErro;
        }

        public string Test(string orginalFilePath, string zipRelativeName)
        {
            string mensagemErro = "";
            try
            {
                // The checks run in order and the first failure wins: missing arguments, missing
                // source file, missing entry, then differing length. The entry is extracted and
                // compared only when all of them pass.
                if (string.IsNullOrEmpty(orginalFilePath))
                {
                    mensagemErro = "O caminho do arquivo original não foi informado.";
                    return mensagemErro;
                }
                if (string.IsNullOrEmpty(zipRelativeName))
                {
                    mensagemErro = "O caminho relativo do arquivo dentro do zip não foi informado.";
                    return mensagemErro;
                }
                FileInfo fileInfoOriginal = new FileInfo(orginalFilePath);
                ZipArchiveEntry zipArchiveEntry = ZipArchiveProperty.GetEntry(zipRelativeName);
                if (!fileInfoOriginal.Exists)
                {
                    mensagemErro = string.Format("Arquivo {0} não encontrado na pasta raiz.", orginalFilePath);
                }
                else if (zipArchiveEntry == null)
                {
                    mensagemErro = string.Format("Arquivo {0} não encontrado no arquivo zip.", zipRelativeName);
                }
                else if (zipArchiveEntry.Length != fileInfoOriginal.Length)
                {
                    mensagemErro = string.Format("Arquivo {0} com tamanho diferente entre o arquivo zip e a pasta raiz.", zipRelativeName);
                }
                else
                {
                    // The entry is extracted under the temp folder, keeping its inner path. A name
                    // with .. segments that resolves outside that folder is refused before
                    // anything is written.
                    string extractPath = Path.GetFullPath(Path.Combine(Path.GetTempPath(), zipArchiveEntry.FullName));
                    if (!IsInsideFolder(extractPath, Path.GetTempPath()))
                    {
                        mensagemErro = string.Format("Arquivo {0} com caminho inválido no arquivo zip.", zipRelativeName);
                        return mensagemErro;
                    }
                    string directoryName = Path.GetDirectoryName(extractPath);
                    // The topmost folder that the extraction creates, removed again at the end.
                    string pastaCriada = null;
                    // Walks up from the target folder to the first existing one, remembering the
                    // last missing ancestor. With temp folder T, entry a/b/f.txt and neither
                    // folder present, this gives T\a\b, then T\a, and stops at T; deleting T\a
                    // later removes both.
                    for (string pasta = directoryName; !Directory.Exists(pasta); pasta = Path.GetDirectoryName(pasta))
                        pastaCriada = pasta;
                    if (!Directory.Exists(directoryName))
                        Directory.CreateDirectory(directoryName);
                    zipArchiveEntry.ExtractToFile(extractPath, true);
                    FileInfo fileInfoExtracted = new FileInfo(extractPath);
                    using (FileStream fsOriginal = fileInfoOriginal.OpenRead())
                    {
                        using (FileStream fsExtracted = fileInfoExtracted.OpenRead())
                        {
                            // The length check above makes both files the same size, so one count
                            // serves both streams. For 20 bytes there are 3 rounds; the last read
                            // fills 4 bytes, and the other 4 keep the previous round's bytes in
                            // both buffers.
                            int numIteracao = (int)Math.Ceiling(fileInfoOriginal.Length / 8.0);
                            byte[] bFileOriginal = new byte[8];
                            byte[] bFileExtracted = new byte[8];
                            for (int i = 0; i < numIteracao; i++)
                            {
                                fsOriginal.Read(bFileOriginal, 0, 8);
                                fsExtracted.Read(bFileExtracted, 0, 8);
                                // Each 8-byte block is compared as one Int64, and the first
                                // differing block ends the loop.
                                Int64 int64fileOriginal = BitConverter.ToInt64(bFileOriginal, 0);
                                Int64 int64fileExtracted = BitConverter.ToInt64(bFileExtracted, 0);
                                if (int64fileOriginal != int64fileExtracted)
                                {
                                    mensagemErro = string.Format("Arquivo {0} com conteúdo diferente entre o arquivo zip e a pasta raiz.", zipRelativeName);
                                    break;
                                }
                            }
                        }
                    }
                    // The temporary copy and the folders made for it are deleted whether or not the
                    // contents matched.
                    fileInfoExtracted.Delete();
                    if (pastaCriada != null)
                        Directory.Delete(pastaCriada, true);
                }
            }
            catch (Exception ex)
            {
                mensagemErro = string.Format("Ocorreu um erro durante o teste do arquivo {0}. #Erro: {1}", zipRelativeName, ex.Message);
            }
            return mensagemErro;
        }

        public string UnZip(string extractPath, string zipRelativeName)
        {
            string mensagemErro = "";
            try
            {
                // An unknown name gives a null entry, which ends up as an exception message.
                ZipArchiveEntry zipArchiveEntry = ZipArchiveProperty.GetEntry(zipRelativeName);
                string destinationPath = Path.GetFullPath(Path.Combine(extractPath, zipArchiveEntry.FullName));
                string destinationPathDirectory = Path.GetDirectoryName(destinationPath);
                // An entry that resolves outside extractPath is skipped without writing, and the
                // method still returns an empty string.
                if (IsInsideFolder(destinationPath, extractPath))
                {
                    if (!Directory.Exists(destinationPathDirectory))
                        Directory.CreateDirectory(destinationPathDirectory);
                    zipArchiveEntry.ExtractToFile(destinationPath, true);
                }

            }
            catch (Exception ex)
            {
                mensagemErro = ex.Message;
            }
            return mensagemErro;
        }

        private static bool IsInsideFolder(string fullPath, string baseFolder)
        {
            // An empty base means the current directory. The trailing separator keeps a sibling
            // such as C:\Temp2\x from matching C:\Temp. The match ignores case, and fullPath must
            // already be a full path.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                fullBase += Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        public string[] ZipEntries()
        {
            string[] arrayResult = null;
            string mensagemErro = "";
            try
            {
                // Lists the full inner path of every entry; the result is null if no archive is
                // open or it was disposed.
                arrayResult = ZipArchiveProperty.Entries.Select(e => e.FullName).ToArray();
            }
            catch (Exception ex)
            {
                mensagemErro = ex.Message;
            }
            return arrayResult;
        }

        public string Version()
        {
            Version objVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // All four version parts are always shown, for example 1.0.0.0.
            return string.Format("{0}.{1}.{2}.{3}", objVersion.Major, objVersion.Minor, objVersion.Build, objVersion.Revision);
        }

    }
}
