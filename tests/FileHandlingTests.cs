/*
 * Tests FileHandling.FolderCopy. The last flag decides whether subfolders are copied, a missing
 * source is skipped without creating the destination, and a destination path already taken by a
 * file raises an IOException.
 */
using System.IO;
using Xunit;

namespace Dorlania.STDB.Common.SprOperator.Tests
{
    public class FileHandlingTests : TempFolderTest
    {
        [Fact]
        public void FolderCopy_CopiesFilesWithOrWithoutSubfolders()
        {
            Write("src/a.txt", "a");
            Write("src/sub/b.txt", "b");
            string src = Path.Combine(Root, "src");

            FileHandling.FolderCopy(src, Path.Combine(Root, "flat"), false);
            FileHandling.FolderCopy(src, Path.Combine(Root, "deep"), true);
            // A missing source neither throws nor creates the destination folder; the check for
            // "none" below relies on that.
            FileHandling.FolderCopy(Path.Combine(Root, "missing"), Path.Combine(Root, "none"), true);

            Assert.Equal("a", File.ReadAllText(Path.Combine(Root, "flat", "a.txt")));
            Assert.False(System.IO.Directory.Exists(Path.Combine(Root, "flat", "sub")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(Root, "deep", "sub", "b.txt")));
            Assert.False(System.IO.Directory.Exists(Path.Combine(Root, "none")));
            // A destination taken by a file fails the copy, and the caller is told.
            Assert.ThrowsAny<IOException>(() => FileHandling.FolderCopy(src, Path.Combine(src, "a.txt"), false));
        }
    }
}
