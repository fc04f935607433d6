/*
 * Integration and UI tests for screen capture, region selection and OCR, run against a local
 * recognition service process that a class fixture starts once for all the tests.
 * CvOcrServiceProcess launches the service under mono, waits for its listening line, and records
 * every other output line as a request, which tests read in order with NextRequest. The test class
 * constructor drains old records, so each test sees only its own requests. The tests draw a bitmap
 * with three known text lines, drive CVScreenWnd by raising mouse events through reflection, call
 * internal recognizer and OCR bridge members by name, and run the plugin through
 * ChromeTests.RunPlugin with JSON requests. Several tests set static GlobleConfigurations values,
 * and each one sets what it needs before use.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using CYVARO.RPA.CV;
using CYVARO.RPA.Plugin.OcrOffline.Utils;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>The vision/OCR service stand-in, started as the README starts it: mono CvOcrService.exe.</summary>
    public sealed class CvOcrServiceProcess : IDisposable
    {
        /// <summary>
        /// Passed to the service on its command line and also set into GlobleConfigurations by the
        /// OCR tests, so the signatures both sides compute come from the same token.
        /// </summary>
        public const string Address = "http://127.0.0.1:8001";
        public const string UserToken = "user-token-for-tests";
        /// <summary>
        /// Resolved five directories up from the test output, like the relay's folder; it must
        /// contain a built CvOcrService.exe.
        /// </summary>
        private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/CvOcrService/bin/Debug/net48"));
        private Process process;

        /// <summary>The request lines the service logged.</summary>
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

        public CvOcrServiceProcess()
        {
            // The address is the code's own (014's fixed one): while another run on this machine holds
            // it, the service exits at once, and is started again until the address is free.
            var watch = Stopwatch.StartNew();
            // Each failed Start leaves the process field pointing at an exited process. A new one
            // replaces it two seconds later, until the three-minute limit fails the test.
            while (!Start())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(3), "the service did not start");
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Returns true once the service prints a line starting with listening on, and false if the
        /// process exits first.
        /// </summary>
        private bool Start()
        {
            var info = new ProcessStartInfo("mono", $"CvOcrService.exe --prefix {Address}/ --user-token {UserToken}")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(info);
            var listening = new ManualResetEventSlim();
            // e.Data is null when the stream closes, and that null must not be stored as a
            // request.
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("listening on ")) listening.Set();
                else Requests.Add(e.Data);
            };
            process.BeginOutputReadLine();
            // Standard error is read asynchronously and discarded, so a full error pipe cannot
            // block the service.
            process.BeginErrorReadLine();
            var watch = Stopwatch.StartNew();
            // Waits in 200 ms slices, so an early exit is noticed within one slice. If 30 seconds
            // pass without the listening line, the test fails.
            while (!listening.Wait(200))
            {
                if (process.HasExited) return false;
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the service did not start");
            }
            return true;
        }

        public string NextRequest()
        {
            // Lines are consumed in the order they were logged, so a test that reads two requests
            // gets the first call's line before the second's.
            Assert.True(Requests.TryTake(out string line, TimeSpan.FromSeconds(60)), "no request logged");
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
            // Drains lines left by earlier tests in the class; without this, NextRequest could
            // return another test's request.
            while (service.Requests.TryTake(out _)) { }
        }

        /// <summary>A picture with known text lines, as a screen shows them.</summary>
        private static Bitmap KnownText()
        {
            // A 640 by 200 white picture with text at y 20 and y 80, and the Submit word at x 400,
            // y 140. Later assertions depend on these positions, for example Submit's top-left x
            // lying between 395 and 405.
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
            // OnMouseMove and the other handlers are protected members of Control. They are found
            // with NonPublic binding and invoked directly with a left-button event at the given
            // point.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>Shows the region window modally and, once shown, drags from one point to another and clicks its menu's Save.</summary>
        private static DialogResult DragAndSave(CVScreenWnd wnd, Point from, Point to)
        {
            // Shown fires from inside ShowDialog. BeginInvoke defers the drag until the dialog's
            // message loop is running, and ShowDialog's result is whatever the Save click leaves.
            wnd.Shown += (s, e) => wnd.BeginInvoke((Action)(() =>
            {
                Raise(wnd, "OnMouseMove", from.X, from.Y);
                Raise(wnd, "OnMouseDown", from.X, from.Y);
                // This move lies between press and release, so the window sees a move while the
                // button is down, as in a real drag.
                Raise(wnd, "OnMouseMove", (from.X + to.X) / 2, (from.Y + to.Y) / 2);
                Raise(wnd, "OnMouseMove", to.X, to.Y);
                Raise(wnd, "OnMouseUp", to.X, to.Y);
                // The menu item is a private field. Its text is checked before clicking, so a
                // changed menu fails here instead of clicking the wrong item.
                var save = (ToolStripMenuItem)typeof(CVScreenWnd).GetField("toolStripMenuItem1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wnd);
                Assert.Equal("Save", save.Text);
                save.PerformClick();
            }));
            return wnd.ShowDialog();
        }

        private static void AssertSamePixels(Bitmap expected, Bitmap actual)
        {
            Assert.Equal(expected.Size, actual.Size);
            // Compares every pixel as ARGB; a 290 by 55 region means 15,950 GetPixel pairs.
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
                // Dragging from (10,70) to (300,125) gives width 300 − 10 = 290 and height 125 −
                // 70 = 55, the same rectangle that is cloned below.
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
                // A reversed drag from (300,125) to (10,70) must save the same 290 by 55 rectangle
                // at (10,70), so the window orders the corners itself.
                Assert.Equal(DialogResult.OK, DragAndSave(wnd, new Point(300, 125), new Point(10, 70)));

                Assert.NotNull(wnd.FilePath);
                // With no path given, the window generates a relative file name with this prefix,
                // so the file lands in the current working directory and is deleted there.
                Assert.StartsWith("CYNEVIO_Monitor_", wnd.FilePath);
                using (var saved = new Bitmap(wnd.FilePath))
                using (Bitmap region = screenshot.Clone(new Rectangle(10, 70, 290, 55), screenshot.PixelFormat))
                {
                    AssertSamePixels(region, saved);
                }
                File.Delete(wnd.FilePath);
            }
        }
        /// <summary>
        /// Writes the picture under a generated name in the working directory and runs the
        /// recognizer's private ReadImage against the service. It then calls ShowElements, which
        /// opens a CVElementWnd and writes &lt;name&gt;_inspect.png, while a background thread
        /// closes that window so the call can return.
        /// </summary>
        [Fact]
        public void ImageRecognizer_ServiceItemsOfAPicture_ShownAsNumberedBoxesSavedAsInspectPng()
        {
            // The picture a capture saved under its generated name in the working directory.
            string name = "CYNEVIO_Monitor_" + Guid.NewGuid().ToString("N");
            using (Bitmap picture = KnownText())
            {
                picture.Save(name + ".png");
            }
            // ImageRecognizer is not public, so it is looked up by its full name in the CV
            // assembly and created through its non-public constructor.
            Type type = typeof(CVObjs).Assembly.GetType("ScreenRecognition.ImageRecognizer");
            object recognizer = Activator.CreateInstance(type, true);
            // CaptureScreenText's worker after the capture (which takes the Windows desktop through UI
            // Automation): the picture recognised by the service at the code's own address, the reply
            // kept as <name>.json.
            string reply = (string)type.GetMethod("ReadImage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(recognizer, new object[] { name + ".png" });
            File.WriteAllText(name + ".json", reply);
            Assert.Contains("POST /picture/info clientUser=" + GlobleConfigurations.ClientUser, service.NextRequest());

            // ShowElements blocks while its window is open. This thread polls OpenForms every 100
            // ms for up to 300 tries (30 seconds) and closes the first visible CVElementWnd on
            // that window's own UI thread through BeginInvoke.
            var closer = new Thread(() =>
            {
                for (int i = 0; i < 300; i++, Thread.Sleep(100))
                {
                    Form shown = Application.OpenForms.OfType<CVElementWnd>().FirstOrDefault();
                    if (shown != null && shown.Visible)
                    {
                        shown.BeginInvoke((Action)shown.Close);
                        return;
                    }
                }
            });
            closer.Start();
            type.GetMethod("ShowElements").Invoke(recognizer, new object[] { name + ".png" });
            closer.Join();

            using (var inspect = new Bitmap(name + "_inspect.png"))
            {
                var items = JArray.Parse(reply).Select(t => t.ToObject<CVItem>()).ToList();
                Assert.Equal(new[] { "Invoice Number 4711", "Total Amount 99.50", "Submit" }, items.Select(i => i.result_value.text_contents));
                foreach (CVItem item in items)
                {
                    // The outline runs along the item's top edge, red; the picture there was white.
                    int y = (int)item.left_top[1];
                    Color edge = inspect.GetPixel((int)((item.left_top[0] + item.right_top[0]) / 2), y);
                    Assert.True(edge.R > 200 && edge.G < 80 && edge.B < 80, $"no red outline at {item.result_value.text_contents}: {edge}");
                }
                // The item's number is drawn in blue at its right-bottom corner.
                CVItem submit = items[2];
                // Searches a 12 by 12 block starting at the Submit item's right-bottom corner for
                // any clearly blue pixel, so the exact position of the number's glyphs does not
                // matter.
                bool blue = Enumerable.Range(0, 12).SelectMany(dx => Enumerable.Range(0, 12).Select(dy => inspect.GetPixel((int)submit.right_bottom[0] + dx, (int)submit.right_bottom[1] + dy)))
                    .Any(c => c.B > 150 && c.R < 100 && c.G < 100);
                Assert.True(blue, "no number beside the last item");
            }
            // Removes the picture, the json reply and the inspect image, which all share the
            // generated name.
            foreach (string file in Directory.GetFiles(".", name + "*")) File.Delete(file);
        }

        [Fact]
        public void RunPlugin_ExecuteCVAndGetTextByCV_FindAndReadTheTextOfAScreenRegion()
        {
            // A borderless form shows the picture at screen position (200,300), so the region
            // selectors below address the drawn text in screen coordinates.
            using (Bitmap picture = KnownText())
            using (var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(200, 300), ClientSize = picture.Size, BackgroundImage = picture })
            {
                form.Show();
                // Pumps messages for about half a second so the form is painted before the plugin
                // reads the screen.
                for (int i = 0; i < 10; i++, Thread.Sleep(50)) Application.DoEvents();

                // A type step followed by the screen rectangle x 200, y 300, 640 by 200, which
                // exactly covers the form.
                string region = new JArray(new JObject { ["type"] = "image" }, new JObject { ["x"] = 200, ["y"] = 300, ["width"] = 640, ["height"] = 200 }).ToString(Newtonsoft.Json.Formatting.None);
                // The same region dragged from its bottom-right corner up and left.
                string dragged = new JArray(new JObject { ["type"] = "image" }, new JObject { ["x"] = 840, ["y"] = 500, ["width"] = -640, ["height"] = -200 }).ToString(Newtonsoft.Json.Formatting.None);
                string Request(string action, JObject args) => "Element " + action + " " + args.ToString(Newtonsoft.Json.Formatting.None);
                string ocr = CvOcrServiceProcess.Address + "/cv/ocr";
                // Sends eight requests in one plugin run; only output lines starting with a brace
                // are replies, and all other output is filtered out.
                string[] replies = ChromeTests.RunPlugin(null,
                    Request("ExecuteCV", new JObject { ["selector"] = region, ["textToFind"] = "Total", ["server"] = ocr }),
                    Request("GetTextByCV", new JObject { ["selector"] = region, ["server"] = ocr }),
                    Request("ExecuteCV", new JObject { ["selector"] = region, ["textToFind"] = "Banana", ["server"] = ocr }),
                    Request("ExecuteCV", new JObject { ["selector"] = region, ["textToFind"] = "Total", ["server"] = "http://127.0.0.1:1/cv/ocr" }),
                    Request("GetTextByCV", new JObject { ["selector"] = region, ["server"] = "http://127.0.0.1:1/cv/ocr" }),
                    Request("GetCVText", new JObject { ["selector"] = "[{\"type\":\"uia\"},{\"Name\":\"OK\"}]", ["cvserver"] = CvOcrServiceProcess.Address + "/cv/text" }),
                    Request("ExecuteCV", new JObject { ["selector"] = dragged, ["textToFind"] = "Total", ["server"] = ocr }),
                    Request("GetTextByCV", new JObject { ["selector"] = dragged, ["server"] = ocr }))
                    .Where(l => l.StartsWith("{")).ToArray();
                // replies[i] answers the i-th request, so inserting a request shifts every index
                // below.
                Assert.Equal(8, replies.Length);

                // The centre of the "Total Amount 99.50" line (drawn at 20,80 of the picture), on the screen.
                string[] point = ((string)JToken.Parse((string)JObject.Parse(replies[0])["info"])).Split(',');
                int x = int.Parse(point[0]), y = int.Parse(point[1]);
                // The picture line at x 20, y 80 is shifted by the form's origin, so the centre
                // must lie between x 260 and 500 and between y 380 and 415 on screen.
                Assert.InRange(x, 200 + 60, 200 + 300);
                Assert.InRange(y, 300 + 80, 300 + 115);

                Assert.Equal(new[] { "Invoice Number 4711", "Total Amount 99.50", "Submit" }, JArray.Parse((string)JObject.Parse(replies[1])["info"]).Select(t => (string)t));
                Assert.Equal("{\"status\":0,\"message\":\"CVExecution: ElementNotFound\",\"info\":\"\"}", replies[2]);
                // A service that is down: its error text is no JSON array, and the code answers not found with it.
                Assert.StartsWith("{\"status\":0,\"message\":\"CVExecution: ElementNotFound, ", replies[3]);
                Assert.StartsWith("{\"status\":0,\"message\":\"CVExecution: ElementNotFound, ", replies[4]);
                // A uia selector is not an image region, and GetCVText answers NotImage for it.
                Assert.Equal("{\"status\":0,\"message\":\"ImageGetText: NotImage\",\"info\":\"\"}", replies[5]);
                Assert.Equal(replies[0], replies[6]);
                Assert.Equal(replies[1], replies[7]);
            }
        }

        // 027's OcrRemoteService is internal: its static methods are called by name.
        private static object Ocr(string method, params object[] args) => Ocr(method, args, out _);

        /// <summary>
        /// Finds a static non-public method of the internal OcrRemoteService by name and invokes
        /// it. TargetInvocationException is unwrapped so tests see the method's own exception.
        /// finally hands back the args array, where Invoke writes ref and out results.
        /// </summary>
        private static object Ocr(string method, object[] args, out object[] after)
        {
            MethodInfo m = typeof(JMessage).Assembly.GetType("OcrRemoteBridge.OcrRemoteService").GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                return m.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            finally
            {
                after = args;
            }
        }

        /// <summary>
        /// Lower-case hexadecimal MD5 of the UTF-8 bytes, the form in which the token appears in
        /// the logged request.
        /// </summary>
        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void Ocr_PostBitmapForText_ReturnsTheServiceTextLines_SignedWithTheCodesTokenAndTimestamp()
        {
            // These static settings are shared with other tests, so they are set right before the
            // call to make the signing token match the one the service was started with.
            GlobleConfigurations.UserToken = CvOcrServiceProcess.UserToken;
            GlobleConfigurations.EngineCode = "engine-7";
            // Taken before the call so that the logged timestamp can be bounded on both sides.
            long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string html;
            using (Bitmap picture = KnownText())
            {
                html = (string)Ocr("PostBitmapForText", picture, CvOcrServiceProcess.Address + "/ocr/text");
            }

            var lines = JArray.Parse(html).Cast<JObject>().Select(o => o.Properties().Single()).ToList();
            Assert.Equal(new[] { "Invoice Number 4711", "Total Amount 99.50", "Submit" }, lines.Select(p => p.Name));
            // Submit was drawn at x 400, so the top-left x the service reports must lie within 5
            // pixels of it.
            Assert.InRange((int)lines[2].Value["tl"][0], 395, 405);
            // picBase64 and timestamp are signed: two copies of MD5(salt + user token), behind the path.
            string hash = Md5("YOUR_SIGNING_SALT" + CvOcrServiceProcess.UserToken);
            string request = service.NextRequest();
            Assert.StartsWith($"POST /ocr/text?token={Md5("/?/ocr/text&" + hash + hash)}&timestamp=", request);
            // Splitting on '=' makes part 1 the token joined to &timestamp and part 2 begin with
            // the timestamp value; splitting that on a space drops the rest of the line.
            long timestamp = long.Parse(request.Split('=')[2].Split(' ')[0]);
            Assert.InRange(timestamp, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.EndsWith($"clientUser={GlobleConfigurations.ClientUser} clientMac={GlobleConfigurations.ClientMac} engineCode=engine-7 -> 200", request);
        }

        [Fact]
        public void Ocr_RecognizeTable_ReadsTheRowsOfThePositionedRegion()
        {
            GlobleConfigurations.UserToken = CvOcrServiceProcess.UserToken;
            string html;
            using (Bitmap picture = KnownText())
            {
                // Start (0,60) and end (640,200) cover only the lower two text lines, so the line
                // drawn at y 20 is outside and the table has two rows.
                var image = new ImageData { Base64 = ImageHelper.Bitmap2Base64(picture), StartPoint = new Point(0, 60), EndPoint = new Point(640, 200) };
                html = (string)Ocr("RecognizeTable", image, CvOcrServiceProcess.Address + "/ocr/table");
            }

            var rows = JArray.Parse(html).Select(row => row.Cast<JObject>().Select(cell => cell.Properties().Single().Name)).ToList();
            // Each word becomes its own cell, in left-to-right order within the row.
            Assert.Equal(new[] { "Total", "Amount", "99.50" }, rows[0]);
            Assert.Equal(new[] { "Submit" }, rows[1]);
            Assert.Equal(2, rows.Count);
            Assert.Contains("/ocr/table?token=", service.NextRequest());
        }

        [Fact]
        public void Ocr_SignatureTheServiceRefuses_IsTheCodesOwnErrorOnEveryCall()
        {
            // A token the service was not started with makes it answer 401 to both calls below, as
            // the two log lines at the end show.
            GlobleConfigurations.UserToken = "someone-else";
            using (Bitmap picture = KnownText())
            {
                // The failure is wrapped twice: the outer RPAException carries the
                // text-recognition error type, and its inner exception carries the
                // region-recognition type.
                var error = Assert.Throws<RPAException>(() => Ocr("PostBitmapForText", picture, CvOcrServiceProcess.Address + "/ocr/text"));
                Assert.Equal(eErrorMessageType.甲骨文OCR文字识别错误, error.ErrorMessageType);
                Assert.Equal(eErrorMessageType.甲骨文OCR调用区域识别执行错误, ((RPAException)error.InnerException).ErrorMessageType);

                var image = new ImageData { Base64 = ImageHelper.Bitmap2Base64(picture), StartPoint = new Point(0, 0), EndPoint = new Point(640, 200) };
                // Slots 2 and 3 of the array receive the method's out results. After the call they
                // hold a null table and a JMessage with status 0 whose message names the HTTP
                // connection error type.
                object ok = Ocr("TryRecognizeTable", new object[] { image, CvOcrServiceProcess.Address + "/ocr/table", null, null }, out object[] after);
                Assert.False((bool)ok);
                Assert.Null(after[2]);
                Assert.Equal(0, ((JMessage)after[3]).status);
                Assert.Contains(eErrorMessageType.OCR表格识别HTTP连接错误.ToString(), ((JMessage)after[3]).message);
            }
            // One line is logged per call, in call order, and each ends with the status code.
            Assert.EndsWith("-> 401", service.NextRequest());
            Assert.EndsWith("-> 401", service.NextRequest());
        }
    }
}
