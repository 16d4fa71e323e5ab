/*
 * Wraps one zip archive at FileName, with entry names encoded as Shift_JIS and a password on the
 * entries it writes. CreateSprFile and SaveSprFile pack a folder into an archive. ExtractSprData,
 * GetFile and GetDirectory unpack all entries, one entry or a pattern-matched set into a
 * directory, each skipping any entry whose path would resolve outside it. CheckNewData and
 * CheckPresenData test for single entries. No method keeps the archive open: each reads or writes
 * it anew, and only FileName and the encoding persist between calls.
 */
using System;
using System.Text;
using System.IO;
using Ionic.Zip;
using Dorlania.STDB.Common.IO;

namespace Dorlania.STDB.Common.SprOperator
{
    /// <summary>
    /// Sprファイルクラス
    /// </summary>
    public class SprFile
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        private string fileName;
        /// <summary>
        /// Empty strings are stored as null, so the IsNullOrEmpty guard at the top of each method
        /// covers both and returns null or false before touching the disk.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    this.fileName = value;
                }
                else
                {
                    this.fileName = null;
                }
            }
        }

        /// <summary>
        /// The same encoding is given when writing and reading, so non-ASCII entry names read back
        /// under the names they were saved with; the name lookups in GetFile and the Check methods
        /// depend on this.
        /// </summary>
        private System.Text.Encoding shift_jisEncoding = System.Text.Encoding.GetEncoding("shift_jis");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SprFile() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sprFilePath">Sprのフォルダパス</param>
        public SprFile(string sprFilePath)
        {
            this.FileName = sprFilePath;
        }

        /// <summary>
        /// 指定したファイルからSprファイルを生成する
        /// </summary>
        /// <param name="savePrtFilePath">保存するPrinTファイル名(フル名)</param>
        /// <param name="createSprFilePath">生成するSprファイル名(フル名)</param>
        /// <returns>エラーメッセージ</returns>
        public string CreateSprFile(string savePrtFilePath, string createSprFilePath)
        {
            // Returns null on success, or a message for the first failed check. The checks run in
            // order: arguments present, file name matching the configured PrinT name
            // case-insensitively, the file existing, and its folder being readable. Only null is
            // rejected here; an empty createSprFilePath passes and fails later in Save, whose
            // message is returned.
            if (createSprFilePath == null)
                return "保存するSprのファイル名が指定されていません。";

            if (savePrtFilePath == null || savePrtFilePath == "")
                return "PrinTが指定されていません。";

            // ToUpper on both sides makes the comparison ignore case, so "document.PRT" matches
            // "Document.prt".
            if (Path.GetFileName(savePrtFilePath).ToUpper() != ConstMembers.SystemDefaultValueList.PrinTFileName.ToUpper())
                return "指定したPrinTファイル名が「Document.prt」ではありません";

            FileInfo prtFileInfo;

            try
            {
                prtFileInfo = new FileInfo(savePrtFilePath);
            }
            catch
            {
                return "保存するPrinTファイル情報の取得に失敗しました。";
            }
            if (!prtFileInfo.Exists)
            {
                return "保存するPrinTファイルが存在しませんでした。";
            }

            DirectoryInfo parentDir;

            try
            {
                parentDir = prtFileInfo.Directory;
            }
            catch
            {
                return "一時ディレクトリ情報の取得に失敗しました。";
            }

            string sRet = null;

            using ( ZipFile zipfile = new Ionic.Zip.ZipFile(this.shift_jisEncoding) )
            {
                try
                {
                    // The password applies only to entries added after it is set, so it is set
                    // first. Reads in this class set the same password before extracting.
                    zipfile.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";
                    // Adds every file under the prt file's folder, subfolders included, except
                    // names matching *.sprx, placed at the archive root.
                    zipfile.AddSelectedFiles("name != *.sprx", parentDir.FullName, "", true);
                    zipfile.Save(createSprFilePath);
                }
                catch (Exception ex)
                {
                    sRet = ex.Message;
                }
            }

            return sRet;
        }

        /// <summary>
        /// 設定されているSprファイルを解凍する
        /// </summary>
        /// <param name="targetDirectoryPath">解凍先の親ディレクトリパス</param>
        /// <returns>解凍されたディレクトリパス</returns>
        public string ExtractSprData(string targetDirectoryPath)
        {
            // Unpacks every entry into the directory that CreateRandomNameDirecory returns for
            // targetDirectoryPath and returns that directory's path. The result is null when
            // FileName is unset, the target folder is missing, that call throws, or reading or
            // extraction throws.
            if (String.IsNullOrEmpty(this.fileName))
            {
                return null;
            }
            string dirPath = null;
            DirectoryInfo targetInfo;
            try
            {
                targetInfo = new DirectoryInfo(targetDirectoryPath);
            }
            catch
            {
                return dirPath;
            }
            if (targetInfo.Exists)
            {
                DirectoryInfo randomDirectory;

                try
                {
                    // Any exception from making the extraction directory ends the method with null
                    // before the archive is opened.
                    randomDirectory = Dorlania.STDB.Common.IO.Directory.CreateRandomNameDirecory(targetDirectoryPath);
                }
                catch
                {
                    return null;
                }

                if (System.IO.Directory.Exists(randomDirectory.FullName))
                {
                    ReadOptions opt = new ReadOptions();
                    opt.Encoding = this.shift_jisEncoding;

                    try
                    {

                        using (ZipFile zip = ZipFile.Read(this.FileName, opt))
                        {
                            // 既存ファイルがある場合は上書きする
                            zip.ExtractExistingFile = Ionic.Zip.ExtractExistingFileAction.OverwriteSilently;
                            zip.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";

                            foreach (ZipEntry targetEntry in zip)
                            {
                                // An entry whose resolved path falls outside the extraction
                                // directory is skipped without error; the remaining entries are
                                // still extracted.
                                if (!IsInsideDirectory(randomDirectory.FullName, targetEntry.FileName))
                                {
                                    continue;
                                }
                                //ディレクトリだろうとファイルだろうと関係なく上書きする
                                targetEntry.Extract(randomDirectory.FullName, zip.ExtractExistingFile);
                            }
                        }

                        // Set only after the loop has finished, so an exception on any entry
                        // leaves the result null, even though earlier entries were already
                        // written.
                        dirPath = randomDirectory.FullName;

                    }
                    catch
                    {
                        dirPath = null;
                    }
                }
            }
            return dirPath;
        }

        /// <summary>
        /// 指定したファイルの情報を取得できるパスを取得する
        /// </summary>
        /// <param name="extractFileName">抽出するファイル名</param>
        /// <param name="targetDirectoryPath">解凍するディレクトリパス</param>
        /// <returns>ファイルパス</returns>
        public string GetFile(string extractFileName, string targetDirectoryPath)
        {
            // Extracts one entry, found by its exact archive name, directly into
            // targetDirectoryPath, overwriting an existing file, and returns the extracted file's
            // full path, or null on any failure.
            if (String.IsNullOrEmpty(this.fileName))
            {
                return null;
            }
            string ret = null;
            DirectoryInfo targetInfo;
            try
            {
                targetInfo = new DirectoryInfo(targetDirectoryPath);
            }
            catch
            {
                return ret;
            }

            if (!targetInfo.Exists)
            {
                return ret;
            }

            ReadOptions opt = new ReadOptions();
            opt.Encoding = this.shift_jisEncoding;

            try
            {
                using (ZipFile zip = ZipFile.Read(this.FileName, opt))
                {
                    zip.ExtractExistingFile = Ionic.Zip.ExtractExistingFileAction.OverwriteSilently;
                    zip.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";
                    // The indexer gives null for a name the archive lacks, which leads to a null
                    // result without an exception.
                    ZipEntry targetEntry = zip[extractFileName];
                    if (targetEntry != null && IsInsideDirectory(targetInfo.FullName, targetEntry.FileName))
                    {
                        targetEntry.Extract(targetInfo.FullName, zip.ExtractExistingFile);
                        string fullName = Path.Combine(targetInfo.FullName, targetEntry.FileName);
                        // The path is returned only when a file exists there afterwards, so a
                        // directory entry gives null.
                        if (File.Exists(fullName))
                        {
                            ret = fullName;
                        }
                    }
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// 指定したディレクトリの情報を取得できるフォルダ名を取得する
        /// </summary>
        /// <param name="extractDirectoryName">抽出するディレクトリ名(正規表現)</param>
        /// <param name="targetDirectoryPath">解凍するディレクトリパス</param>
        /// <returns>ディレクトリパス</returns>
        public string GetDirectory(string extractDirectoryName, string targetDirectoryPath)
        {
            // Extracts every entry whose name the regex matches anywhere in it, since IsMatch is
            // unanchored: the pattern "img/" takes "img/a.png" and also "old/img/b.png".
            // Extraction goes straight into targetDirectoryPath.
            if (String.IsNullOrEmpty(this.fileName))
            {
                return null;
            }
            string ret = null;
            DirectoryInfo targetInfo;
            try
            {
                targetInfo = new DirectoryInfo(targetDirectoryPath);
            }
            catch
            {
                return ret;
            }

            if (!targetInfo.Exists)
            {
                return ret;
            }

            ReadOptions opt = new ReadOptions();
            opt.Encoding = this.shift_jisEncoding;

            string filePath;
            System.Text.RegularExpressions.Regex reg;

            try
            {
                using (ZipFile zip = ZipFile.Read(this.FileName, opt))
                {
                    zip.ExtractExistingFile = Ionic.Zip.ExtractExistingFileAction.OverwriteSilently;
                    zip.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";

                    filePath = "";
                    // An invalid pattern throws here; the catch turns that into a null result.
                    reg = new System.Text.RegularExpressions.Regex(extractDirectoryName);
                    foreach (ZipEntry e in zip)
                    {
                        filePath = e.FileName;
                        if( reg.IsMatch(filePath) && IsInsideDirectory(targetInfo.FullName, filePath))
                        {
                            e.Extract(targetInfo.FullName, zip.ExtractExistingFile);
                        }
                    }
                    // The returned path is the target folder joined with the pattern text itself,
                    // so a result comes back only when a folder with that literal name exists
                    // after extraction.
                    string dirPath = Path.Combine(targetInfo.FullName, extractDirectoryName);

                    if(dirPath != null)
                    {
                        dirPath = Path.GetFullPath(dirPath);
                        if(System.IO.Directory.Exists(dirPath))
                        {
                            ret = dirPath;
                        }
                    }
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// 指定されたディレクトリからファイルを生成する
        /// </summary>
        /// <param name="targetDirectoryPath">生成元となるディレクトリパス</param>
        /// <param name="requirePassword">パスワード有無 falseでパスワードなし</param>
        /// <returns>成功時はtrue</returns>
        public bool SaveSprFile(string targetDirectoryPath, bool requirePassword = true)
        {

            // Zips the whole contents of targetDirectoryPath, subfolders included, at the archive
            // root and writes the archive to FileName. Returns true only when Save completes; a
            // missing or invalid folder returns false without writing.
            if (String.IsNullOrEmpty(this.fileName))
            {
                return false;
            }
            
            bool bRet = false;
            DirectoryInfo targetInfo;
            try
            {
                targetInfo = new DirectoryInfo(targetDirectoryPath);
            }
            catch
            {
                return false;
            }
            if (targetInfo.Exists)
            {
                using (ZipFile zipfile = new Ionic.Zip.ZipFile(this.shift_jisEncoding))
                {
                    // With requirePassword false the entries are written with no password.
                    if( requirePassword)
                    {
                        zipfile.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";
                    }
                    try
                    {
                        zipfile.AddDirectory(targetInfo.FullName, "");
                        zipfile.Save(this.FileName);
                        bRet = true;
                    }
                    catch
                    {
                        bRet = false;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// データがあるかチェックする
        /// </summary>
        /// <returns>データが無いか、新規データならtrue</returns>
        public bool CheckNewData()
        {
            // True only when the archive opens and has no entry under the presentation object XML
            // name. An unset FileName, an unreadable archive or the entry being present all give
            // false. Nothing is extracted; the entry is only looked up by name.
            if (String.IsNullOrEmpty(this.fileName))
            {
                return false;
            }

            bool bRet = true;

            ReadOptions opt = new ReadOptions();
            opt.Encoding = this.shift_jisEncoding;

            try
            {
                using (ZipFile zip = ZipFile.Read(this.fileName, opt))
                {
                    ZipEntry entry = zip[ConstMembers.SystemFileList.PresenObjectXmlFile];
                    if (entry != null)
                    {
                        bRet = false;
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// 新規データ時にDocumentがあるかどうかを取得
        /// </summary>
        /// <returns>データがある可能性がある場合はtrue</returns>
        public bool CheckPresenData()
        {
            // True only when an entry exists under exactly the configured image directory name; a
            // missing entry, an unset FileName or an unreadable archive give false.
            if (String.IsNullOrEmpty(this.fileName))
            {
                return false;
            }

            bool bRet = false;

            ReadOptions opt = new ReadOptions();
            opt.Encoding = this.shift_jisEncoding;

            try
            {
                using (ZipFile zip = ZipFile.Read(this.fileName, opt))
                {
                    ZipEntry entry = zip[ConstMembers.SystemDefaultValueList.PresenImageDirectory];
                    if (entry != null)
                    {
                        bRet = true;
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// エントリの展開先が指定ディレクトリ内に収まるかどうかを判定する
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string entryName)
        {
            // Resolves the entry name against the base folder and accepts it only if the full path
            // stays under that folder. Example: base "C:\work" becomes "C:\work\"; entry
            // "../x.txt" resolves to "C:\x.txt", which does not start with it, so the result is
            // false.
            string basePath = Path.GetFullPath(baseDirectory);
            // The trailing separator makes the prefix test exact; without it, base "C:\work" would
            // also accept "C:\work2\x".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
