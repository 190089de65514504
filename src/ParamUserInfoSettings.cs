/*
 * Defines the three PDF setting enums and the settings object that stores them as XML in an
 * XmlViewer folder under the application data folder. Callers create an instance and either call
 * Load to fill it from the file, or set its properties and call Save. One shared XmlSerializer
 * handles both directions, and only the three public properties are written.
 */
using System.Xml.Serialization;
namespace XmlViewer
{
    /// <summary>
    /// PDF保存の確認
    /// </summary>
    public enum PdfFileSaveConfirm { Confirm, NoConfirm }

    /// <summary>
    /// PDFのファイル名
    /// </summary>
    public enum PdfFileName { OfficialDocTitle, XmlFileName }

    /// <summary>
    /// PDFの保存先
    /// </summary>
    public enum PdfFileSaveDirectory { EachTime, BeforeDir, Child }

    /// <summary>
    /// ユーザー設定（ユーザーのアプリケーションデータフォルダにXMLで保存する）
    /// </summary>
    public class ParamUserInfoSettings
    {
        // Each enum's first member is the default used until the user saves settings.
        public PdfFileSaveConfirm PdfFileSaveConfirm { get; set; }
        public PdfFileName PdfFileName { get; set; }
        public PdfFileSaveDirectory PdfFileSaveDirectory { get; set; }

        /// <summary>
        /// Built once for the type, because constructing an XmlSerializer generates serialization
        /// code. It needs the class's implicit public parameterless constructor.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ParamUserInfoSettings));

        private static string settingsFilePath
        {
            // Recomputed on each access. On Unix, .NET maps ApplicationData to XDG_CONFIG_HOME (or
            // ~/.config), which is how the tests redirect it.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XmlViewer", "settings.xml"); }
        }

        /// <summary>
        /// 保存された設定の読み込みメソッド
        /// </summary>
        public void Load()
        {
            // No file means nothing to load. The instance keeps whatever values it already holds,
            // which are the enum defaults on a new object.
            if (!File.Exists(settingsFilePath))
            {
                return;
            }
            using (FileStream stream = File.OpenRead(settingsFilePath))
            {
                // A malformed file or an unknown enum name makes Deserialize throw
                // InvalidOperationException, which is not caught here.
                ParamUserInfoSettings saved = (ParamUserInfoSettings)serializer.Deserialize(stream);
                // The values are copied one by one, because an instance cannot replace itself with
                // the deserialized object.
                PdfFileSaveConfirm = saved.PdfFileSaveConfirm;
                PdfFileName = saved.PdfFileName;
                PdfFileSaveDirectory = saved.PdfFileSaveDirectory;
            }
        }

        /// <summary>
        /// 設定の保存メソッド
        /// </summary>
        public void Save()
        {
            // The folder is created on the first save; the call does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFilePath));
            // File.Create truncates an existing file, so each save fully replaces the last one.
            using (FileStream stream = File.Create(settingsFilePath))
            {
                serializer.Serialize(stream, this);
            }
        }
    }
}
