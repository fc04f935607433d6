using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CYVARO.RPA.CV;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>The vision/OCR service stand-in, started as the README starts it: mono CvOcrService.exe.</summary>
    public sealed class CvOcrServiceProcess : IDisposable
    {
        public const string Address = "http://127.0.0.1:8001";
        public const string UserToken = "user-token-for-tests";
        private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/CvOcrService/bin/Debug/net48"));
        private readonly Process process;

        /// <summary>The request lines the service logged.</summary>
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

        public CvOcrServiceProcess()
        {
            var info = new ProcessStartInfo("mono", $"CvOcrService.exe --prefix {Address}/ --user-token {UserToken}")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(info);
            var listening = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("listening on ")) listening.Set();
                else Requests.Add(e.Data);
            };
            process.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the service did not start");
        }

        public string NextRequest()
        {
            Assert.True(Requests.TryTake(out string line, TimeSpan.FromSeconds(30)), "no request logged");
            return line;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit(5000);
        }
    }

    public class ScreenRecognitionTests : IClassFixture<CvOcrServiceProcess>
    {
        private readonly CvOcrServiceProcess service;

        public ScreenRecognitionTests(CvOcrServiceProcess service)
        {
            this.service = service;
            while (service.Requests.TryTake(out _)) { }
        }

        /// <summary>A picture with known text lines, as a screen shows them.</summary>
        private static Bitmap KnownText()
        {
            var bitmap = new Bitmap(640, 200);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var font = new Font("DejaVu Sans", 20))
            {
                g.Clear(Color.White);
                g.DrawString("Invoice Number 4711", font, Brushes.Black, 20, 20);
                g.DrawString("Total Amount 99.50", font, Brushes.Black, 20, 80);
                g.DrawString("Submit", font, Brushes.Black, 400, 140);
            }
            return bitmap;
        }

        private static void Raise(Control control, string method, int x, int y)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>Shows the region window modally and, once shown, drags from one point to another and clicks its menu's Save.</summary>
        private static DialogResult DragAndSave(CVScreenWnd wnd, Point from, Point to)
        {
            wnd.Shown += (s, e) => wnd.BeginInvoke((Action)(() =>
            {
                Raise(wnd, "OnMouseMove", from.X, from.Y);
                Raise(wnd, "OnMouseDown", from.X, from.Y);
                Raise(wnd, "OnMouseMove", (from.X + to.X) / 2, (from.Y + to.Y) / 2);
                Raise(wnd, "OnMouseMove", to.X, to.Y);
                Raise(wnd, "OnMouseUp", to.X, to.Y);
                var save = (ToolStripMenuItem)typeof(CVScreenWnd).GetField("toolStripMenuItem1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wnd);
                Assert.Equal("Save", save.Text);
                save.PerformClick();
            }));
            return wnd.ShowDialog();
        }

        private static void AssertSamePixels(Bitmap expected, Bitmap actual)
        {
            Assert.Equal(expected.Size, actual.Size);
            for (int x = 0; x < expected.Width; x++)
                for (int y = 0; y < expected.Height; y++)
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), actual.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void CVScreenWnd_DragOverScreenshotAndSave_WritesTheRegionToTheGivenPng()
        {
            string file = Path.Combine(Path.GetTempPath(), "cv_region_" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap screenshot = KnownText())
            using (var wnd = new CVScreenWnd(screenshot, file))
            {
                Assert.Equal(DialogResult.OK, DragAndSave(wnd, new Point(10, 70), new Point(300, 125)));

                Assert.Equal(new Point(10, 70), wnd.startPoint);
                Assert.Equal(new Point(300, 125), wnd.endPoint);
                using (var saved = new Bitmap(file))
                using (Bitmap region = screenshot.Clone(new Rectangle(10, 70, 290, 55), screenshot.PixelFormat))
                {
                    AssertSamePixels(region, saved);
                }
            }
            File.Delete(file);
        }

        [Fact]
        public void CVScreenWnd_WithoutPath_DragUpLeftSavesTheSameRegionUnderAGeneratedNameItReportsInFilePath()
        {
            using (Bitmap screenshot = KnownText())
            using (var wnd = new CVScreenWnd(screenshot, null))
            {
                Assert.Equal(DialogResult.OK, DragAndSave(wnd, new Point(300, 125), new Point(10, 70)));

                Assert.NotNull(wnd.FilePath);
                Assert.StartsWith("CYNEVIO_Monitor_", wnd.FilePath);
                using (var saved = new Bitmap(wnd.FilePath))
                using (Bitmap region = screenshot.Clone(new Rectangle(10, 70, 290, 55), screenshot.PixelFormat))
                {
                    AssertSamePixels(region, saved);
                }
                File.Delete(wnd.FilePath);
            }
        }
    }
}
