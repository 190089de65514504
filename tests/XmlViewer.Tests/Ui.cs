using System.Reflection;
using XmlViewer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Opens the viewer's forms as the program does, reads their private controls, and answers the
/// boxes they show, so that no test waits on a dialog.
/// </summary>
static class Ui
{
    static Ui()
    {
        // Settings written by the tests go to a folder of their own, not to the user's.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "xmlviewer-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Copies the README's example documents into a new folder and returns the path of one.
    /// </summary>
    public static string Example(string name)
    {
        string folder = NewFolder();
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "examples")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        return Path.Combine(folder, name);
    }

    public static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public static object Call(object owner, string method, params object[] args)
    {
        return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
    }

    public static TabControl Tabs(Form1 form) => Get<TabControl>(form, "tabControl1");

    public static CustomWebBrowser Browser(Form1 form) => (CustomWebBrowser)Tabs(form).SelectedTab.Controls[0];

    /// <summary>
    /// Runs the action and answers every box it shows; returns the texts of the boxes.
    /// </summary>
    public static List<string> Answer(DialogResult answer, Action action)
    {
        var texts = new List<string>();
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) ?? box.Text);
                    box.DialogResult = answer;
                }
            };
            timer.Start();
            action();
        }
        return texts;
    }

    public static void PumpUntil(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(25);
        }
        Assert.True(done());
    }
}
