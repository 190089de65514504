// Stand-in for the WkHtmlToPdfDotNet package, which NuGet does not serve here: it hands the work to the wkhtmltopdf program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace WkHtmlToPdfDotNet
{
    /// <summary>
    /// Only Portrait exists here; the library's Orientation also has Landscape.
    /// </summary>
    public enum Orientation { Portrait }

    /// <summary>
    /// Only A4 exists here, whereas the library's PaperKind lists many paper sizes.
    /// </summary>
    public enum PaperKind { A4 }

    public enum Unit { Inches }

    public class MarginSettings
    {
        public double Top { get; set; }
        public double Right { get; set; }
        public double Left { get; set; }
        public double Bottom { get; set; }
        public Unit Unit { get; set; }
    }

    public class GlobalSettings
    {
        public Orientation Orientation { get; set; }
        public PaperKind PaperSize { get; set; }
        public bool Outline { get; set; }
        public string Out { get; set; }
        public MarginSettings Margins { get; set; } = new MarginSettings();
    }

    public class WebSettings
    {
        public string DefaultEncoding { get; set; }
    }

    public class LoadSettings
    {
        public double ZoomFactor { get; set; } = 1;
    }

    public class ObjectSettings
    {
        public string HtmlContent { get; set; }
        public WebSettings WebSettings { get; } = new WebSettings();
        public LoadSettings LoadSettings { get; } = new LoadSettings();
    }

    public class HtmlToPdfDocument
    {
        public GlobalSettings GlobalSettings { get; } = new GlobalSettings();
        public List<ObjectSettings> Objects { get; } = new List<ObjectSettings>();
    }

    public class PdfTools
    {
    }

    /// <summary>
    /// Runs one conversion at a time: a second caller waits until the first PDF is written.
    /// </summary>
    public class SynchronizedConverter
    {
        static readonly object _lock = new object();

        /// <summary>
        /// The tools argument is ignored here; in the library the converter uses it to load the
        /// native wkhtmltopdf library and convert in process.
        /// </summary>
        public SynchronizedConverter(PdfTools tools)
        {
        }

        /// <summary>
        /// Returns nothing here; the library's Convert returns the PDF as a byte array.
        /// </summary>
        public void Convert(HtmlToPdfDocument document)
        {
            lock (_lock)
            {
                GlobalSettings global = document.GlobalSettings;
                MarginSettings margins = global.Margins;
                string unit = margins.Unit switch { Unit.Inches => "in", _ => throw new NotSupportedException(margins.Unit.ToString()) };
                Func<double, string> length = value => value.ToString(CultureInfo.InvariantCulture) + unit;
                var args = new List<string> { "--quiet", "--orientation", global.Orientation.ToString(), "--page-size", global.PaperSize.ToString(), global.Outline ? "--outline" : "--no-outline" };
                args.AddRange(new[] { "--margin-top", length(margins.Top), "--margin-right", length(margins.Right), "--margin-bottom", length(margins.Bottom), "--margin-left", length(margins.Left) });
                var htmlFiles = new List<string>();
                try
                {
                    foreach (ObjectSettings page in document.Objects)
                    {
                        string htmlFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
                        File.WriteAllText(htmlFile, page.HtmlContent);
                        htmlFiles.Add(htmlFile);
                        args.AddRange(new[] { "page", htmlFile });
                        if (page.WebSettings.DefaultEncoding != null)
                        {
                            args.AddRange(new[] { "--encoding", page.WebSettings.DefaultEncoding });
                        }
                        args.AddRange(new[] { "--zoom", page.LoadSettings.ZoomFactor.ToString(CultureInfo.InvariantCulture) });
                    }
                    args.Add(global.Out);
                    run(args);
                }
                finally
                {
                    htmlFiles.ForEach(File.Delete);
                }
            }
        }

        static void run(List<string> args)
        {
            var info = new ProcessStartInfo("wkhtmltopdf", string.Join(" ", args.ConvertAll(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("wkhtmltopdf failed (" + process.ExitCode + "): " + error);
                }
            }
        }
    }
}
