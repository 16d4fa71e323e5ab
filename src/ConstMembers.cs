namespace Dorlania.STDB.Common.SprOperator
{
    /// <summary>
    /// 定数定義クラス
    /// </summary>
    public static class ConstMembers
    {
        /// <summary>
        /// 標準値リスト
        /// </summary>
        public struct SystemDefaultValueList
        {
            /// <summary>
            /// ファイルキー用の画像フォルダ名
            /// </summary>
            public const string PresenImageDirectory = "Document/";

            /// <summary>
            /// 素材フォルダ名
            /// </summary>
            public const string MaterialDirectoryName = "Material";

            /// <summary>
            /// 暗号パスワード
            /// </summary>
            public const string SprPassword = "<SPR_PASSWORD>";

            /// <summary>
            /// プレゼンプリント情報ファイル名
            /// </summary>
            public const string PrinTFileName = "Document.prt";

            /// <summary>
            /// 講演者プリント情報ファイル名
            /// </summary>
            public const string SpoPrinTFileName = "Print.xml";

            /// <summary>
            /// 画像フォルダ名
            /// </summary>
            public const string ImageDirectoryName = "Document";

            /// <summary>
            /// 素材拡張子
            /// </summary>
            public const string MaterialExtension = ".mat";

            /// <summary>
            /// プレゼンファイル拡張子
            /// </summary>
            public const string SprExtension = ".spr";

            /// <summary>
            /// プレゼンファイル拡張子(新形式)
            /// </summary>
            public const string SprxExtension = ".sprx";

            /// <summary>
            /// 講演者ファイル拡張子
            /// </summary>
            public const string SpoExtension = ".spo";

            /// <summary>
            /// 最大ページ数
            /// </summary>
            public const int MaxPageCount = 10000;

            /// <summary>
            /// クラス情報XMLファイル名
            /// </summary>
            public const string ClassInfoFileName = "ClassInfo.xml";

            /// <summary>
            /// 暗号パスワード
            /// </summary>
            public const string TmxPassword = "<SPR_PASSWORD>";

            /// <summary>
            /// プレゼンプリント情報ファイル名
            /// </summary>
            public const string EngPrintFileName = "Document.tme";

            /// <summary>
            /// 講演者プリント情報ファイル名
            /// </summary>
            public const string CivPrintFileName = "Document.tmc";

            /// <summary>
            /// 講演者プリント情報ファイル拡張子
            /// </summary>
            public const string TmEngExtension = ".tme";

            /// <summary>
            /// 講演者プリント情報ファイル拡張子
            /// </summary>
            public const string TmCivExtension = ".tmc";

            /// <summary>
            /// プレゼンファイル拡張子(新形式)
            /// </summary>
            public const string TmxEngExtension = ".tmex";

            /// <summary>
            /// プレゼンファイル拡張子(新形式)
            /// </summary>
            public const string TmxCivExtension = ".tmcx";

            /// <summary>
            /// 生徒セクション情報ファイル拡張子
            /// </summary>
            public const string TmEngSecFileExtension = ".tmesec";

            /// <summary>
            /// 講師セクション情報ファイル拡張子
            /// </summary>
            public const string TmCivSecFileExtension = ".tmcsec";

            /// <summary>
            /// プリント情報のイメージセクションデータリスト
            /// </summary>
            public struct PrinTImageList
            {
                /// <summary>
                /// 全体の名前
                /// </summary>
                public const string Whole = "Document.txt";

                /// <summary>
                /// 問題について考える部分の名前
                /// </summary>
                public const string Q = "Q.txt";

                /// <summary>
                /// 問題を自分で解く部分の名前
                /// </summary>
                public const string QA = "QA.txt";

                /// <summary>
                /// 発表する部分の名前
                /// </summary>
                public const string QE = "QE.txt";

                /// <summary>
                /// 確認する部分の名前
                /// </summary>
                public const string E = "E.txt";
            }
        }

        /// <summary>
        /// システムファイルリスト
        /// </summary>
        public struct SystemFileList
        {
            /// <summary>
            /// プレゼンファイル内のオブジェクト情報XMLフィル
            /// </summary>
            public const string PresenObjectXmlFile = "ObjectData.xml";

        }

        /// <summary>
        /// XML属性名リスト
        /// </summary>
        public struct XmlAttributeName
        {
            /// <summary>
            /// SAVEモード
            /// </summary>
            public const string SaveMode = "savemode";

            /// <summary>
            /// 定義モード
            /// </summary>
            public const string Mode = "mode";
        }

    }
}
