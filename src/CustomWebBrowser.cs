/*
 * Holds one tab's state as public fields: the XML file path, the isList, isViewdList and isUsedXsl
 * flags, orgHtml and title.
 */
namespace XmlViewer
{
    /// <summary>
    /// タブごとのWebBrowser（表示中のXMLファイルと表示状態を保持する）
    /// </summary>
    public class CustomWebBrowser : WebBrowser
    {
        public string xmlFilePath;
        public bool isList;
        public bool isViewdList;
        public bool isUsedXsl;
        public string orgHtml;
        public string title = "";
    }
}
