/*
 * Keeps an XML index of preview images per layout type: a root ClassInfo element with a
 * totalclasscount attribute, holding Layout elements (type, page) that each hold Class elements
 * (number, startfile, endfile). AddClassInfoXml writes one Class entry straight to the file,
 * creating the file first if absent and recounting pages from PNG files beside it. Reading works
 * differently: the constructor with IsLoading true streams the file once into a list of
 * LayoutTypeInfo objects, and the Get methods answer only from that list and the loaded total.
 * Writes made later are not seen until a new instance loads the file.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Dorlania.STDB.Common.SprOperator
{
    /// <summary>
    ///各レイアウトタイプの編集状態を管理する格納域。
    /// </summary>
    public class LayoutTypeInfo
    {
        /// <summary>
        /// Layout type exactly as stored in the type attribute; lookups compare it with ordinal
        /// string equality.
        /// </summary>
        public string LayoutType { get; set; }
        /// <summary>
        /// Page count parsed from the page attribute; AddClassInfoXml writes it as the number of
        /// matching PNG files found by getTotalPage.
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// One entry per class number of this layout, in file order; Load keeps only the first
        /// Class element for a repeated number.
        /// </summary>
        public List<ImageFileInfo> FileInfo { get; set; }

        /// <summary>
        /// Starts with an empty FileInfo list so Load can append Class entries right after adding
        /// the layout.
        /// </summary>
        public LayoutTypeInfo(string LayoutType, int Page)
        {
            this.LayoutType = LayoutType;
            this.Page = Page;
            FileInfo = new List<ImageFileInfo>();
        }
    }

    /// <summary>
    /// プレビューイメージの情報を格納しておく格納域。
    /// </summary>
    public class ImageFileInfo
    {
        /// <summary>
        /// Key used by findImageFileInfo when a caller asks for a specific class number.
        /// </summary>
        public int ClassNumber { get; set; }
        /// <summary>
        /// Both file names are copied verbatim from the startfile and endfile attributes; when an
        /// attribute is missing, Load stores null here.
        /// </summary>
        public string StartFileName { get; set; }
        public string EndFileName { get; set; }

        public ImageFileInfo(int ClassNumber, string StartFileName, string EndFileName)
        {
            this.ClassNumber = ClassNumber;
            this.StartFileName = StartFileName;
            this.EndFileName = EndFileName;
        }
    }

    /// <summary>
    /// 全体のクラス情報とプレビューイメージ情報を保持するXML操作クラス。
    /// </summary>
    public class ClassInfoXml
    {
        /// <summary>
        /// Return codes. AddClassInfoXml and Load return only CodeSuccess or CodeError;
        /// CodeAlreadyExist comes only from CreateClassInfoXml when the file is already present,
        /// and AddClassInfoXml treats it as permission to go on.
        /// </summary>
        public static readonly int CodeSuccess = 0;
        public static readonly int CodeError = -1;
        public static readonly int CodeAlreadyExist = 10;

        /// <summary>
        /// Element and attribute names shared by the writer in AddClassInfoXml and the reader in
        /// Load, so changing one changes both the files written and the files that can be read
        /// back.
        /// </summary>
        public static readonly string StrRootClassInfo = "ClassInfo";
        public static readonly string StrElemLayout = "Layout";
        public static readonly string StrElemClass = "Class";
        public static readonly string StrAttrTotalClassCount = "totalclasscount";
        public static readonly string StrAttrType = "type";
        public static readonly string StrAttrPage = "page";
        public static readonly string StrAttrNumber = "number";
        public static readonly string StrAttrStartFile = "startfile";
        public static readonly string StrAttrEndFile = "endfile";

        /// <summary>
        /// Path of the XML file; its folder is also where getTotalPage counts PNG files.
        /// </summary>
        public string xmlPath { get; private set; }
        /// <summary>
        /// Root totalclasscount value as last loaded; stays 0 when the attribute is missing or not
        /// an integer.
        /// </summary>
        private int totalClassCount { get; set; }
        /// <summary>
        /// Created only by the IsLoading constructor; the other two constructors leave it null, so
        /// GetPage and the file getters need that constructor.
        /// </summary>
        private List<LayoutTypeInfo> layoutTypeInfoList { get; set; }
        /// <summary>
        /// Message of the most recent failure; only the constructors reset it to empty, so an old
        /// message can remain after a later success.
        /// </summary>
        public string errorMessage { get; set; }

        public ClassInfoXml()
        {
            this.totalClassCount = 0;
            this.errorMessage = "";
        }

        /// <summary>
        /// Sets the path but no layout list, which is enough for AddClassInfoXml because it works
        /// on the file alone.
        /// </summary>
        public ClassInfoXml(string XmlPath)
        {
            this.totalClassCount = 0;
            this.xmlPath = XmlPath;
            this.errorMessage = "";
        }

        /// <summary>
        /// When IsLoading is true the file is read at once. Load's return code is dropped here, so
        /// a failed load shows only as a non-empty errorMessage and an empty list.
        /// </summary>
        public ClassInfoXml(string XmlPath, bool IsLoading)
        {
            this.totalClassCount = 0;
            this.xmlPath = XmlPath;
            this.layoutTypeInfoList = new List<LayoutTypeInfo>();
            this.errorMessage = "";
            if (IsLoading)
                Load();
        }

        ~ClassInfoXml()
        {
        }

        /// <summary>
        /// Writes an empty root element to xmlPath when no file is there, so the XmlDocument load
        /// in AddClassInfoXml finds a root. It leaves an existing file untouched and returns
        /// CodeAlreadyExist; a write exception gives CodeError and fills errorMessage.
        /// </summary>
        private int CreateClassInfoXml()
        {
            int ret = CodeSuccess;

            if (!System.IO.File.Exists(xmlPath))
            {
                try
                {
                    XmlWriterSettings settings = new XmlWriterSettings()
                    {
                        Indent = true,
                        IndentChars = "\t"
                    };

                    using (XmlWriter writer = XmlWriter.Create(this.xmlPath, settings))
                    {
                        writer.WriteStartElement(ClassInfoXml.StrRootClassInfo);
                        writer.WriteEndElement();
                        writer.Flush();
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    this.errorMessage = ex.Message;
                    ret = CodeError;
                }
            }
            else
            {
                ret = CodeAlreadyExist;
            }

            return ret;
        }

        /// <summary>
        /// Records the start and end preview file for one class number under a layout type. The
        /// steps are: ensure the file exists, count pages, load the document, update or add the
        /// Layout element, replace any Class with the same number, reset the root total, then
        /// rewrite the whole file.
        /// </summary>
        public int AddClassInfoXml(int ClassNumber, string LayoutType, string StartFileName, string EndFileName)
        {
            int ret = CodeError;

            // CodeAlreadyExist is not CodeError, so an existing file is updated in place rather
            // than recreated.
            if (CreateClassInfoXml() != CodeError)
            {
                try
                {
                    // Pages are recounted from the PNG files on disk on every call, so the page
                    // attribute follows the files present at this moment.
                    int totalPage = getTotalPage(LayoutType);
                    bool isExistLayoutType = false;

                    // XMLを読み込む
                    XmlDocument doc = new XmlDocument();
                    doc.Load(xmlPath);

                    // ルート要素を取得
                    XmlElement root = (XmlElement)doc.SelectSingleNode(string.Format("/{0}", StrRootClassInfo));

                    // レイアウト要素を検索
                    foreach (XmlNode n0 in root.ChildNodes)
                    {
                        if (n0.LocalName == StrElemLayout)
                        {
                            XmlElement elemLayout = (XmlElement)n0;
                            // Every Layout element with this type gets the new page value, not
                            // just the first one.
                            if (elemLayout.GetAttribute(StrAttrType) == LayoutType)
                            {
                                // 一致するレイアウトが見つかったので、ページ数の属性値を書き換えておく
                                if (elemLayout.HasAttribute(StrAttrPage))
                                {
                                    elemLayout.RemoveAttribute(StrAttrPage);
                                }
                                elemLayout.SetAttribute(StrAttrPage, totalPage.ToString());
                                isExistLayoutType = true;
                            }
                        }
                    }

                    // 一致するレイアウトが見つからないので、ここで新規ブロックを作る
                    if (!isExistLayoutType)
                    {
                        XmlElement elemLayout = doc.CreateElement(StrElemLayout);
                        elemLayout.SetAttribute(StrAttrType, LayoutType);
                        elemLayout.SetAttribute(StrAttrPage, totalPage.ToString());
                        root.AppendChild(elemLayout);
                    }

                    string strClassNumber = ClassNumber.ToString();
                    // The XPath picks the first Layout whose type equals LayoutType; if none
                    // existed, one was appended above, so this lookup finds that new element.
                    XmlNode layoutblock = doc.SelectSingleNode(string.Format("/{0}/{1}[@{2}='{3}']", StrRootClassInfo, StrElemLayout, StrAttrType, LayoutType));
                    if (layoutblock != null)
                    {
                        foreach (XmlNode n in layoutblock.ChildNodes)
                        {
                            if (n.LocalName == StrElemClass)
                            {
                                XmlElement elemClass = (XmlElement)n;
                                if (elemClass.GetAttribute(StrAttrNumber) == strClassNumber)
                                {
                                    // A Class element already holding this number is removed, and
                                    // a new element is appended below, so the number appears once.
                                    layoutblock.RemoveChild(elemClass);
                                    // Leaving the loop right after RemoveChild keeps the foreach
                                    // from going on over a child list that has just changed.
                                    break;
                                }
                            }
                        }

                        // The new Class goes at the end of the layout block, so re-adding a number
                        // moves it after the others; Load looks classes up by number, so their
                        // order does not change lookups.
                        XmlElement newElemClass = doc.CreateElement(StrElemClass);
                        newElemClass.SetAttribute(StrAttrNumber, strClassNumber);
                        newElemClass.SetAttribute(StrAttrStartFile, StartFileName);
                        newElemClass.SetAttribute(StrAttrEndFile, EndFileName);
                        layoutblock.AppendChild(newElemClass);
                    }

                    // 総クラス数の属性値書き換えしておく
                    root.RemoveAttribute(StrAttrTotalClassCount);
                    // The total is the child count of the layout block just written, not a sum
                    // over all layouts. Example: a layout holding classes 1, 2 and 3 sets
                    // totalclasscount to 3, even when another layout holds five. Non-element
                    // children such as comments count too.
                    root.SetAttribute(StrAttrTotalClassCount, layoutblock.ChildNodes.Count.ToString());

                    // ファイルを保存する
                    XmlTextWriter writer = new XmlTextWriter(this.xmlPath, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;
                    doc.WriteContentTo(writer);
                    writer.Close();
                    ret = CodeSuccess;
                }
                catch (Exception ex)
                {
                    this.errorMessage = ex.Message;
                }
            }

            // CodeSuccess once the file is saved; otherwise CodeError, with the cause in errorMessage.
            return ret;
        }

        /// <summary>
        /// Counts PNG files in the XML file's folder whose names start with the layout type.
        /// Example: with type "A" and files A1.png, A2.png and AB.png, the page count is 3. On an
        /// I/O exception it returns 0 and sets errorMessage.
        /// </summary>
        private int getTotalPage(string layoutType)
        {
            int page = 0;

            try
            {
                string layoutFileSearchStr = string.Format("{0}*.png", layoutType);
                page = Directory.GetFiles(Path.GetDirectoryName(this.xmlPath), layoutFileSearchStr).Count();
            }
            catch (Exception ex)
            {
                this.errorMessage = ex.Message;
            }
            return page;
        }

        /// <summary>
        /// Streams the file once with XmlReader, filling layoutTypeInfoList and totalClassCount.
        /// Class elements attach to the Layout most recently opened and not yet closed, tracked by
        /// currentLayoutIndex. An unset path or any read exception returns CodeError with a
        /// message; entries appended before a failure stay in the list.
        /// </summary>
        private int Load()
        {
            int ret = CodeError;

            if (String.IsNullOrEmpty(this.xmlPath))
            {
                this.errorMessage = "xmlファイルが指定されていません。";
                return ret;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // Dropping whitespace and comments lets the loop see only elements, end elements and
            // text.
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            XmlNodeType nType;
            // Index into layoutTypeInfoList of the Layout currently open; -1 means a Class seen
            // now belongs to no kept layout.
            int currentLayoutIndex = -1;

            try
            {
                using (XmlReader reader = XmlReader.Create(this.xmlPath, settings))
                {
                    while (reader.Read())
                    {
                        // MoveToContent skips any non-content node, so the type checks below
                        // compare element and end-element nodes.
                        nType = reader.MoveToContent();

                        if (nType == XmlNodeType.Element)
                        {
                            // ブロック情報
                            if (reader.HasAttributes && reader.LocalName == ClassInfoXml.StrElemLayout)
                            {
                                int page;
                                string strLayoutType = reader.GetAttribute(ClassInfoXml.StrAttrType);
                                string strPage = reader.GetAttribute(ClassInfoXml.StrAttrPage);
                                // A Layout without a numeric page attribute is skipped and
                                // currentLayoutIndex stays -1, so its Class elements are ignored.
                                if (int.TryParse(strPage, out page))
                                {
                                    bool isExistLayoutType = false;
                                    // Only the first Layout of a given type is kept; a later one
                                    // with the same type is not added, so currentLayoutIndex stays
                                    // -1 and its Class elements are ignored.
                                    for (int i = 0; i < this.layoutTypeInfoList.Count; i++)
                                    {
                                        isExistLayoutType |= (this.layoutTypeInfoList[i].LayoutType == strLayoutType);
                                    }
                                    if (!isExistLayoutType)
                                    {
                                        this.layoutTypeInfoList.Add(new LayoutTypeInfo(strLayoutType, page));
                                        currentLayoutIndex = this.layoutTypeInfoList.Count - 1;
                                    }
                                }
                            }
                            // ファイル情報
                            else if (reader.HasAttributes && reader.LocalName == ClassInfoXml.StrElemClass)
                            {
                                int classNumber;
                                string strStartFile = reader.GetAttribute(ClassInfoXml.StrAttrStartFile);
                                string strEndFile = reader.GetAttribute(ClassInfoXml.StrAttrEndFile);
                                string strNum = reader.GetAttribute(ClassInfoXml.StrAttrNumber);
                                if (int.TryParse(strNum, out classNumber))
                                {
                                    // The bounds check turns away Class elements that appear
                                    // outside any kept Layout, while currentLayoutIndex is -1.
                                    if (currentLayoutIndex >= 0 && currentLayoutIndex < layoutTypeInfoList.Count)
                                    {
                                        // Within one layout, a repeated class number keeps its
                                        // first occurrence, the same rule as for layout types.
                                        bool isExistClassNumber = false;
                                        for (int i = 0; i < this.layoutTypeInfoList[currentLayoutIndex].FileInfo.Count; i++)
                                        {
                                            isExistClassNumber |= (this.layoutTypeInfoList[currentLayoutIndex].FileInfo[i].ClassNumber == classNumber);
                                        }
                                        if (!isExistClassNumber)
                                        {
                                            this.layoutTypeInfoList[currentLayoutIndex].FileInfo.Add(new ImageFileInfo(classNumber, strStartFile, strEndFile));
                                        }
                                    }
                                }
                            }
                            // 総クラス数情報
                            else if (reader.LocalName == ClassInfoXml.StrRootClassInfo)
                            {
                                int totalClass;
                                // The root branch does not test HasAttributes; a missing attribute
                                // yields null, TryParse fails, and the stored total keeps its
                                // previous value.
                                string strTotalClassCount = reader.GetAttribute(ClassInfoXml.StrAttrTotalClassCount);
                                if (int.TryParse(strTotalClassCount, out totalClass))
                                {
                                    this.totalClassCount = totalClass;
                                }
                            }
                        }
                        else if (nType == XmlNodeType.EndElement && reader.LocalName == ClassInfoXml.StrElemLayout)
                        {
                            // Closing a Layout ends its scope, so a Class placed after it directly
                            // under the root is ignored.
                            currentLayoutIndex = -1;
                        }
                    }
                    reader.Close();
                }

                // Success means the file was read to the end without an exception; skipped or
                // malformed elements still count as success.
                ret = CodeSuccess;
            }
            catch (Exception ex)
            {
                this.errorMessage = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 総クラス数取得
        /// </summary>
        public int GetTotalClassCount()
        {
            // Returns the loaded total, which is 0 when nothing was loaded.
            return this.totalClassCount;
        }

        /// <summary>
        /// 総ページ数取得
        /// </summary>
        public int GetPage(string LayoutType)
        {
            int page = 0;
            // Gives 0 for an empty name, an empty list or an unknown type; for an unknown type
            // Find returns null and the empty catch absorbs the null dereference.
            if (this.layoutTypeInfoList.Count > 0 && !String.IsNullOrEmpty(LayoutType))
            {
                try
                {
                    LayoutTypeInfo info = findLayoutTypeInfo(this.layoutTypeInfoList, LayoutType);
                    page = info.Page;
                }
                catch { }
            }
            return page;
        }

        /// <summary>
        /// プレビュー画像のうち1枚目のファイルのフルパスを返す
        /// </summary>
        /// <param name="LayoutType">レイアウトタイプ</param>
        public string GetStartFile(string LayoutType)
        {
            return getFileAux(LayoutType, true);
        }

        /// <summary>
        /// プレビュー画像のうち指定されたクラス数の画像ファイルのフルパスを返す
        /// </summary>
        /// <param name="LayoutType">レイアウトタイプ</param>
        /// <param name="ClassNumber">クラス数</param>
        public string GetStartFile(string LayoutType, int ClassNumber)
        {
            return getFileAux(LayoutType, ClassNumber, true);
        }

        /// <summary>
        /// プレビュー画像のうち最後のファイルのフルパスを返す
        /// </summary>
        /// <param name="LayoutType">レイアウトタイプ</param>
        public string GetEndFile(string LayoutType)
        {
            return getFileAux(LayoutType, false);
        }

        /// <summary>
        /// プレビュー画像のうち指定されたクラス数の画像ファイルのフルパスを返す
        /// </summary>
        /// <param name="LayoutType">レイアウトタイプ</param>
        /// <param name="ClassNumber">クラス数</param>
        public string GetEndFile(string LayoutType, int ClassNumber)
        {
            return getFileAux(LayoutType, ClassNumber, false);
        }

        /// <summary>
        /// The start file comes from class number 1 and the end file from the class whose number
        /// equals the loaded total. Example: with totalclasscount 4 the endfile of Class 4 is
        /// returned; if the layout has no Class 4, Find yields null, the catch absorbs it, and the
        /// result is an empty string.
        /// </summary>
        private string getFileAux(string layoutType, bool bStart)
        {
            string file = "";

            try
            {
                if (!string.IsNullOrEmpty(layoutType) && this.layoutTypeInfoList.Count > 0)
                {
                    LayoutTypeInfo info = findLayoutTypeInfo(this.layoutTypeInfoList, layoutType);
                    if (info.FileInfo.Count > 0)
                    {
                        ImageFileInfo fileInfo = null;
                        if (bStart)
                        {
                            fileInfo = findImageFileInfo(info.FileInfo, 1);
                            file = fileInfo.StartFileName;
                        }
                        else
                        {
                            fileInfo = findImageFileInfo(info.FileInfo, this.totalClassCount);
                            file = fileInfo.EndFileName;
                        }
                    }
                }
            }
            catch { }
            return file;
        }

        /// <summary>
        /// Looks up the exact class number. A miss on either the layout or the class leaves a null
        /// from Find, which ends in the catch and an empty string.
        /// </summary>
        private string getFileAux(string layoutType, int classNumber, bool bStart)
        {
            string file = "";
            try
            {
                if (!string.IsNullOrEmpty(layoutType) && this.layoutTypeInfoList.Count > 0)
                {
                    LayoutTypeInfo info = findLayoutTypeInfo(this.layoutTypeInfoList, layoutType);
                    if (info.FileInfo.Count > 0)
                    {
                        ImageFileInfo fileInfo = findImageFileInfo(info.FileInfo, classNumber);
                        file = (bStart ? fileInfo.StartFileName : fileInfo.EndFileName);
                    }
                }
            }
            catch { }
            return file;
        }

        /// <summary>
        /// List.Find returns the first match or null; callers rely on their try blocks when it is
        /// null.
        /// </summary>
        private LayoutTypeInfo findLayoutTypeInfo(List<LayoutTypeInfo> layoutTypeInfoList, string layoutType)
        {
            return layoutTypeInfoList.Find(
                delegate(LayoutTypeInfo info)
                {
                    return info.LayoutType == layoutType;
                }
            );
        }

        /// <summary>
        /// Same first-match rule on class number; for lists filled by Load, duplicates were already
        /// dropped, so the first match is the only one.
        /// </summary>
        private ImageFileInfo findImageFileInfo(List<ImageFileInfo> imageFileInfoList, int classNumber)
        {
            return imageFileInfoList.Find(
                delegate(ImageFileInfo info)
                {
                    return info.ClassNumber == classNumber;
                }
            );
        }
    }
}
