/*
 * Dialog that shows and edits the three PDF settings. The constructor builds the controls, loads
 * the saved ParamUserInfoSettings and checks the radio button that matches each value. Save builds
 * a new settings object from the checked buttons, writes it and closes the dialog. Cancel closes
 * the dialog without writing anything. Each setting's buttons sit in their own GroupBox, so a
 * button excludes only the others in its group.
 */
namespace XmlViewer
{
    /// <summary>
    /// PDF設定画面
    /// </summary>
    public class Form2 : Form
    {
        private System.Windows.Forms.RadioButton confirmRadioButton;
        private System.Windows.Forms.RadioButton noConfirmRadioButton;
        private System.Windows.Forms.RadioButton officialDocTitleRadioButton;
        private System.Windows.Forms.RadioButton xmlFileNameRadioButton;
        private System.Windows.Forms.RadioButton eachTimeRadioButton;
        private System.Windows.Forms.RadioButton beforeDirRadioButton;
        private System.Windows.Forms.RadioButton childRadioButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button cancelButton;

        public Form2()
        {
            // This must run first, because it creates the radio buttons. Until it runs they are
            // null, and the Checked assignments below would throw NullReferenceException.
            InitializeForm();
            //保存済みのユーザー設定を表示
            ParamUserInfoSettings paramUserInfoSettings = new ParamUserInfoSettings();
            // When no settings file exists, Load leaves each value at its enum's first member. A
            // first run therefore shows 確認する, 公文書の表題 and 毎回選択する checked.
            paramUserInfoSettings.Load();
            // Each button is checked by comparing against one enum member. A loaded value that is
            // a defined member therefore checks exactly one button in its group.
            confirmRadioButton.Checked = paramUserInfoSettings.PdfFileSaveConfirm == PdfFileSaveConfirm.Confirm;
            noConfirmRadioButton.Checked = paramUserInfoSettings.PdfFileSaveConfirm == PdfFileSaveConfirm.NoConfirm;
            officialDocTitleRadioButton.Checked = paramUserInfoSettings.PdfFileName == PdfFileName.OfficialDocTitle;
            xmlFileNameRadioButton.Checked = paramUserInfoSettings.PdfFileName == PdfFileName.XmlFileName;
            eachTimeRadioButton.Checked = paramUserInfoSettings.PdfFileSaveDirectory == PdfFileSaveDirectory.EachTime;
            beforeDirRadioButton.Checked = paramUserInfoSettings.PdfFileSaveDirectory == PdfFileSaveDirectory.BeforeDir;
            childRadioButton.Checked = paramUserInfoSettings.PdfFileSaveDirectory == PdfFileSaveDirectory.Child;
        }

        private void InitializeForm()
        {
            // Layout stays suspended while the controls are created and placed, and ResumeLayout
            // at the end applies it once.
            this.SuspendLayout();
            this.Text = "PDF設定";
            // The size is fixed and there are no maximize or minimize boxes, so the 360x330 client
            // area that every hard-coded bound below assumes cannot change.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new System.Drawing.Size(360, 330);
            this.confirmRadioButton = new System.Windows.Forms.RadioButton() { Text = "確認する" };
            this.noConfirmRadioButton = new System.Windows.Forms.RadioButton() { Text = "確認しない" };
            this.officialDocTitleRadioButton = new System.Windows.Forms.RadioButton() { Text = "公文書の表題" };
            this.xmlFileNameRadioButton = new System.Windows.Forms.RadioButton() { Text = "XMLファイル名" };
            this.eachTimeRadioButton = new System.Windows.Forms.RadioButton() { Text = "毎回選択する" };
            this.beforeDirRadioButton = new System.Windows.Forms.RadioButton() { Text = "XMLファイルと同じフォルダ" };
            this.childRadioButton = new System.Windows.Forms.RadioButton() { Text = "pdfフォルダ" };
            // A group is 25 + 25 per button high. Two buttons give 75 (10 to 85, then 90 to 165).
            // Three give 100 (170 to 270), which leaves the buttons at 290 clear.
            addGroupBox("PDF保存の確認", 10, confirmRadioButton, noConfirmRadioButton);
            addGroupBox("ファイル名", 90, officialDocTitleRadioButton, xmlFileNameRadioButton);
            addGroupBox("保存先", 170, eachTimeRadioButton, beforeDirRadioButton, childRadioButton);
            // 
            // saveButton
            // 
            this.saveButton = new System.Windows.Forms.Button();
            this.saveButton.Text = "保存";
            // Save spans 170 to 255 and Cancel 265 to 350, which leaves a 10 px margin to the 360
            // px width.
            this.saveButton.SetBounds(170, 290, 85, 28);
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton = new System.Windows.Forms.Button();
            this.cancelButton.Text = "キャンセル";
            this.cancelButton.SetBounds(265, 290, 85, 28);
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            this.Controls.AddRange(new Control[]{this.saveButton,this.cancelButton});
            // Enter clicks Save and Escape clicks Cancel, so the keyboard reaches the same
            // handlers as the mouse.
            this.AcceptButton = this.saveButton;
            this.CancelButton = this.cancelButton;
            this.ResumeLayout();
        }

        /// <summary>
        /// 設定1つ分のラジオボタンのグループを追加するメソッド
        /// </summary>
        private void addGroupBox(string text, int top, params System.Windows.Forms.RadioButton[] radioButtons)
        {
            GroupBox groupBox = new GroupBox();
            groupBox.Text = text;
            // The extra 25 px makes room for the caption. Buttons sit at y = 20 + i*25, so three
            // buttons land at 20, 45 and 70, inside a height of 100.
            groupBox.SetBounds(10, top, 340, 25 + radioButtons.Length * 25);
            for (int i = 0; i < radioButtons.Length; i++)
            {
                radioButtons[i].SetBounds(15, 20 + i * 25, 310, 22);
                groupBox.Controls.Add(radioButtons[i]);
            }
            this.Controls.Add(groupBox);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveButton_Click(object sender, EventArgs e)
        {
            // A fresh object is filled rather than a loaded one. All three properties are assigned
            // below, so the file is fully replaced by the dialog's current state.
            ParamUserInfoSettings paramUserInfoSettings = new ParamUserInfoSettings();
            // Two-option groups test only the first button. Anything other than Confirm or
            // OfficialDocTitle being checked saves the second member.
            paramUserInfoSettings.PdfFileSaveConfirm = confirmRadioButton.Checked ? PdfFileSaveConfirm.Confirm : PdfFileSaveConfirm.NoConfirm;
            paramUserInfoSettings.PdfFileName = officialDocTitleRadioButton.Checked ? PdfFileName.OfficialDocTitle : PdfFileName.XmlFileName;
            // If neither BeforeDir nor Child is checked, the chain falls through to EachTime.
            if (beforeDirRadioButton.Checked)
            {
                paramUserInfoSettings.PdfFileSaveDirectory = PdfFileSaveDirectory.BeforeDir;
            }
            else if (childRadioButton.Checked)
            {
                paramUserInfoSettings.PdfFileSaveDirectory = PdfFileSaveDirectory.Child;
            }
            else
            {
                paramUserInfoSettings.PdfFileSaveDirectory = PdfFileSaveDirectory.EachTime;
            }
            // If Save throws, Close below is skipped and the dialog stays open.
            paramUserInfoSettings.Save();
            this.Close();
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Nothing is written, so a change made in the dialog is lost and the settings file
            // keeps its earlier values.
            this.Close();
        }
    }
}
