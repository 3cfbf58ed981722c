/*
 * Declares the dual COM interface that the archive class implements. Each member has a fixed
 * dispatch ID, so late-bound callers can reach it by number.
 */
using System;
using System.Runtime.InteropServices;

namespace DratetecZipLib
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDratetecZip
    {
        /// <summary>
        /// DispId 0 also makes Open the default member for late-bound callers.
        /// </summary>
        [DispId(0)]
        string Open(string backupPath, int mode);
        [DispId(1)]
        void Close();
        [DispId(2)]
        string Zip(string filePath, string zipRelativeName);
        [DispId(3)]
        string Test(string orginalFilePath, string zipRelativeName);
        [DispId(4)]
        string UnZip(string extractPath, string zipRelativeName);
        [DispId(5)]
        string[] ZipEntries();
        [DispId(6)]
        string Version();
    }
}
