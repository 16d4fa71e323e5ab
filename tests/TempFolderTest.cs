/*
 * Base class for the tests. Each test instance gets its own random folder under the system temp
 * path; the constructor creates it and Dispose, which xUnit calls after each test, deletes it with
 * everything inside. Helpers write files and empty folders below that root and list the file
 * entries of an archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace Dorlania.STDB.Common.SprOperator.Tests
{
    /// <summary>
    /// テストごとに新しい一時フォルダを用意し、終了時に削除する
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TempFolderTest()
        {
            System.IO.Directory.CreateDirectory(Root);
        }

        public void Dispose()
        {
            // The recursive delete also removes archives and extracted folders that the test left
            // behind.
            System.IO.Directory.Delete(Root, true);
        }

        /// <summary>
        /// Root からの相対パスにファイルを書き、フルパスを返す
        /// </summary>
        protected string Write(string relativePath, string text = "x")
        {
            string path = Path.Combine(Root, relativePath);
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Root の下に空のフォルダを作り、フルパスを返す
        /// </summary>
        protected string Folder(string relativePath)
        {
            return System.IO.Directory.CreateDirectory(Path.Combine(Root, relativePath)).FullName;
        }

        /// <summary>
        /// アーカイブのファイルエントリ(フォルダを除く)を名前順に返す
        /// </summary>
        protected static List<ZipEntry> FileEntries(string archivePath)
        {
            ReadOptions opt = new ReadOptions();
            // Shift_JIS decoding makes Japanese entry names read back as they were written.
            opt.Encoding = System.Text.Encoding.GetEncoding("shift_jis");
            using (ZipFile zip = ZipFile.Read(archivePath, opt))
            {
                // Folder entries are dropped and names are sorted ordinally, which gives
                // assertions a stable order. The list is built before the archive is disposed.
                return zip.Where(e => !e.IsDirectory).OrderBy(e => e.FileName, StringComparer.Ordinal).ToList();
            }
        }
    }
}
