/*
 * Wraps one zip archive at FileName, with Shift_JIS entry names and a password on written entries.
 * CreateTmxFile packs the folder of a named document file but leaves out entries ending in .tmesec
 * or .tmcsec; SaveTmxFile packs any folder with a password. ExtractTmxData, GetFile and
 * GetDirectory unpack entries into a directory, skipping any whose path resolves outside it.
 * CheckNewData and CheckPresenData test whether single entries are present. Each call reopens the
 * archive, and only FileName and the encoding persist between calls.
 */
using System;
using System.Text;
using System.IO;
using Ionic.Zip;
using Dorlania.STDB.Common.IO;

namespace Dorlania.STDB.Common.SprOperator
{
    /// <summary>
    /// TmxFileクラス
    /// </summary>
    public class TmxFile
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        private string fileName;
        /// <summary>
        /// An empty value is kept as null, which every method's first IsNullOrEmpty check turns
        /// into a null or false result.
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
        /// Used both when writing and when reading, so entry names written with non-ASCII
        /// characters match on later name lookups.
        /// </summary>
        private System.Text.Encoding shift_jisEncoding = System.Text.Encoding.GetEncoding("shift_jis");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TmxFile() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tmxFilePath">Tmxのファイルパス</param>
        public TmxFile(string tmxFilePath)
        {
            this.FileName = tmxFilePath;
        }

        /// <summary>
        /// 指定したファイルからTmxファイルを生成する
        /// </summary>
        /// <param name="saveTmFilePath">保存するTmファイル名(フル名)</param>
        /// <param name="createTmxFilePath">生成するTmxファイル名(フル名)</param>
        /// <param name="DefaultDocumentFileName">既定のドキュメントファイル名</param>
        /// <returns>エラーメッセージ</returns>
        public string CreateTmxFile(string saveTmFilePath, string createTmxFilePath, string DefaultDocumentFileName)
        {
            // Returns null on success or a message for the first failed check. Unlike the Spr
            // version, the expected document file name is passed in as DefaultDocumentFileName
            // rather than read from configuration. An empty createTmxFilePath passes this null
            // check and fails later in Save.
            if (createTmxFilePath == null)
                return "保存するTmxのファイル名が指定されていません。";

            if (saveTmFilePath == null || saveTmFilePath == "")
                return "プリントファイルが指定されていません。";

            if (DefaultDocumentFileName == null || DefaultDocumentFileName == "")
                return "デフォルトのプリントファイルが指定されていません。";

            // The case-insensitive comparison means "DOC.TM" matches "doc.tm".
            if ( Path.GetFileName(saveTmFilePath).ToUpper() != DefaultDocumentFileName.ToUpper())
                return "指定したファイル名が「"+DefaultDocumentFileName+"」ではありません";

            FileInfo tmFileInfo;

            try
            {
                tmFileInfo = new FileInfo(saveTmFilePath);
            }
            catch
            {
                return "保存するプリントファイル情報の取得に失敗しました。";
            }
            if (!tmFileInfo.Exists)
            {
                return "保存するプリントファイルが存在しませんでした。";
            }

            DirectoryInfo parentDir;

            try
            {
                parentDir = tmFileInfo.Directory;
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
                    zipfile.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";
                    // Adds the whole folder that holds the document file, at the archive root.
                    zipfile.AddDirectory(parentDir.FullName, "");
                    // Entries matching *.tmesec and *.tmcsec are removed from the archive before
                    // Save, so they are not written; the files on disk are left in place.
                    zipfile.RemoveSelectedEntries("name = *.tmesec");
                    zipfile.RemoveSelectedEntries("name = *.tmcsec");
                    zipfile.Save(createTmxFilePath);
                }
                catch (Exception ex)
                {
                    sRet = ex.Message;
                }
            }

            return sRet;
        }

        /// <summary>
        /// 設定されているTmxファイルを解凍する
        /// </summary>
        /// <param name="targetDirectoryPath">解凍先の親ディレクトリパス</param>
        /// <returns>解凍されたディレクトリパス</returns>
        public string ExtractTmxData(string targetDirectoryPath)
        {
            // Unpacks every entry into the directory returned by CreateRandomNameDirecory for
            // targetDirectoryPath and returns its path. Null comes back when FileName is unset,
            // the target is missing, that call throws, or reading or extraction fails.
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
                    // If making the extraction directory throws, the method returns null without
                    // opening the archive.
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
                                // Entries that would resolve outside the extraction directory are
                                // passed over silently, and the loop continues with the next
                                // entry.
                                if (!IsInsideDirectory(randomDirectory.FullName, targetEntry.FileName))
                                {
                                    continue;
                                }
                                //ディレクトリだろうとファイルだろうと関係なく上書きする
                                targetEntry.Extract(randomDirectory.FullName, zip.ExtractExistingFile);
                            }
                        }

                        // Reached only when the loop completes; an exception partway leaves the
                        // result null although some files were already written.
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
            // Extracts the one entry with exactly this archive name into targetDirectoryPath
            // itself and returns the resulting file path, or null on any failure.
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
                    // An absent name gives a null entry and therefore a null result, without an
                    // exception.
                    ZipEntry targetEntry = zip[extractFileName];
                    if (targetEntry != null && IsInsideDirectory(targetInfo.FullName, targetEntry.FileName))
                    {
                        targetEntry.Extract(targetInfo.FullName, zip.ExtractExistingFile);
                        string fullName = Path.Combine(targetInfo.FullName, targetEntry.FileName);
                        // A directory entry produces no file at this path, so the result stays
                        // null.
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
            // Extracts each entry whose name the regex matches anywhere, since IsMatch is
            // unanchored: "pics/" also matches "a/pics/b.png". Matching entries go straight into
            // targetDirectoryPath.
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
                    // A malformed pattern throws here and the catch returns null.
                    reg = new System.Text.RegularExpressions.Regex(extractDirectoryName);
                    foreach (ZipEntry e in zip)
                    {
                        filePath = e.FileName;
                        if( reg.IsMatch(filePath) && IsInsideDirectory(targetInfo.FullName, filePath))
                        {
                            e.Extract(targetInfo.FullName, zip.ExtractExistingFile);
                        }
                    }
                    // The pattern text, not any matched entry, is joined to the target folder, so
                    // a path is returned only if a folder with that literal name exists after
                    // extraction.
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
        /// <returns>成功時はtrue</returns>
        public bool SaveTmxFile(string targetDirectoryPath)
        {

            // Zips everything under targetDirectoryPath at the archive root and saves it to
            // FileName. Returns true only when Save completes; a missing or invalid folder gives
            // false with nothing written.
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
                    // The password is always set here; there is no option to write the entries
                    // without it.
                    zipfile.Password = "ARCHIVE_PASSWORD_PLACEHOLDER";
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
            // True only when the archive opens and lacks the presentation object XML entry; an
            // unset FileName, a read failure or the entry's presence all give false.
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
            // True only when an entry with exactly the configured image directory name exists; any
            // read failure or an unset FileName gives false.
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
            // Compares full paths so that ".." segments in an entry name are resolved first.
            // Example: base "D:\tmp\x" with entry "..\y\z" resolves to "D:\tmp\y\z", outside the
            // base, so the result is false.
            string basePath = Path.GetFullPath(baseDirectory);
            // Appending the separator stops a sibling such as "D:\tmp\x2" from passing the prefix
            // test for "D:\tmp\x".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
