/*
 * Tests Form1's tabs and toolbar: a second file adds a tab, reopening a path selects its tab, the
 * close icon asks before removing, the list-view and pin buttons toggle, and help opens text files
 * in notepad. Private methods and fields are reached through Ui's reflection helpers.
 */
using XmlViewer;

public class TabTests
{
    [Fact]
    public void SecondDocumentAddsATabAndSwitchingBackRestoresTheFirstTabsButtons()
    {
        string notice = Ui.Example("notice.xml");
        using (var form = new Form1(notice))
        {
            form.Show();
            // plain.xml has no stylesheet, so its tab disables listViewButton. Switching back to
            // tab 0 must enable it again, along with both PDF controls.
            Ui.Call(form, "addNewTab", Path.Combine(Path.GetDirectoryName(notice), "plain.xml"));
            Assert.Equal(2, Ui.Tabs(form).TabCount);
            Assert.False(Ui.Get<ToolStripButton>(form, "listViewButton").Enabled);
            Ui.Tabs(form).SelectedIndex = 0;
            Assert.True(Ui.Get<ToolStripButton>(form, "listViewButton").Enabled);
            Assert.True(Ui.Get<ToolStripButton>(form, "pdfSaveButton").Enabled);
            Assert.True(Ui.Get<ToolStripMenuItem>(form, "pdfSaveToolStripMenuItem").Enabled);
        }
    }

    [Fact]
    public void OpeningAnOpenPathSelectsItsTab()
    {
        string notice = Ui.Example("notice.xml");
        using (var form = new Form1(notice))
        {
            Ui.Call(form, "addNewTab", Path.Combine(Path.GetDirectoryName(notice), "plain.xml"));
            // notice.xml is already open at index 0. No third tab appears, and the selection moves
            // from 1 back to 0.
            Ui.Call(form, "addNewTab", notice);
            Assert.Equal(2, Ui.Tabs(form).TabCount);
            Assert.Equal(0, Ui.Tabs(form).SelectedIndex);
        }
    }

    [Fact]
    public void CloseIconAsksAndRemovesTheTabOnlyOnYes()
    {
        string notice = Ui.Example("notice.xml");
        using (var form = new Form1(notice))
        {
            Ui.Call(form, "addNewTab", Path.Combine(Path.GetDirectoryName(notice), "plain.xml"));
            form.Show();
            // The click point is 10 px in from the right and top of the second tab, where the test
            // expects the close icon.
            System.Drawing.Rectangle tab = Ui.Tabs(form).GetTabRect(1);
            var onIcon = new MouseEventArgs(MouseButtons.Left, 1, tab.Right - 10, tab.Top + 10, 0);
            // Answering No must show exactly one question and keep both tabs.
            Assert.Equal(new[] { "タブを削除しますか？" }, Ui.Answer(DialogResult.No, () => Ui.Call(form, "tabControl1_MouseDown", Ui.Tabs(form), onIcon)));
            Assert.Equal(2, Ui.Tabs(form).TabCount);
            Ui.Answer(DialogResult.Yes, () => Ui.Call(form, "tabControl1_MouseDown", Ui.Tabs(form), onIcon));
            Assert.Equal(1, Ui.Tabs(form).TabCount);
        }
    }

    [Fact]
    public void ListViewButtonTogglesBetweenTheListAndTheDocument()
    {
        // The list stylesheet is found by the name of the document's stylesheet, not the XML file's.
        string xml = Path.Combine(Path.GetDirectoryName(Ui.Example("notice.xml")), "premium 2026.xml");
        // The XML file is renamed so its name no longer matches the stylesheet's name, notice.xsl.
        File.Move(Path.Combine(Path.GetDirectoryName(xml), "notice.xml"), xml);
        using (var form = new Form1(xml))
        {
            ToolStripButton listViewButton = Ui.Get<ToolStripButton>(form, "listViewButton");
            // The first click must show no message box and switch to the list. The list's table
            // row and the changed button text confirm the switch.
            Assert.Empty(Ui.Answer(DialogResult.OK, () => listViewButton.PerformClick()));
            Assert.Contains("<td>June</td>", Ui.Browser(form).orgHtml);
            Assert.Equal("通知書表示に戻す", listViewButton.Text);
            listViewButton.PerformClick();
            Assert.Contains("<h1>Notice of Premium 2026</h1>", Ui.Browser(form).orgHtml);
            Assert.Equal("一覧表形式で表示する", listViewButton.Text);
        }
    }

    [Fact]
    public void PinButtonTogglesTopMost()
    {
        using (var form = new Form1(Ui.Example("notice.xml")))
        {
            ToolStripButton topButton = Ui.Get<ToolStripButton>(form, "topButton");
            topButton.PerformClick();
            Assert.True(form.TopMost);
            Assert.Equal("最前面固定解除", topButton.Text);
            topButton.PerformClick();
            Assert.False(form.TopMost);
            Assert.Equal("最前面に固定する", topButton.Text);
        }
    }

    [Fact]
    public void HelpOpensEachTextInNotepad()
    {
        string folder = Ui.NewFolder();
        string record = Path.Combine(folder, "opened.txt");
        // A shell script named notepad.exe appends its first argument to a file. Putting its
        // folder first in PATH (':' is the Unix separator) makes it the one found.
        File.WriteAllText(Path.Combine(folder, "notepad.exe"), "#!/bin/sh\necho \"$1\" >> " + record + "\n");
        // The chmod must finish before the script can run, hence WaitForExit.
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "notepad.exe")).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
        try
        {
            using (var form = new Form1(Ui.Example("notice.xml")))
            {
                Ui.Get<ToolStripMenuItem>(form, "howToUseToolStripMenuItem").PerformClick();
                // Each launch is asynchronous, so the loop pumps until the record file has one
                // line, and then two.
                Ui.PumpUntil(() => File.Exists(record));
                Ui.Get<ToolStripMenuItem>(form, "licenseToolStripMenuItem").PerformClick();
                Ui.PumpUntil(() => File.ReadAllLines(record).Length == 2);
            }
        }
        finally
        {
            // PATH is restored in the finally block even when an assertion fails.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        string[] opened = File.ReadAllLines(record);
        // The lines follow the click order: usage.txt first, then license.txt, both in the
        // program's base directory.
        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usage.txt"), opened[0]);
        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt"), opened[1]);
        Assert.True(File.Exists(opened[0]) && File.Exists(opened[1]));
    }
}
