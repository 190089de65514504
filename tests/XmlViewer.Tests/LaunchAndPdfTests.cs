/*
 * Tests three things: a second launch passing its file over a named pipe to the running Form1,
 * Form2 saving or keeping settings, and PDF saving as the settings direct. savePdf writes
 * settings, opens Form1 with a given title, clicks the PDF button and returns the texts of the
 * message boxes shown. pdfText extracts a PDF's text with pdftotext so the tests can check
 * content.
 */
using XmlViewer;

public class LaunchAndPdfTests
{
    [Fact]
    public void SecondLaunchHandsItsFileToTheRunningWindow()
    {
        string notice = Ui.Example("notice.xml");
        string plain = Path.Combine(Path.GetDirectoryName(notice), "plain.xml");
        string plainCopy = Path.Combine(Path.GetDirectoryName(notice), "plain2.xml");
        // The copy gives a second, distinct path. Both sends must add a tab, whereas sending an
        // already open path would only select its tab.
        File.Copy(plain, plainCopy);
        // A unique pipe name keeps this run's server apart from any other.
        string pipeName = "XmlViewer.Tests." + Guid.NewGuid().ToString("N");
        using (var form = new Form1(notice))
        {
            form.Show();
            // The server is started before any client sends.
            Form1.ArgumentPipeServer(pipeName);
            foreach (string path in new[] { plain, plainCopy })
            {
                int tabs = Ui.Tabs(form).TabCount;
                // The array mimics a command line, with the program name first and then the file.
                Task sent = Form1.ArgumentPipeClient(pipeName, new[] { "XmlViewer.exe", path });
                // Messages are pumped because the tab is added on the UI thread. The loop waits
                // until the send has finished and exactly one tab has been added.
                Ui.PumpUntil(() => sent.IsCompleted && Ui.Tabs(form).TabCount == tabs + 1);
                Assert.Equal(path, Ui.Browser(form).xmlFilePath);
            }
        }
    }

    [Fact]
    public void SettingsWindowSavesOnSaveAndKeepsOnCancel()
    {
        // Saving an object with default values resets the file, so the first dialog must show 確認する
        // checked.
        new ParamUserInfoSettings().Save();
        using (var form = new Form2())
        {
            form.Show();
            Assert.True(Ui.Get<RadioButton>(form, "confirmRadioButton").Checked);
            Ui.Get<RadioButton>(form, "noConfirmRadioButton").Checked = true;
            Ui.Get<RadioButton>(form, "xmlFileNameRadioButton").Checked = true;
            Ui.Get<RadioButton>(form, "childRadioButton").Checked = true;
            Ui.Get<Button>(form, "saveButton").PerformClick();
        }
        var saved = new ParamUserInfoSettings();
        saved.Load();
        Assert.Equal((PdfFileSaveConfirm.NoConfirm, PdfFileName.XmlFileName, PdfFileSaveDirectory.Child), (saved.PdfFileSaveConfirm, saved.PdfFileName, saved.PdfFileSaveDirectory));
        using (var form = new Form2())
        {
            form.Show();
            Assert.True(Ui.Get<RadioButton>(form, "childRadioButton").Checked);
            Ui.Get<RadioButton>(form, "beforeDirRadioButton").Checked = true;
            // Cancel must not write, so reloading below still gives Child, not BeforeDir.
            Ui.Get<Button>(form, "cancelButton").PerformClick();
        }
        saved.Load();
        Assert.Equal(PdfFileSaveDirectory.Child, saved.PdfFileSaveDirectory);
    }

    static List<string> savePdf(string xml, PdfFileSaveDirectory directory, string title, DialogResult answer)
    {
        // NoConfirm skips the confirmation box. PdfFileName stays OfficialDocTitle, so the title
        // decides the name; the tests expect an empty title to fall back to the XML file's name.
        new ParamUserInfoSettings { PdfFileSaveConfirm = PdfFileSaveConfirm.NoConfirm, PdfFileSaveDirectory = directory }.Save();
        using (var form = new Form1(xml))
        {
            Ui.Browser(form).title = title;
            return Ui.Answer(answer, () => Ui.Get<ToolStripButton>(form, "pdfSaveButton").PerformClick());
        }
    }

    static string pdfText(string pdf)
    {
        // The "-" argument makes pdftotext write the text to standard output, which is read until
        // end of stream.
        var info = new System.Diagnostics.ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
        using (var process = System.Diagnostics.Process.Start(info))
        {
            return process.StandardOutput.ReadToEnd();
        }
    }

    [Fact]
    public void PdfSaveWritesTheShownDocumentBesideTheXmlFile()
    {
        string xml = Ui.Example("notice.xml");
        Assert.Equal(new[] { "PDFファイルを保存しました。" }, savePdf(xml, PdfFileSaveDirectory.BeforeDir, "", DialogResult.OK));
        string pdf = Path.ChangeExtension(xml, ".pdf");
        // A PDF file begins with the "%PDF" header.
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        string text = pdfText(pdf);
        Assert.Contains("Notice of Premium 2026", text);
        Assert.Contains("June: 17040", text);
    }

    [Fact]
    public void PdfSaveNamesByTitleUsesThePdfFolderAndAsksBeforeOverwriting()
    {
        string xml = Ui.Example("notice.xml");
        // The title contains each of \ / : * ? " < > |. The expected file name has each one
        // replaced by its full-width form, inside a pdf folder beside the XML file.
        savePdf(xml, PdfFileSaveDirectory.Child, "A\\B/C:D*E?F\"G<H>I|J", DialogResult.OK);
        string pdf = Path.Combine(Path.GetDirectoryName(xml), "pdf", "A￥B／C：D＊E？F”G＜H＞I｜J.pdf");
        Assert.Contains("Notice of Premium 2026", pdfText(pdf));

        // With a file already present, answering Cancel to the overwrite question must leave its
        // "old" text untouched.
        File.WriteAllText(Path.ChangeExtension(xml, ".pdf"), "old");
        Assert.Equal(new[] { "ファイルは既に存在します。上書きしますか？" }, savePdf(xml, PdfFileSaveDirectory.BeforeDir, "", DialogResult.Cancel));
        Assert.Equal("old", File.ReadAllText(Path.ChangeExtension(xml, ".pdf")));
    }
}
