using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Pipes;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using HtmlAgilityPack;
using WkHtmlToPdfDotNet;
namespace XmlViewer
{
    public class Form1 : Form
    {
        /// <summary>
        /// The mutex name doubles as the pipe name in Main. It is created unowned, and ownership is
        /// taken only by the WaitOne in Main.
        /// </summary>
        static System.Threading.Mutex _mutex = new System.Threading.Mutex(false, _APPID);
        static bool _execution = true;
        /// <summary>
        /// One client is shared for the life of the process and reused by every stylesheet check.
        /// </summary>
        static readonly HttpClient _httpClient = new HttpClient();
        const bool _TRIAL = true;
        const string _APPID = "EVDETOR-XML-TAB-VIEWER-TRIAL";
        /// <summary>
        /// wkhtmltopdf's native library must be driven from one thread, so conversions go through
        /// SynchronizedConverter.
        /// </summary>
        SynchronizedConverter _converter = new SynchronizedConverter(new PdfTools());

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.MenuStrip menuStrip2;
        private System.Windows.Forms.ToolStripMenuItem fileSetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printSetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pdfSetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpSetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem directPrintToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pageSettingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pdfSettingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pdfSaveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem howToUseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem licenseToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton pageSettingButton;
        private System.Windows.Forms.ToolStripButton printPreviewButton;
        private System.Windows.Forms.ToolStripButton printButton;
        private System.Windows.Forms.ToolStripButton directPrintButton;
        private System.Windows.Forms.ToolStripButton pdfSaveButton;
        private System.Windows.Forms.ToolStripButton listViewButton;
        private System.Windows.Forms.ToolStripButton topButton;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.ComponentModel.IContainer components;

