/*
 * Copies the files of one folder into another, creating the destination when it is missing and
 * overwriting same-named files. With bCopySubFolders true, it recurses into each subfolder and
 * copies it to a folder of the same name under the destination.
 */
using System;
using System.IO;

namespace Dorlania.STDB.Common.SprOperator
{
    public class FileHandling
    {
        /// <summary>
        /// ファイルフォルダコピー
        /// </summary>
        public static void FolderCopy(String SrcFolder, String DstFolder, bool bCopySubFolders)
        {
            DirectoryInfo dir = new DirectoryInfo(SrcFolder);

            // A missing source copies nothing; any other I/O failure is thrown to the caller.
            if (!dir.Exists)
            {
                return;
            }
            // Subfolders are listed before DstFolder is created, so a destination inside the
            // source is not found here and copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();
            if (!Directory.Exists(DstFolder))
            {
                Directory.CreateDirectory(DstFolder);
            }

            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                String dstPath = Path.Combine(DstFolder, file.Name);
                // Overwrite is true, so same-named files in the destination are replaced; files
                // there with other names stay.
                file.CopyTo(dstPath, true);
            }

            if (bCopySubFolders)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    String dstPath = Path.Combine(DstFolder, subdir.Name);
                    FolderCopy(subdir.FullName, dstPath, bCopySubFolders);
                }
            }
        }
    }
}
