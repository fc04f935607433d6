using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using HTMLayout;
using Newtonsoft.Json.Linq;
using TelleBex;
using Xunit;
using ZalnozaErp;

namespace CYVARO.RPA.Tests
{
    /// <summary>TelleBex.exe started as the README starts it, from a copy of its folder whose config names a
    /// free loopback port.</summary>
    public sealed class TelleBexProcess : IDisposable
    {
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../034_TelleBex/bin/Debug/net48"));
        public readonly string Url;
        private readonly string copy = Path.Combine(Path.GetTempPath(), "TelleBex-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public TelleBexProcess()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so TelleBex can
            // bind it, though another process could take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            Directory.CreateDirectory(copy);
            // A copy, so the config edit never touches the built folder; window.html is still read
            // from Folder.
            foreach (var file in Directory.GetFiles(Folder)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            var config = XDocument.Load(Path.Combine(copy, "TelleBex.exe.config"));
            // Single throws unless the config holds exactly one ServiceUrl entry.
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "ServiceUrl").SetAttributeValue("value", Url);
            config.Save(Path.Combine(copy, "TelleBex.exe.config"));

            var info = new ProcessStartInfo("mono", "TelleBex.exe") { WorkingDirectory = copy, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(info);
            var started = process.StandardOutput.ReadLineAsync();
            Assert.True(started.Wait(TimeSpan.FromSeconds(30)), "TelleBex did not start within 30 s");
            // Ready only when the first line names exactly the configured address.
            Assert.Equal("TelleBex: " + Url, started.Result);
        }

        public string Get(string path) => new WebClient { Encoding = Encoding.UTF8 }.DownloadString(Url + path);

        /// <summary>Posts the JSON body and gives the wrapped HLResult.</summary>
        public JObject Post(string operation, string json)
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            // The reply is an object with one property wrapping the HLResult; Single throws on any
            // other shape.
            return (JObject)JObject.Parse(client.UploadString(Url + operation, json)).Properties().Single().Value;
        }

        public void Dispose()
        {
            // Closing standard input is the stop signal; the process is killed if it has not ended
            // within 10 s.
            process.StandardInput.Close();
            if (!process.WaitForExit(10000)) process.Kill();
            Directory.Delete(copy, true);
        }
    }

    /// <summary>
    /// 034: the IHtmlayout service over the htmlayout stand-in's window (034_TelleBex/window.html). Over HTTP
    /// from another process where Mono serves the call; the calls Mono cannot serve (more than one
    /// parameter, element handles) through the service class in process.
    /// </summary>
    public class TelleBexTests : IClassFixture<TelleBexProcess>
    {
        private readonly TelleBexProcess service;
        private static readonly IntPtr Window = Process.GetCurrentProcess().MainWindowHandle;

        public TelleBexTests(TelleBexProcess service)
        {
            this.service = service;
        }

        // The application's window shows window.html afresh; the service class works on it.
        private static Htmlayout Open()
        {
            // The window is reloaded for each test, so edits from earlier tests, such as the
            // customer value or status text, are gone.
            HTMLayoutApi.HTMLayoutLoadFile(Window, Path.Combine(TelleBexProcess.Folder, "window.html"));
            return new Htmlayout();
        }

        /// <summary>
        /// Data holds the handle as decimal text.
        /// </summary>
        private static IntPtr Element(Htmlayout h, string selector) => (IntPtr)long.Parse(h.HTMLayoutGetElementBySelector(selector).Data);