        public Form1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// this() runs InitializeComponent first, so components exists before the form is built.
        /// </summary>
        public Form1(string xmlFilePath) : this()
        {
            InitializeForm();
            Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "logo.ico"));
            addNewTab(xmlFilePath);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private void InitializeForm()
        {
            // 
            // コントロールの一時停止（ここから）
            // 
            this.SuspendLayout();
            // 
            // このフォームの初期化画面サイズの設定
            // 
            this.WindowState = FormWindowState.Maximized;
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(Form_KeyDown);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            // The size used when the window is restored from maximized.
            this.ClientSize = new System.Drawing.Size(1300, 700);
            this.Text = "Form1";
            this.TopMost = false;
            // 
            // tabControl1
            // 
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabControl1.SizeMode = TabSizeMode.Normal;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // OwnerDrawFixed is what makes the TabControl raise DrawItem, which draws the close
            // icon.
            this.tabControl1.DrawMode = TabDrawMode.OwnerDrawFixed;
            this.tabControl1.DrawItem += new DrawItemEventHandler(this.tabControl1_DrawItem);
            this.tabControl1.MouseDown += new MouseEventHandler(this.tabControl1_MouseDown);
            // 
            // menuStrip1
            // 
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pdfSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.directPrintToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pageSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pdfSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pdfSaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.howToUseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // fileSetToolStripMenuItem
            // 
            this.fileSetToolStripMenuItem.Text = "ファイル";
            // 
            // printSetToolStripMenuItem
            // 
            this.printSetToolStripMenuItem.Text = "印刷";
            // 
            // pdfSetToolStripMenuItem
            // 
            this.pdfSetToolStripMenuItem.Text = "PDF";
            // 
            // helpSetToolStripMenuItem
            // 
            this.helpSetToolStripMenuItem.Text = "ヘルプ";
            // 
            // openFileToolStripMenuItem
            // 
            this.openFileToolStripMenuItem.Text = "開く";
            this.openFileToolStripMenuItem.Click += new System.EventHandler(this.openFileToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Text = "終了";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Text = "印刷";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // directPrintToolStripMenuItem
            // 
            this.directPrintToolStripMenuItem.Text = "クイック印刷";
            this.directPrintToolStripMenuItem.Click += new System.EventHandler(this.directPrintToolStripMenuItem_Click);
            // 
            // pageSettingToolStripMenuItem
            // 
            this.pageSettingToolStripMenuItem.Text = "ページ設定";
            this.pageSettingToolStripMenuItem.Click += new System.EventHandler(this.pageSettingToolStripMenuItem_Click);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.Text = "印刷プレビュー";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.printPreviewToolStripMenuItem_Click);
            // 
            // pdfSettingToolStripMenuItem
            // 
            this.pdfSettingToolStripMenuItem.Text = "設定";
            this.pdfSettingToolStripMenuItem.Click += new System.EventHandler(this.pdfSettingToolStripMenuItem_Click);
            // 
            // pdfSaveToolStripMenuItem
            // 
            this.pdfSaveToolStripMenuItem.Text = "PDF保存";
            this.pdfSaveToolStripMenuItem.Click += new System.EventHandler(this.pdfSaveToolStripMenuItem_Click);
            // 
            // howToUseToolStripMenuItem
            // 
            this.howToUseToolStripMenuItem.Text = "使い方";
            this.howToUseToolStripMenuItem.Click += new System.EventHandler(this.howToUseToolStripMenuItem_Click);
            // 
            // licenseToolStripMenuItem
            // 
            this.licenseToolStripMenuItem.Text = "使用許諾契約書";
            this.licenseToolStripMenuItem.Click += new System.EventHandler(this.licenseToolStripMenuItem_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[]{fileSetToolStripMenuItem,printSetToolStripMenuItem,pdfSetToolStripMenuItem,helpSetToolStripMenuItem});
            // 
            // fileSetToolStripMenuItem
            // 
            fileSetToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]{openFileToolStripMenuItem,exitToolStripMenuItem});
            // 
            // printSetToolStripMenuItem
            // 
            printSetToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]{printToolStripMenuItem,directPrintToolStripMenuItem,pageSettingToolStripMenuItem,printPreviewToolStripMenuItem});
            // 
            // pdfSetToolStripMenuItem
            // 
            pdfSetToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]{pdfSettingToolStripMenuItem,pdfSaveToolStripMenuItem});
            // 
            // helpSetToolStripMenuItem
            // 
            helpSetToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]{howToUseToolStripMenuItem,licenseToolStripMenuItem});
            // 
            // menuStrip2
            // 
            this.menuStrip2 = new System.Windows.Forms.MenuStrip();
            this.pageSettingButton = new System.Windows.Forms.ToolStripButton();
            this.printPreviewButton = new System.Windows.Forms.ToolStripButton();
            this.printButton = new System.Windows.Forms.ToolStripButton();
            this.directPrintButton = new System.Windows.Forms.ToolStripButton();
            this.listViewButton = new System.Windows.Forms.ToolStripButton();
            this.pdfSaveButton = new System.Windows.Forms.ToolStripButton();
            this.topButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            // 
            // pageSettingButton
            // 
            this.pageSettingButton.Text = "ページ設定";
            this.pageSettingButton.Click += new System.EventHandler(this.pageSettingButton_Click);
            // 
            // printPreviewButton
            // 
            this.printPreviewButton.Text = "印刷プレビュー";
            this.printPreviewButton.Click += new System.EventHandler(this.printPreviewButton_Click);
            // 
            // printButton
            // 
            this.printButton.Text = "印刷";
            this.printButton.Click += new System.EventHandler(this.printButton_Click);
            // 
            // directPrintButton
            // 
            this.directPrintButton.Text = "クイック印刷";
            this.directPrintButton.Click += new System.EventHandler(this.directPrintButton_Click);
            // 
            // pdfSaveButton
            // 
            this.pdfSaveButton.Text = "PDF保存";
            this.pdfSaveButton.Click += new System.EventHandler(this.pdfSaveButton_Click);
            // 
            // listViewButton
            // 
            this.listViewButton.Text = "一覧表形式で表示する";
            this.listViewButton.Click += new System.EventHandler(this.listViewButton_Click);
            // 
            // topButton
            // 
            this.topButton.Text = "最前面に固定する";
            this.topButton.Click += new System.EventHandler(this.topButton_Click);
            // 
            // strip2
            // 
            this.menuStrip2.Items.AddRange(new ToolStripItem[]{pageSettingButton,printPreviewButton,printButton,directPrintButton,toolStripSeparator1,pdfSaveButton,toolStripSeparator2,listViewButton,topButton});
            // 
            // statusStrip1
            // 
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.Add(this.toolStripStatusLabel1);
            // 
            // Form1
            // 
            this.Controls.AddRange(new Control[]{this.tabControl1,this.menuStrip2,this.menuStrip1,this.statusStrip1});
            this.menuStrip1.Dock = DockStyle.Top;
            this.menuStrip2.Dock = DockStyle.Top;
            this.statusStrip1.Dock = DockStyle.Bottom;
            this.tabControl1.Dock = DockStyle.Fill;
            // 
            // コントロールの再開（ここまで）
            // 
            this.ResumeLayout();
        }


        /// <summary>
        /// 選択中のタブのWebBrowserコンポーネントの取得メソッド
        /// </summary>
        /// <returns></returns>
        private CustomWebBrowser getSelectedWebBrowser()
        {
            // Requires a selected tab whose first control is a CustomWebBrowser. Every tab built
            // by addNewTab has one.
            return (CustomWebBrowser)tabControl1.SelectedTab.Controls[0];
        }

        /// <summary>
        /// タブが1つでもあるかどうか検査メソッド
        /// </summary>
        /// <returns></returns>
        private bool isExistTab()
        {
            return tabControl1.TabPages.Count > 0;
        }

        /// <summary>
        /// xmlファイル選択画面の表示メソッド
        /// </summary>
        private void openXmlFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "xml files (*.xml)|*.xml";
            ofd.Multiselect = false;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                addNewTab(ofd.FileName);
            }
        }

        /// <summary>
        /// タブ追加メソッド
        /// </summary>
        /// <param name="xmlFilePath"></param>
        private void addNewTab(string xmlFilePath)
        {
            // Setting TopMost on and straight back off raises the window above others, for example
            // when a file arrives from a second launch. It is skipped while the user has pinned
            // the window, so the pin is not cleared.
            if (!this.TopMost)
            {
                this.TopMost = true;
                this.TopMost = false;
            }

            // Paths are compared as exact strings, so the same file reached through a different
            // spelling or letter case opens a second tab.
            int indexOfOpenedTab = indexOfOpenedXmlFilePath(xmlFilePath);
            if (indexOfOpenedTab >= 0)
            {
                tabControl1.SelectedIndex = indexOfOpenedTab;
                return;
            }

            string xslFile = getXslFilePath(xmlFilePath);
            string viewHtml = "";
            bool isUsedXsl = false;
            bool isList = false;
            if (xslFile != null)
            {
                viewHtml = transformXmlWithXslToHtml(xmlFilePath, xslFile);
                isUsedXsl = true;
                isList = canViewedList(xslFile);
            }
            else
            {
                viewHtml = convertXmlWithoutXslToHtml(xmlFilePath);
            }
            // An empty string means conversion failed. The converter has already shown the error,
            // so no tab is created.
            if (viewHtml == "")
            {
                return;
            }

            //WebBrowserのタブを作成
            CustomWebBrowser webBrowser1 = new CustomWebBrowser();
            webBrowser1.xmlFilePath = xmlFilePath;
            webBrowser1.isList = isList;
            webBrowser1.isViewdList = false;
            webBrowser1.isUsedXsl = isUsedXsl;
            webBrowser1.orgHtml = viewHtml;
            webBrowser1.AllowWebBrowserDrop = false;
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.DocumentTitleChanged += webBrowser1_DocumentTitleChanged;
            webBrowser1.StatusTextChanged += webBrowser1_StatusTextChanged;
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            webBrowser1.Navigating += new WebBrowserNavigatingEventHandler(webBrowser1_Navigating);
            // Setting DocumentText starts loading the page. DocumentCompleted, and with it the
            // trial notice, fires for every page loaded here and for every switch of the list
            // view.
            webBrowser1.DocumentText = viewHtml;
            TabPage newTab = new TabPage();
            newTab.Text = "新しいタブ";
            newTab.Controls.Add(webBrowser1);
            tabControl1.Controls.Add(newTab);
            // Keeps the toolbar in step with the new tab: the list view only when a list
            // stylesheet exists, and PDF only when an XSL was used.
            listViewButton.Enabled = webBrowser1.isList;
            pdfSaveButton.Enabled = webBrowser1.isUsedXsl;
            pdfSaveToolStripMenuItem.Enabled = webBrowser1.isUsedXsl;
            tabControl1.SelectTab(newTab);
        }

        /// <summary>
        /// タブ削除メソッド
        /// </summary>
        /// <param name="tabIndex"></param>
        private void delTab(int tabIndex)
        {
            if (MessageBox.Show("タブを削除しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                tabControl1.TabPages[tabIndex].Controls[0].Dispose();
                tabControl1.TabPages.RemoveAt(tabIndex);

                if (!isExistTab())
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// XML文書をHTML文書に変換する（XslStyleSheetなしの場合）
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <returns></returns>
        private string convertXmlWithoutXslToHtml(string xmlFilePath)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are prohibited and there is no resolver, so a DOCTYPE raises XmlException and
            // nothing external is fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            string outHtml = "";
            using (XmlReader reader = XmlReader.Create(xmlFilePath, settings))
            {
                try
                {
                    // Only reads up to the first content node. This checks the prolog and root
                    // start, not the whole document, before the raw text is shown.
                    reader.MoveToContent();
                    // HtmlEncode makes the markup display as text. pre-wrap and break-word wrap
                    // long lines instead of scrolling sideways.
                    outHtml = "<pre style='white-space: pre-wrap; word-wrap: break-word;'>" + HttpUtility.HtmlEncode(System.IO.File.ReadAllText(xmlFilePath)) + "</pre>";
                }
                catch (XmlException)
                {
                    MessageBox.Show("XMLファイルが不正です。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "";
                }
                catch (Exception)
                {
                    MessageBox.Show("ファイルオープンに失敗しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "";
                }
            }
            if (outHtml == "")
            {
                MessageBox.Show("XMLファイルが空です。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return outHtml;
        }

        /// <summary>
        /// JavaScript除去メソッド
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private string delScript(string html)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            // scriptタグ除去
            HtmlNodeCollection scriptNodes = doc.DocumentNode.SelectNodes("//script");
            // HtmlAgilityPack's SelectNodes returns null rather than an empty collection when
            // nothing matches, hence the null checks.
            if (scriptNodes != null)
            {
                foreach (HtmlNode script in scriptNodes)
                {
                    script.Remove();
                }
            }
            // onイベント除去
            // Removes every attribute named on*, and every attribute whose value, with entities
            // decoded and spaces and control characters dropped, is a javascript: or vbscript: URL.
            foreach (HtmlNode n in doc.DocumentNode.Descendants())
            {
                foreach (HtmlAttribute attr in n.Attributes.ToList())
                {
                    string value = new string(HtmlEntity.DeEntitize(attr.Value ?? "").Where(c => c > ' ').ToArray()).ToLowerInvariant();
                    if (attr.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase) || value.StartsWith("javascript:") || value.StartsWith("vbscript:"))
                    {
                        attr.Remove();
                    }
                }
            }
            // aタグリンクの修正（_blanck）
            HtmlNodeCollection linkNodes = doc.DocumentNode.SelectNodes("//a");
            if (linkNodes != null)
            {
                foreach (HtmlNode link in linkNodes)
                {
                    // Every anchor gets target=_blank, overwriting any target the stylesheet set.
                    link.SetAttributeValue("target", "_blank");
                }
            }
            return doc.DocumentNode.WriteTo();
        }

        /// <summary>
        /// 体験版をHTML文書に変換するメソッド
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private string showTrialToHtml(string html)
        {
            //体験版の文字を表示
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            HtmlNode bodyNode = doc.DocumentNode.SelectSingleNode("//body");
            if (bodyNode != null)
            {
                HtmlNode trialNode = HtmlNode.CreateNode("<div style='z-index:10;width:100%;height:100%;font-size:100pt;position:fixed;text-align:center;top:350px;left:0px;font-weight:bold;font-family:\"Yu Gothic\";opacity:0.6;'>試用版</div>");
                // Inserted as the first child of body. position:fixed with z-index 10 and opacity
                // 0.6 keeps the mark over the page while it scrolls. With no body element, no
                // watermark is added.
                bodyNode.InsertBefore(trialNode, bodyNode.ChildNodes[0]);
            }
            HtmlNode headNode = doc.DocumentNode.SelectSingleNode("//head");
            if (headNode != null)
            {
                // Appended to head so the IE-based WebBrowser control renders in IE11 mode. With
                // no head element, the meta is not added.
                HtmlNode metaNode = HtmlNode.CreateNode("<meta http-equiv='X-UA-Compatible' content='IE=11'>");
                headNode.AppendChild(metaNode);
            }
            return doc.DocumentNode.WriteTo();
        }

        /// <summary>
        /// 最前面の固定・切り替えするメソッド
        /// </summary>
        private void switchForeground()
        {
            this.TopMost = !this.TopMost;
            if (this.TopMost)
            {
                topButton.Text = "最前面固定解除";
            }
            else
            {
                topButton.Text = "最前面に固定する";
            }
        }

        /// <summary>
        /// 読み込んだXMLファイルのタブインデックス取得メソッド
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <returns></returns>
        private int indexOfOpenedXmlFilePath(string xmlFilePath)
        {
            for (int i = 0; i < tabControl1.Controls.Count; i++)
            {
                CustomWebBrowser webBrowser = (CustomWebBrowser)tabControl1.TabPages[i].Controls[0];
                if (xmlFilePath == webBrowser.xmlFilePath)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// XSLファイルパス取得メソッド
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <returns></returns>
        private string? getXslFilePath(string xmlFilePath)
        {
            string xmlFile = System.IO.File.ReadAllText(xmlFilePath);
            // s = シングルライン モードを使用
            // i = 大文字と小文字を区別しない検索
            Match m = Regex.Match(xmlFile, "<\\?\\s*xml-stylesheet.*href=\"(.+\\.xsl)\".*\\?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                string xslHref = m.Groups[1].Value;
                //http:やhttps:でパスが始まっているか確認
                Uri? uriResult;
                // Only http and https URLs are fetched. Any other href falls through to
                // Path.Combine, which returns the href unchanged when it is already a rooted path.
                bool isHttpOrHttpsFilepath = Uri.TryCreate(xslHref, UriKind.Absolute, out uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                if (isHttpOrHttpsFilepath)
                {
                    try
                    {
                        // A synchronous wait on the UI thread, so the window stalls until the
                        // request finishes or HttpClient's timeout expires. Any failure or
                        // non-success status returns null, and the file is then shown as raw XML.
                        if (_httpClient.GetAsync(xslHref).Result.IsSuccessStatusCode)
                        {
                            return xslHref;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return null;
                }
                // A relative href is resolved against the folder of the XML file, not the working
                // directory.
                string xslFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmlFilePath), xslHref);
                if (!System.IO.File.Exists(xslFilePath))
                {
                    return null;
                }
                else
                {
                    return xslFilePath;
                }
            }
            return null;
        }

        /// <summary>
        /// リスト表示に切り替えるメソッド
        /// </summary>
        private void showListView()
        {
            CustomWebBrowser webBrowser = getSelectedWebBrowser();
            string xmlFilePath = webBrowser.xmlFilePath;
            string xslFilePath = "";
            if (!webBrowser.isViewdList)
            {
                // Going to the list uses the bundled list stylesheet. Going back looks up the
                // document's own stylesheet again.
                xslFilePath = getListXslFilePath();
            }
            else
            {
                xslFilePath = getXslFilePath(xmlFilePath);
            }
            string viewHtml = transformXmlWithXslToHtml(xmlFilePath, xslFilePath);
            if (viewHtml == "")
            {
                return;
            }
            // orgHtml is replaced as well, so a PDF saved now matches the layout on screen.
            webBrowser.orgHtml = viewHtml;
            webBrowser.DocumentText = viewHtml;
            if (!webBrowser.isViewdList)
            {
                listViewButton.Text = "通知書表示に戻す";
            }
            else
            {
                listViewButton.Text = "一覧表形式で表示する";
            }
            // Flipped only after a successful transform, so a failed switch leaves both the view
            // and the button text unchanged.
            webBrowser.isViewdList = !webBrowser.isViewdList;
        }

        /// <summary>
        /// リスト表示用XSLファイルパスを取得するメソッド
        /// </summary>
        /// <returns></returns>
        private string getListXslFilePath()
        {
            string xmlFilePath = getSelectedWebBrowser().xmlFilePath;
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "list_xml", System.IO.Path.GetFileName(getXslFilePath(xmlFilePath) ?? ""));
        }

        /// <summary>
        /// リスト表示出来るか検査するメソッド
        /// </summary>
        /// <param name="xslFilePath"></param>
        /// <returns></returns>
        private bool canViewedList(string xslFilePath)
        {
            // Named after the document's own stylesheet. For example, style.xsl is looked up as
            // assets\list_xml\style.xsl.
            return System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "list_xml", System.IO.Path.GetFileName(xslFilePath)));
        }

        /// <summary>
        /// PerMonitorV2で起動時、フォントは通常解像度でスケールされるため、デバイスのDPIの比率を考慮して出力する（HTMLtoPDF用）
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private string convertDeviceDpiRatioToHtml(string html)
        {
#if NET
            if (Application.HighDpiMode == HighDpiMode.PerMonitorV2
                && tabControl1.DeviceDpi != 96)
            {
                // DPI比を計算（デバイスのDPI÷アプリケーションのDPI(96DPI)）
                float ratioDpi = ((float)tabControl1.DeviceDpi / 96);
                // 出力するHTMLのpt、pxの部分を正規表現で抜き出し、計算式を作る
                html = Regex.Replace(html, @"font-size[\t ]*:([0-9\.]+)(pt|px)", "font-size:calc($1$2 / " + ratioDpi + ")");
            }
#endif
            return html;
        }


        #region ビフォーレンダリングイベント
        /// <summary>
        /// XMLテキストを公文書HTMLに変換する処理
        /// </summary>
        /// <param name="xmlFilePath"></param>
        /// <param name="xslFilePath"></param>
        /// <returns></returns>
        private string transformXmlWithXslToHtml(string xmlFilePath, string xslFilePath)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            try
            {
                XsltSettings settings = new XsltSettings();
                // Disables embedded script blocks and document(). The null resolver also leaves
                // xsl:import and xsl:include unresolved.
                settings.EnableScript = false;
                settings.EnableDocumentFunction = false;
                xslt.Load(xslFilePath, settings, null);
                //変換
                var writer = new StringWriter();
                xslt.Transform(xmlFilePath, null, writer);
                string html = writer.ToString();
                writer.Close();
                //JavaScriptを削除
                html = delScript(html);
                //体験版情報追加
                html = showTrialToHtml(html);
                // Only an empty transform result reaches here empty, since the HtmlAgilityPack
                // round trips keep any content.
                if (html == "")
                {
                    MessageBox.Show("XMLファイルが空です。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return html;
            }
            catch (XmlException)
            {
                MessageBox.Show("XMLファイルが不正です。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
            catch (XsltException)
            {
                MessageBox.Show("XSLファイルが不正です。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
            catch (Exception)
            {
                MessageBox.Show("ファイルオープンに失敗しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }
        #endregion

        #region ファイル保存メソッド
        /// <summary>
        /// ファイル名の使用不可記号を全角記号に置換するメソッド
        /// </summary>
        /// <param name="fileName"></param>
        private string replaceDoubleByteSymbol(string fileName)
        {
            // linux, windows共通で使用不可記号をfilenameに使わない
            char[] from = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
            // Must stay the same length and order as 'from', since index i maps to index i. For
            // example, "A/B:C" becomes "A／B：C".
            char[] toChar = { '￥', '／', '：', '＊', '？', '”', '＜', '＞', '｜' };
            for (int i = 0; i < from.Length; i++)
            {
                fileName = fileName.Replace(from[i], toChar[i]);
            }
            return fileName;
        }

        /// <summary>
        /// PDF保存：該当タブのHTMLからPDFを作成する（xslファイルに対して）
        /// </summary>
        private void savePdfFile()
        {
            //ユーザー設定を取得
            ParamUserInfoSettings paramUserInfoSettings = new ParamUserInfoSettings();
            paramUserInfoSettings.Load();
            if (paramUserInfoSettings.PdfFileSaveConfirm == PdfFileSaveConfirm.Confirm)
            {
                if (MessageBox.Show("PDFファイルを保存しますか？", "確認", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                {
                    return;
                }
            }

            CustomWebBrowser webBrowser = getSelectedWebBrowser();
            string xmlFilePath = webBrowser.xmlFilePath;
            string fileName = System.IO.Path.GetFileNameWithoutExtension(xmlFilePath);
            //保存ファイル名が公文書の表題の場合
            if (paramUserInfoSettings.PdfFileName == PdfFileName.OfficialDocTitle)
            {
                if (webBrowser.title != "")
                {
                    fileName = replaceDoubleByteSymbol(webBrowser.title);
                }
            }

            string pdfFilePath = "";
            if (paramUserInfoSettings.PdfFileSaveDirectory == PdfFileSaveDirectory.BeforeDir)
            {
                pdfFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmlFilePath), fileName + ".pdf");
            }
            else if (paramUserInfoSettings.PdfFileSaveDirectory == PdfFileSaveDirectory.Child)
            {
                string pdfFileDirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmlFilePath), "pdf");
                // Creates a "pdf" folder next to the XML file on first use.
                if (!System.IO.Directory.Exists(pdfFileDirPath))
                {
                    System.IO.Directory.CreateDirectory(pdfFileDirPath);
                }
                pdfFilePath = System.IO.Path.Combine(pdfFileDirPath, fileName + ".pdf");
            }
            else
            {
                //PDF保存ダイアログを表示
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = fileName;
                saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(xmlFilePath);
                saveFileDialog.Filter = @"PDFファイル(*.pdf)|*.pdf|すべてのファイル(*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    pdfFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
            }
            //ファイルが存在した場合
            if (System.IO.File.Exists(pdfFilePath) && paramUserInfoSettings.PdfFileSaveDirectory != PdfFileSaveDirectory.EachTime)
            {
                if (MessageBox.Show("ファイルは既に存在します。上書きしますか？", "確認", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    return;
                }
            }
            // orgHtml is the script-stripped, watermarked HTML, so the PDF carries the watermark
            // too.
            createPdfFile(webBrowser.orgHtml, pdfFilePath);
            MessageBox.Show("PDFファイルを保存しました。", "正常", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// PDF作成メソッド
        /// </summary>
        /// <param name="html"></param>
        /// <param name="pdfFilePath"></param>
        private void createPdfFile(string html, string pdfFilePath)
        {
            // Only exact single-quoted 'Yu Gothic' and 'Yu Mincho' are rewritten. The Japanese
            // family name is put first so the font resolves under either name.
            string convertHtml = html.Replace("'Yu Gothic'", "'游ゴシック', 'Yu Gothic'").Replace("'Yu Mincho'", "'游明朝', 'Yu Mincho'");
            var doc = new HtmlToPdfDocument()
            {
                GlobalSettings =
                {
                    Orientation = WkHtmlToPdfDotNet.Orientation.Portrait,
                    PaperSize = WkHtmlToPdfDotNet.PaperKind.A4,
                    Outline = false,
                    Out = pdfFilePath,
                    Margins = new MarginSettings()
                    {
                        Top = 0.4,
                        Right = 0.4,
                        Left = 0.4,
                        Bottom = 0.4,
                        Unit = Unit.Inches
                    },
                },
                Objects = {
                    new ObjectSettings() {
                        HtmlContent = convertHtml,
                        WebSettings = { DefaultEncoding = "utf-8" },
                        LoadSettings = { ZoomFactor = 1.2 },
                    }
                }
            };
            // Blocks until the PDF has been written to the Out path set above.
            _converter.Convert(doc);
        }
        #endregion

        /// <summary>
        /// 設定画面展開メソッド
        /// </summary>
        private void openSettingsWindow()
        {
            Form2 setting = new Form2();
            setting.Show();
        }

        /// <summary>
        /// 使い方画面展開メソッド
        /// </summary>
        private void openHowToUse()
        {
            openTextFile("usage.txt");
        }

        /// <summary>
        /// 使用許諾契約書画面展開メソッド
        /// </summary>
        private void openLicense()
        {
            openTextFile("license.txt");
        }

        /// <summary>
        /// テキストファイルオープンメソッド
        /// </summary>
        /// <param name="textFileName"></param>
        private void openTextFile(string textFileName)
        {
            Process.Start("notepad.exe", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, textFileName));
        }

        #region メニューイベント
        /// <summary>
        /// 開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openXmlFile();
        }

        /// <summary>
        /// 終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// 印刷ダイアログ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().ShowPrintDialog();
        }

        /// <summary>
        /// ダイレクト印刷
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void directPrintToolStripMenuItem_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().Print();
        }

        /// <summary>
        /// 印刷設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pageSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().ShowPageSetupDialog();
        }

        /// <summary>
        /// 印刷プレビュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().ShowPrintPreviewDialog();
        }

        /// <summary>
        /// PDF設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pdfSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openSettingsWindow();
        }

        /// <summary>
        /// PDF保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pdfSaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            savePdfFile();
        }

        /// <summary>
        /// 使い方
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void howToUseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openHowToUse();
        }

        /// <summary>
        /// 使用許諾契約書
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            openLicense();
        }
        #endregion

        #region ツールバーアイテム
        /// <summary>
        /// ページ設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pageSettingButton_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().ShowPageSetupDialog();
        }

        /// <summary>
        /// 印刷プレビュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printPreviewButton_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().ShowPrintPreviewDialog();
        }

        /// <summary>
        /// 印刷
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printButton_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().ShowPrintDialog();
        }

        /// <summary>
        /// クイック印刷
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void directPrintButton_Click(object sender, EventArgs e)
        {
            getSelectedWebBrowser().Print();
        }

        /// <summary>
        /// PDF保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pdfSaveButton_Click(object sender, EventArgs e)
        {
            savePdfFile();
        }

        /// <summary>
        /// 一覧表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewButton_Click(object sender, EventArgs e)
        {
            showListView();
        }

        /// <summary>
        /// 最前面に固定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void topButton_Click(object sender, EventArgs e)
        {
            switchForeground();
        }
        #endregion

        #region WebBrowserイベント
        /// <summary>
        /// ナビゲーティングイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void webBrowser1_Navigating(object? sender, WebBrowserNavigatingEventArgs e)
        {
            System.Windows.Forms.HtmlDocument document = ((WebBrowser)sender).Document;
            // Cancels navigation only when the page has an element with id or name "userName"
            // whose value is empty. Pages without it navigate freely.
            if (document != null && document.All["userName"] != null && string.IsNullOrEmpty(document.All["userName"].GetAttribute("value")))
            {
                //cancel current navigation
                e.Cancel = true;
                MessageBox.Show("You must enter your name before you can navigate to " + e.Url.ToString());
            }
        }

        /// <summary>
        /// ステータステキストを制御するメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void webBrowser1_StatusTextChanged(object? sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = ((WebBrowser)sender).StatusText;
        }

        /// <summary>
        /// ドキュメントタイトルを制御するメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void webBrowser1_DocumentTitleChanged(object? sender, EventArgs e)
        {
            CustomWebBrowser webBrowser = (CustomWebBrowser)sender;
            string title = webBrowser.DocumentTitle.Trim();
            // An empty document title falls back to the XML file name. That is why title is
            // non-empty whenever savePdfFile reads it after a page has loaded.
            if (title == "")
            {
                title = System.IO.Path.GetFileName(webBrowser.xmlFilePath);
            }
            webBrowser.title = title;
            this.Text = title;
            ((TabPage)webBrowser.Parent).Text = System.IO.Path.GetFileName(webBrowser.xmlFilePath) + "　　";
        }

        /// <summary>
        /// ドキュメント制御が完了していることをアプリケーションに通知します
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void webBrowser1_DocumentCompleted(object? sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Shown each time any tab finishes loading a document.
            MessageBox.Show("これは試用版です。試用版は下記の制限があります。\n・「試用版」の文字が表示されます。\n・起動の際にこのメッセージボックスが表示されます。\n・機能制限はありません。\n\n正式版は下記URLでご購入ください。\nhttps://evdetor.example/items/64207874", "情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }


        #endregion

        /// <summary>
        /// タブ切り替えイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabControl1_SelectedIndexChanged(object? sender, EventArgs e)
        {
            // With no tabs left there is no browser to read, so the UI is reset and the method
            // returns.
            if (!isExistTab())
            {
                this.Text = "公文書XMLビューアー";
                toolStripStatusLabel1.Text = "";
                listViewButton.Enabled = false;
                pdfSaveButton.Enabled = false;
                return;
            }
            CustomWebBrowser webBrowser = getSelectedWebBrowser();
            this.Text = webBrowser.title;
            toolStripStatusLabel1.Text = webBrowser.StatusText;
            listViewButton.Enabled = webBrowser.isList;
            pdfSaveButton.Enabled = webBrowser.isUsedXsl;
            pdfSaveToolStripMenuItem.Enabled = webBrowser.isUsedXsl;
            if (webBrowser.isViewdList)
            {
                listViewButton.Text = "通知書表示に戻す";
            }
            else
            {
                listViewButton.Text = "一覧表形式で表示する";
            }
        }

        /// <summary>
        /// タブに×ボタンのイベント（描画）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabControl1_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The icon is loaded from disk on every draw and disposed after it.
            Icon icon = new Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "close.ico"));
            if (e.Index == tabControl1.SelectedIndex)
            {
                e.Graphics.DrawIcon(icon, getCloseIconRect(e.Bounds, true));
                e.Graphics.DrawString(tabControl1.TabPages[e.Index].Text, e.Font, Brushes.Black, e.Bounds.Left + 5, e.Bounds.Top + 4);
            }
            else
            {
                e.Graphics.DrawIcon(icon, getCloseIconRect(e.Bounds, false));
                e.Graphics.DrawString(tabControl1.TabPages[e.Index].Text, e.Font, Brushes.Black, e.Bounds.Left + 2, e.Bounds.Top + 3);
            }
            icon.Dispose();
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// タブの×ボタンの位置を返すメソッド（描画と押下で共通）
        /// </summary>
        /// <param name="tabRect"></param>
        /// <param name="isSelected"></param>
        /// <returns></returns>
        private Rectangle getCloseIconRect(Rectangle tabRect, bool isSelected)
        {
            // 16×16: the selected tab at right-22/top+4, the others at right-17/top+3. For example,
            // an unselected tab with Right=200 and Top=2 reacts to x 183..198, y 5..20.
            return isSelected ? new Rectangle(tabRect.Right - 22, tabRect.Top + 4, 16, 16) : new Rectangle(tabRect.Right - 17, tabRect.Top + 3, 16, 16);
        }

        /// <summary>
        /// タブに×ボタンのイベント（押下時）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabControl1_MouseDown(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < tabControl1.TabPages.Count; i++)
            {
                Rectangle rect = tabControl1.GetTabRect(i);
                // The hit area is the square where tabControl1_DrawItem draws the icon.
                Rectangle closeIconRect = getCloseIconRect(rect, i == tabControl1.SelectedIndex);
                if (closeIconRect.Contains(e.Location))
                {
                    delTab(i);
                    return;
                }
            }
        }

        /// <summary>
        /// 印刷ダイアログ（Ctrl+P）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Matches Ctrl+P exactly; Ctrl+Shift+P or Ctrl+Alt+P do not print.
            if (e.KeyData == (Keys.Control | Keys.P))
            {
                getSelectedWebBrowser().ShowPrintDialog();
            }
        }

        [STAThread]
        static void Main()
        {
            bool ownsMutex = false;
            try
            {
                //コマンドライン引数の取得
                string[] cmds = Environment.GetCommandLineArgs();
                // cmds[0] is this executable, so a file path needs at least two entries.
                if (cmds.Length <= 1)
                {
                    MessageBox.Show("XML公文書ファイルを右クリックして「プログラムを選択」から起動してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
                string xmlFilePath = cmds[1];
                if (!System.IO.File.Exists(xmlFilePath))
                {
                    MessageBox.Show("ファイルがありません。" + String.Join(",", cmds), "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
                // The extension test ignores case, so ".XML" is accepted.
                if (!".xml".Equals(System.IO.Path.GetExtension(xmlFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("XMLファイルではありません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }

                // WaitOne(0) returns at once; true means this process now owns the named mutex and
                // becomes the instance that keeps running, false means another instance already
                // holds it.
                ownsMutex = _mutex.WaitOne(0, false);
                if (!ownsMutex)
                {
                    // 二重起動していたため新たに開くのではなく、開いたファイルを追加する
                    ArgumentPipeClient(_APPID, cmds.Take(2).ToArray()).Wait();
                    return;
                }

                // Starts listening before the form exists, so a launch made during startup can
                // connect. Its message is only acted on once the form is open.
                ArgumentPipeServer(_APPID);

                Application.EnableVisualStyles();
                // The process runs DPI-unaware with GDI scaling, so Application.HighDpiMode is not
                // PerMonitorV2 here.
#if NET
                Application.SetHighDpiMode(HighDpiMode.DpiUnawareGdiScaled);
#endif
                Application.Run(new Form1(xmlFilePath));
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show("システムエラーが発生しました。:" + e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }
            finally
            {
                // ReleaseMutex is valid only for the owner, so it is called only when WaitOne
                // succeeded. Close runs on every path.
                if (ownsMutex)
                {
                    _mutex.ReleaseMutex();
                }
                _mutex.Close();
            }
        }

        public void Command(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }
            // cmds[1]はファイルパス
            this.Invoke(() =>
            {
                // args is the sender's command line split at its first ';', so index 1 is the file
                // path and index 0 is the sender's executable.
                addNewTab(args[1]);
            });
        }

        public static void ArgumentPipeServer(string pipeName)
        {
            Task.Run(() =>
            {
                while (_execution)
                {
                    // Allows one pipe instance at a time. It is disposed after each client
                    // disconnects and created again by the outer loop, so every second launch gets
                    // a fresh connection.
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
                    {
                        server.WaitForConnection();
                        var stream = new StreamString(server);
                        while (true)
                        {
                            // An empty or null string ends the loop for this connection, and the
                            // server goes back to waiting for the next client.
                            string argument = stream.ReadString();
                            if (string.IsNullOrEmpty(argument)) break;

                            // This runs on a pool thread. The first open form is taken to be the
                            // main Form1, because any Form2 window is opened later. A message that
                            // arrives before Application.Run shows the form finds no open form and
                            // is dropped.
                            var openForms = Application.OpenForms;
                            if (openForms.Count > 0)
                            {
                                ((Form1)openForms[0]).Command(argument.Split(new[] { ';' }, 2));
                            }
                            // Checks the flag again after each message, so clearing _execution
                            // stops the server once the current message is handled.
                            if (!_execution) break;
                        }

                    }
                }
            });
        }

        public static Task ArgumentPipeClient(string pipeName, string[] args)
        {
            return Task.Run(() =>
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
                {
                    // Connect() has no timeout. It waits until the single server pipe instance is
                    // free, so launches made at the same moment are served one after another.
                    client.Connect();

                    var stream = new StreamString(client);
                    // The receiving side splits at the first ';' and opens element 1, so cmds[0]
                    // (this executable) and cmds[1] (the file) must stay first and second. For example,
                    // "viewer.exe;C:\docs\a.xml" arrives as ["viewer.exe", "C:\docs\a.xml"].
                    stream.WriteString(string.Join(";", args));
                }
            });
        }
    }
}
