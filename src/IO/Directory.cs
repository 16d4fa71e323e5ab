/*
 * Creates a subdirectory with a random name from Path.GetRandomFileName directly under an existing
 * parent folder, and returns its DirectoryInfo.
 */
using System.IO;

namespace Dorlania.STDB.Common.IO
{
    /// <summary>
    /// ディレクトリ操作クラス
    /// </summary>
    public static class Directory
    {
        /// <summary>
        /// 指定したディレクトリの直下にランダムな名前のディレクトリを生成する
        /// </summary>
        /// <param name="parentDirectoryPath">親ディレクトリパス</param>
        /// <returns>生成したディレクトリ情報</returns>
        public static DirectoryInfo CreateRandomNameDirecory(string parentDirectoryPath)
        {
            DirectoryInfo parentDir = new DirectoryInfo(parentDirectoryPath);
            // The parent is checked first so that a missing one is reported as
            // DirectoryNotFoundException carrying the path the caller gave.
            if (!parentDir.Exists)
            {
                throw new DirectoryNotFoundException(parentDirectoryPath);
            }
            return parentDir.CreateSubdirectory(Path.GetRandomFileName());
        }
    }
}
