/*
 * Tests how Form1 renders a document: through its stylesheet, as escaped XML when there is none,
 * through an HTTP stylesheet only on a success response, and with an error box and no tab for a
 * broken document or stylesheet.
 */
using System.Net;
using System.Net.Sockets;
using XmlViewer;

public class ViewTests
{
    [Fact]
    public void StartShowsTheDocumentThroughItsStylesheet()
    {
        using (var form = new Form1(Ui.Example("notice.xml")))
        {
            Assert.Equal(1, Ui.Tabs(form).TabCount);
            string html = Ui.Browser(form).orgHtml;
            Assert.Contains("<h1>Notice of Premium 2026</h1>", html);
            // The expected output has script, onload and alert removed. It also has links opening
            // in a new window, a 試用版 marker and an IE=11 compatibility meta tag.
            Assert.DoesNotContain("<script", html);
            Assert.DoesNotContain("onload", html);
            Assert.DoesNotContain("alert", html);
            Assert.Contains("target=\"_blank\"", html);
            Assert.Contains("試用版</div>", html);
            Assert.Contains("content='IE=11'", html);
            Assert.True(Ui.Get<ToolStripButton>(form, "pdfSaveButton").Enabled);
        }
    }

    [Fact]
    public void DocumentWithoutStylesheetShowsEscapedXml()
    {
        using (var form = new Form1(Ui.Example("plain.xml")))
        {
            // Without a stylesheet the XML is shown escaped inside a pre element, and both PDF
            // saving and the list view are disabled.
            Assert.StartsWith("<pre", Ui.Browser(form).orgHtml);
            Assert.Contains("&lt;title&gt;Notice without a stylesheet&lt;/title&gt;", Ui.Browser(form).orgHtml);
            Assert.False(Ui.Get<ToolStripButton>(form, "pdfSaveButton").Enabled);
            Assert.False(Ui.Get<ToolStripButton>(form, "listViewButton").Enabled);
        }
    }

    [Fact]
    public void StylesheetAtHttpUrlIsUsedOnlyWhenTheServerAnswersSuccess()
    {
        string xml = Ui.Example("notice.xml");
        string original = File.ReadAllText(xml);
        // Listening on port 0 makes the system choose a free port. The listener is stopped and the
        // same port is then given to HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background loop serves /notice.xsl with status 200 and the stylesheet's bytes, and
            // any other path with an empty 404. GetContext throws once the listener is disposed,
            // which ends the loop.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    byte[] body = context.Request.Url.AbsolutePath == "/notice.xsl" ? File.ReadAllBytes(Path.ChangeExtension(xml, ".xsl")) : new byte[0];
                    context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            foreach (string name in new[] { "notice.xsl", "missing.xsl" })
            {
                // Each pass rewrites the file from the original text, replacing the relative href
                // with an absolute URL on the test server.
                File.WriteAllText(xml, original.Replace("href=\"notice.xsl\"", "href=\"http://127.0.0.1:" + port + "/" + name + "\""));
                using (var form = new Form1(xml))
                {
                    // A 200 response must set isUsedXsl and give the styled heading. A 404 must
                    // leave it false and fall back to escaped XML.
                    Assert.Equal(name == "notice.xsl", Ui.Browser(form).isUsedXsl);
                    Assert.Contains(name == "notice.xsl" ? "<h1>Notice of Premium 2026</h1>" : "&lt;title&gt;Notice of Premium 2026&lt;/title&gt;", Ui.Browser(form).orgHtml);
                }
            }
        }
    }

    [Fact]
    public void BrokenDocumentOrStylesheetShowsItsErrorAndOpensNoTab()
    {
        string doctype = Path.Combine(Ui.NewFolder(), "doctype.xml");
        // This document declares an entity in a DOCTYPE, and the test expects it to be rejected as
        // an invalid XML file.
        File.WriteAllText(doctype, "<?xml version=\"1.0\"?><!DOCTYPE notice [<!ENTITY x \"y\">]><notice>&x;</notice>");
        string brokenXsl = Ui.Example("notice.xml");
        // xsl:value-of has no select attribute, so the stylesheet itself is invalid.
        File.WriteAllText(Path.ChangeExtension(brokenXsl, ".xsl"), "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><xsl:value-of/></xsl:template></xsl:stylesheet>");
        foreach (var (path, error) in new[] { (doctype, "XMLファイルが不正です。"), (brokenXsl, "XSLファイルが不正です。") })
        {
            Form1 form = null;
            // The form is assigned inside the action because its constructor shows the error box,
            // which Answer dismisses.
            Assert.Equal(new[] { error }, Ui.Answer(DialogResult.OK, () => form = new Form1(path)));
            // No tab may open, and the form is disposed here because no using block owns it.
            Assert.Equal(0, Ui.Tabs(form).TabCount);
            form.Dispose();
        }
    }
}
