/*
 * Tests SprFile on a temporary document folder holding Document.prt, a file with a Japanese name,
 * a subfolder and a stale .sprx. CreateSprFile returns null on success or a message on failure.
 * Each test builds an archive, reads its entries through FileEntries to check names and
 * encryption, and reuses it for extraction, single-entry retrieval, whole-folder saves and the
 * data checks.
 */
using System.IO;
using System.Linq;
using Xunit;
using Values = Dorlania.STDB.Common.SprOperator.ConstMembers.SystemDefaultValueList;

namespace Dorlania.STDB.Common.SprOperator.Tests
{
    public class SprFileTests : TempFolderTest
    {
        /// <summary>
        /// Document.prt、日本語名のファイル、サブフォルダ、古い .sprx を持つ文書フォルダを作る
        /// </summary>
        private string MakeDocument()
        {
            // The Japanese name checks that entry names survive the Shift_JIS encoding that
            // FileEntries reads with.
            Write("doc/資料.txt", "資料");
            Write("doc/sub/a.xml", "<a/>");
            // CreateSprFile must leave this stale archive out, while SaveSprFile keeps it.
            Write("doc/old" + Values.SprxExtension);
            return Write("doc/" + Values.PrinTFileName, "prt");
        }

        private string CreateArchive()
        {
            string sprx = Path.Combine(Root, "out" + Values.SprxExtension);
            Assert.Null(new SprFile().CreateSprFile(MakeDocument(), sprx));
            return sprx;
        }

        [Fact]
        public void CreateSprFile_PacksTheDocumentFolderWithoutSprxAndRefusesBadInput()
        {
            string sprx = CreateArchive();

            // Expected names are in ordinal order, matching FileEntries. old.sprx is absent, and
            // every entry is encrypted.
            Assert.Equal(new[] { Values.PrinTFileName, "sub/a.xml", "資料.txt" },
                FileEntries(sprx).Select(e => e.FileName));
            Assert.All(FileEntries(sprx), e => Assert.True(e.UsesEncryption));

            SprFile spr = new SprFile();
            string prt = Path.Combine(Root, "doc", Values.PrinTFileName);
            // A null output path, a .prt with a different name and a missing folder each produce a
            // message. The second message names the required file, and the third contains 存在しません.
            Assert.NotNull(spr.CreateSprFile(prt, null));
            Assert.Contains(Values.PrinTFileName, spr.CreateSprFile(Write("doc/Other.prt"), sprx));
            Assert.Contains("存在しません", spr.CreateSprFile(Path.Combine(Root, "none", Values.PrinTFileName), sprx));
        }

        [Fact]
        public void ExtractSprData_UnpacksIntoANewRandomFolderUnderTheParent()
        {
            SprFile spr = new SprFile(CreateArchive());

            // Each call creates a new random folder under the given parent, so two calls return
            // different paths. A missing parent gives null.
            string first = spr.ExtractSprData(Root);
            string second = spr.ExtractSprData(Root);

            Assert.Equal(Root, Path.GetDirectoryName(first));
            Assert.NotEqual(first, second);
            Assert.Equal("資料", File.ReadAllText(Path.Combine(first, "資料.txt")));
            Assert.Equal("<a/>", File.ReadAllText(Path.Combine(first, "sub", "a.xml")));
            Assert.Null(spr.ExtractSprData(Path.Combine(Root, "missing")));
        }

        [Fact]
        public void GetFileAndGetDirectory_TakeOneEntryOut()
        {
            SprFile spr = new SprFile(CreateArchive());
            string fileTarget = Folder("file");
            string dirTarget = Folder("dir");

            // The returned path joins the target with the entry name as stored, forward slash
            // included. An absent entry, or an SprFile with no archive name, gives null.
            Assert.Equal(Path.Combine(fileTarget, "sub/a.xml"), spr.GetFile("sub/a.xml", fileTarget));
            Assert.Null(spr.GetFile("none.txt", fileTarget));
            // GetDirectory writes the folder together with its files under the target and returns
            // that folder's path.
            Assert.Equal(Path.Combine(dirTarget, "sub"), spr.GetDirectory("sub", dirTarget));
            Assert.True(File.Exists(Path.Combine(dirTarget, "sub", "a.xml")));
            Assert.Null(new SprFile().GetFile("sub/a.xml", fileTarget));
        }

        [Fact]
        public void SaveSprFile_SavesAWholeFolderWithOrWithoutPassword()
        {
            MakeDocument();
            string doc = Path.Combine(Root, "doc");
            SprFile locked = new SprFile(Path.Combine(Root, "locked" + Values.SprxExtension));
            SprFile open = new SprFile(Path.Combine(Root, "open" + Values.SprxExtension));

            Assert.True(locked.SaveSprFile(doc));
            Assert.True(open.SaveSprFile(doc, false));

            // SaveSprFile takes the whole folder, so four entries including old.sprx. Passing
            // false turns encryption off.
            Assert.Equal(4, FileEntries(locked.FileName).Count);
            Assert.All(FileEntries(locked.FileName), e => Assert.True(e.UsesEncryption));
            Assert.All(FileEntries(open.FileName), e => Assert.False(e.UsesEncryption));
            // The encrypted entry is read back through the same class with no password argument.
            Assert.EndsWith("資料.txt", locked.GetFile("資料.txt", Folder("out")));
            Assert.False(open.SaveSprFile(Path.Combine(Root, "missing")));
        }

        [Fact]
        public void CheckNewDataAndCheckPresenData_TellWhatTheArchiveHolds()
        {
            // An archive holding the image folder counts as new and presentation data. One holding
            // only PresenObjectXmlFile counts as neither, and a missing archive is not new.
            Write("new/" + Values.ImageDirectoryName + "/1.png");
            Write("old/" + ConstMembers.SystemFileList.PresenObjectXmlFile);
            SprFile fresh = new SprFile(Path.Combine(Root, "new" + Values.SprxExtension));
            SprFile old = new SprFile(Path.Combine(Root, "old" + Values.SprxExtension));
            Assert.True(fresh.SaveSprFile(Path.Combine(Root, "new")));
            Assert.True(old.SaveSprFile(Path.Combine(Root, "old")));

            Assert.True(fresh.CheckNewData());
            Assert.True(fresh.CheckPresenData());
            Assert.False(old.CheckNewData());
            Assert.False(old.CheckPresenData());
            Assert.False(new SprFile(Path.Combine(Root, "missing" + Values.SprxExtension)).CheckNewData());
        }
    }
}
