/*
 * Tests ClassInfoXml, which writes and reads a class-info XML file: Class elements grouped by
 * layout type, with start and end files, a page value and a root total class count. One instance
 * adds classes, and a second instance, opened with the true flag, reads them back.
 */
using System.IO;
using System.Xml;
using Xunit;
using Values = Dorlania.STDB.Common.SprOperator.ConstMembers.SystemDefaultValueList;

namespace Dorlania.STDB.Common.SprOperator.Tests
{
    public class ClassInfoXmlTests : TempFolderTest
    {
        [Fact]
        public void AddClassInfoXml_RecordsClassesPagesAndTotalClassCount()
        {
            Write("A1.png");
            Write("A2.png");
            Write("B1.png");
            string xmlPath = Path.Combine(Root, Values.ClassInfoFileName);
            ClassInfoXml writer = new ClassInfoXml(xmlPath);

            Assert.Equal(ClassInfoXml.CodeSuccess, writer.AddClassInfoXml(1, "A", "a1s.png", "a1e.png"));
            Assert.Equal(ClassInfoXml.CodeSuccess, writer.AddClassInfoXml(2, "A", "a2s.png", "a2e.png"));
            // Adding number 1 to layout A a second time replaces that class rather than adding
            // one, so A keeps two Class elements and its start file becomes new1s.png.
            Assert.Equal(ClassInfoXml.CodeSuccess, writer.AddClassInfoXml(1, "A", "new1s.png", "new1e.png"));

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            Assert.Equal(2, doc.SelectNodes("/ClassInfo/Layout[@type='A']/Class").Count);
            ClassInfoXml loaded = new ClassInfoXml(xmlPath, true);
            // After two adds the total is 2 and A's page is 2. The default start file comes from
            // the first class and the default end file from the last.
            Assert.Equal(2, loaded.GetTotalClassCount());
            Assert.Equal(2, loaded.GetPage("A"));
            Assert.Equal("new1s.png", loaded.GetStartFile("A"));
            Assert.Equal("a2e.png", loaded.GetEndFile("A"));

            // A path under a folder that does not exist makes AddClassInfoXml return CodeError and
            // fill errorMessage instead of throwing.
            ClassInfoXml missing = new ClassInfoXml(Path.Combine(Root, "missing", Values.ClassInfoFileName));
            Assert.Equal(ClassInfoXml.CodeError, missing.AddClassInfoXml(1, "A", "a1s.png", "a1e.png"));
            Assert.NotEqual("", missing.errorMessage);
        }

        [Fact]
        public void Load_LooksUpTotalPagesAndPreviewFiles()
        {
            string xmlPath = Write(Values.ClassInfoFileName,
                "<ClassInfo totalclasscount=\"2\">" +
                "<Layout type=\"A\" page=\"3\"><Class number=\"1\" startfile=\"a1s\" endfile=\"a1e\"/><Class number=\"2\" startfile=\"a2s\" endfile=\"a2e\"/></Layout>" +
                "<Layout type=\"B\"><Class number=\"3\" startfile=\"b3s\" endfile=\"b3e\"/></Layout>" +
                "</ClassInfo>");

            ClassInfoXml info = new ClassInfoXml(xmlPath, true);

            // The total comes from the totalclasscount attribute (2), not from counting the three
            // Class elements. The page comes from A's page attribute (3).
            Assert.Equal(2, info.GetTotalClassCount());
            Assert.Equal(3, info.GetPage("A"));
            Assert.Equal("a1s", info.GetStartFile("A"));
            Assert.Equal("a2e", info.GetEndFile("A"));
            // A class number picks that Class element. An unknown number or layout gives an empty
            // string, and an unknown layout gives page 0.
            Assert.Equal("a2s", info.GetStartFile("A", 2));
            Assert.Equal("a1e", info.GetEndFile("A", 1));
            Assert.Equal("", info.GetStartFile("A", 3));
            Assert.Equal(0, info.GetPage("Z"));
            Assert.Equal("", info.GetStartFile("Z"));
            Assert.Equal("", info.GetEndFile("A", 9));
        }
    }
}
