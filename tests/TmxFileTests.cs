/*
 * Tests TmxFile, which builds archives named with TmxCivExtension or TmxEngExtension around a
 * print file. CreateTmxFile takes the print file, the output path and the expected print-file
 * name, and returns null on success or a message otherwise. The archive it builds is reused to
 * test extraction, single-entry and folder retrieval, whole-folder saves and the data checks.
 */
using System.IO;
using System.Linq;
using Xunit;
using Values = Dorlania.STDB.Common.SprOperator.ConstMembers.SystemDefaultValueList;

namespace Dorlania.STDB.Common.SprOperator.Tests
{
    public class TmxFileTests : TempFolderTest
    {
        /// <summary>
        /// Document.tmc、セクションファイル、サブフォルダを持つ文書フォルダを作る
        /// </summary>
        private string MakeDocument()
        {
            Write("doc/sub/c.txt", "c");
            // Section files sit at the top level and in a subfolder, so the filtering is checked
            // at both depths. CreateTmxFile leaves them out and SaveTmxFile keeps them.
            Write("doc/a" + Values.TmCivSecFileExtension);
            Write("doc/sub/b" + Values.TmEngSecFileExtension);
            return Write("doc/" + Values.CivPrintFileName, "tmc");
        }

        private string CreateArchive()
        {
            string tmcx = Path.Combine(Root, "out" + Values.TmxCivExtension);
            Assert.Null(new TmxFile().CreateTmxFile(MakeDocument(), tmcx, Values.CivPrintFileName));
            return tmcx;
        }

        [Fact]
        public void CreateTmxFile_PacksTheDocumentFolderWithoutSectionFilesAndRefusesBadInput()
        {
            string tmcx = CreateArchive();

            // Only the print file and sub/c.txt remain, and both are encrypted.
            Assert.Equal(new[] { Values.CivPrintFileName, "sub/c.txt" }, FileEntries(tmcx).Select(e => e.FileName));
            Assert.All(FileEntries(tmcx), e => Assert.True(e.UsesEncryption));

            TmxFile tmx = new TmxFile();
            string tmc = Path.Combine(Root, "doc", Values.CivPrintFileName);
            // Naming the ENG print file while passing the CIV one gives a message mentioning the
            // ENG name. A null name or a missing folder also gives a message.
            Assert.Contains(Values.EngPrintFileName, tmx.CreateTmxFile(tmc, tmcx, Values.EngPrintFileName));
            Assert.NotNull(tmx.CreateTmxFile(tmc, tmcx, null));
            Assert.NotNull(tmx.CreateTmxFile(Path.Combine(Root, "none", Values.CivPrintFileName), tmcx, Values.CivPrintFileName));
        }

        [Fact]
        public void ExtractTmxData_UnpacksIntoANewRandomFolderUnderTheParent()
        {
            TmxFile tmx = new TmxFile(CreateArchive());

            // Extraction goes into a new random folder directly under the given parent. A missing
            // parent gives null.
            string extracted = tmx.ExtractTmxData(Root);

            Assert.Equal(Root, Path.GetDirectoryName(extracted));
            Assert.Equal("tmc", File.ReadAllText(Path.Combine(extracted, Values.CivPrintFileName)));
            Assert.Equal("c", File.ReadAllText(Path.Combine(extracted, "sub", "c.txt")));
            Assert.Null(tmx.ExtractTmxData(Path.Combine(Root, "missing")));
        }

        [Fact]
        public void GetFileAndGetDirectory_TakeOneEntryOut()
        {
            TmxFile tmx = new TmxFile(CreateArchive());
            string fileTarget = Folder("file");
            string dirTarget = Folder("dir");

            // GetFile returns the target joined with the entry name, or null when no such entry
            // exists.
            Assert.Equal(Path.Combine(fileTarget, Values.CivPrintFileName), tmx.GetFile(Values.CivPrintFileName, fileTarget));
            Assert.Null(tmx.GetFile("none.txt", fileTarget));
            Assert.Equal(Path.Combine(dirTarget, "sub"), tmx.GetDirectory("sub", dirTarget));
            Assert.True(File.Exists(Path.Combine(dirTarget, "sub", "c.txt")));
            // GetDirectory into a target folder that does not exist gives null instead of
            // throwing.
            Assert.Null(tmx.GetDirectory("sub", Path.Combine(Root, "missing")));
        }

        [Fact]
        public void SaveTmxFile_SavesAWholeFolderWithPassword()
        {
            MakeDocument();
            TmxFile tmx = new TmxFile(Path.Combine(Root, "saved" + Values.TmxCivExtension));

            Assert.True(tmx.SaveTmxFile(Path.Combine(Root, "doc")));

            // Four entries: the print file, c.txt and both section files, all encrypted.
            Assert.Equal(4, FileEntries(tmx.FileName).Count);
            Assert.All(FileEntries(tmx.FileName), e => Assert.True(e.UsesEncryption));
            Assert.NotNull(tmx.GetFile("sub/c.txt", Folder("out")));
            // An empty archive name makes SaveTmxFile return false.
            Assert.False(new TmxFile("").SaveTmxFile(Path.Combine(Root, "doc")));
        }

        [Fact]
        public void CheckNewDataAndCheckPresenData_TellWhatTheArchiveHolds()
        {
            Write("new/" + Values.ImageDirectoryName + "/1.png");
            Write("old/" + ConstMembers.SystemFileList.PresenObjectXmlFile);
            // Archives with the ENG extension are checked the same way as SprFile archives.
            TmxFile fresh = new TmxFile(Path.Combine(Root, "new" + Values.TmxEngExtension));
            TmxFile old = new TmxFile(Path.Combine(Root, "old" + Values.TmxEngExtension));
            Assert.True(fresh.SaveTmxFile(Path.Combine(Root, "new")));
            Assert.True(old.SaveTmxFile(Path.Combine(Root, "old")));

            Assert.True(fresh.CheckNewData());
            Assert.True(fresh.CheckPresenData());
            Assert.False(old.CheckNewData());
            Assert.False(old.CheckPresenData());
            // A TmxFile created without a name reports false rather than throwing.
            Assert.False(new TmxFile().CheckPresenData());
        }
    }
}