        [Fact]
        public void Start_ServesTheContractAtTheConfiguredAddress()
        {
            var now = service.Get("").Trim('"');
            Assert.True(DateTime.TryParseExact(now, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out var time), now);
            Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void FindElementAndGetElementBySelector_AnswerTheHandlesOfTheMatches()
        {
            var cells = service.Post("FindElement", "{\"selector\":\"#items td\"}");
            Assert.Equal(0, (int)cells["Code"]);
            // Data is a JSON array carried as a string.
            var handles = JArray.Parse((string)cells["Data"]).Select(h => (long)h).ToList();
            Assert.Equal(4, handles.Count);
            Assert.Equal(4, handles.Distinct().Count());

            var second = service.Post("GetElementBySelector", "{\"selector\":\"table#items tr:nth-child(3) > td:nth-child(2)\"}");
            Assert.Equal(0, (int)second["Code"]);
            // "#items td" gives 4 cells, two in each of rows 2 and 3. The second cell of row 3 is
            // therefore the fourth match, index 3.
            Assert.Equal(handles[3], long.Parse((string)second["Data"]));
            // GetElementBySelector answers the first match.
            Assert.Equal(handles[0], long.Parse((string)service.Post("GetElementBySelector", "{\"selector\":\"#items td\"}")["Data"]));
        }

        [Fact]
        public void UnknownElement_IsAnsweredWithTheServicesError()
        {
            var missing = service.Post("GetElementBySelector", "{\"selector\":\"#nosuch\"}");
            // The codes seen: 5 for a failed operation, 4 for an invalid parameter, 2 for an
            // invalid handle.
            Assert.Equal(5, (int)missing["Code"]);
            Assert.Equal("HLDOM_OPERATION_FAILED: no element #nosuch", (string)missing["Message"]);
            Assert.Equal(JTokenType.Null, missing["Data"].Type);

            var noSelector = service.Post("FindElement", "{\"css\":\"td\"}");
            Assert.Equal(4, (int)noSelector["Code"]);
            Assert.Equal("HLDOM_INVALID_PARAMETER: Invalid Param:selector", (string)noSelector["Message"]);

            // A handle that is no element of the window (Mono cannot take a handle over HTTP).
            var h = Open();
            // int.MaxValue serves as a handle of no element in the window.
            var stale = h.HTMLayoutGetAttributeByName((IntPtr)int.MaxValue, "id");
            Assert.Equal(2, stale.Code);
            Assert.Equal("HLDOM_INVALID_HANDLE", stale.Message);
            Assert.Null(stale.Data);
        }

        [Fact]
        public void GetSource_GivesTheHtmlOfTheSelectedElementOrTheWholeWindow()
        {
            Open();
            // A second argument of 1 gives the element's outer HTML and 0 its inner HTML; an empty
            // selector gives the whole document.
            Assert.Equal("<div id=\"status\" class=\"note big\">待审核</div>", Services.GetSource("#status", 1));
            Assert.Equal("待审核", Services.GetSource(".note", 0));
            Assert.StartsWith("<html>", Services.GetSource("", 1));
            Assert.Null(Services.GetSource("#nosuch", 1));
        }

        [Fact]
        public void Attributes_AreReadAndWritten()
        {
            var h = Open();
            var customer = Element(h, "input[name=customer]");
            Assert.Equal("张三", h.HTMLayoutGetAttributeByName(customer, "value").Data);
            Assert.Equal("3", h.HTMLayoutGetAttributeCount(customer).Data);
            // Attributes are indexed from 0: index 1 is name, and with a count of 3, index 3 is
            // out of range and gives code 4.
            Assert.Equal("{\"name\":\"name\",\"value\":\"customer\"}", h.HTMLayoutGetNthAttribute(customer, 1).Data);
            Assert.Equal(4, h.HTMLayoutGetNthAttribute(customer, 3).Code);

            Assert.Equal(0, h.HTMLayoutSetAttributeByName(customer, "value", "李四 & \"<x>\"").Code);
            Assert.Equal("李四 & \"<x>\"", h.HTMLayoutGetAttributeByName(customer, "value").Data);
            // The value is kept as written and escaped only when source is produced.
            Assert.Equal("<input id=\"customer\" name=\"customer\" value=\"李四 &amp; &quot;&lt;x&gt;&quot;\">", Services.GetSource("#customer", 1));
            Assert.Null(h.HTMLayoutGetAttributeByName(customer, "title").Data);
        }

        [Fact]
        public void Text_IsReadAndWritten()
        {
            var h = Open();
            var status = Element(h, "#status");
            Assert.Equal("待审核", h.HTMLayoutGetElementInnerText(status).Data);

            Assert.Equal(0, h.HTMLayoutSetElementInnerText(status, "已审核 <ok>").Code);
            Assert.Equal("已审核 <ok>", h.HTMLayoutGetElementText(status).Data);
            Assert.Equal("已审核 <ok>", h.HTMLayoutGetElementInnerText(status).Data);
            // The text is kept as written; only the source escapes the angle brackets.
            Assert.Equal("已审核 &lt;ok&gt;", Services.GetSource("#status", 0));
        }

        [Fact]
        public void ChildrenAndParent_WalkTheTree()
        {
            var h = Open();
            var root = (IntPtr)long.Parse(h.HTMLayoutGetRootElement(Window).Data);
            Assert.Equal("html", h.HTMLayoutGetElementType(root).Data);
            // The root's parent is answered as handle "0".
            Assert.Equal("0", h.HTMLayoutGetParentElement(root).Data);

            var table = Element(h, "#items");
            Assert.Equal("3", h.HTMLayoutGetChildrenCount(table).Data);
            // Children are indexed from 0, so 2 is the third row and 3 is out of range.
            var row = (IntPtr)long.Parse(h.HTMLayoutGetNthChild(table, 2).Data);
            Assert.Equal(4, h.HTMLayoutGetNthChild(table, 3).Code);
            var cell = (IntPtr)long.Parse(h.HTMLayoutGetNthChild(row, 0).Data);
            Assert.Equal("螺母", h.HTMLayoutGetElementText(cell).Data);
            Assert.Equal(row.ToString(), h.HTMLayoutGetParentElement(cell).Data);
            Assert.Equal(table.ToString(), h.HTMLayoutGetParentElement(row).Data);
            // The path counts nth-child from 1, unlike GetNthChild.
            Assert.Equal("html > body:nth-child(2) > table:nth-child(3) > tr:nth-child(3) > td:nth-child(1)", h.HTMLayoutGetPath(Window, cell).Data);
        }
    }
}
