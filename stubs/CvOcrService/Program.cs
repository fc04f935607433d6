// Stand-in for the vision/OCR HTTP service (a server that can't be had): listens on loopback, takes
// the JSON bodies the CV and OCR code posts (the picture as Base64 PNG) and recognises the text in the
// picture through tesseract, answering in the shape each caller reads. One path per caller:
//   POST /cv/ocr       {image}                          -> [{"<line>": {tl,tr,bl,br}}]     SDK ExecuteCV, GetTextByCV
//   POST /cv/tree      {image, app}                     -> {status, result: [CVItem]}      AutomationGuiNode.Url
//   POST /picture/info {image, app}                     -> [CVItem]                        014 ImageRecognizer (its fixed address)
//   POST /cv/text      {image, points}                  -> {status, result: "<text>"}      AutomationGuiNode.GetText(cvServer)
//   POST /cv/points    {image, start_point, end_point}  -> {status, result: [[x,y] x4]}    AutomationGuiNode.ServerUrl
//   POST /ocr/text     {picBase64}  ?token&timestamp    -> [{"<line>": {tl,tr,bl,br}}]     027 PostBitmapForText
//   POST /ocr/table    {picBase64, position[, tableAlgInfo]} ?token&timestamp -> [[{"<cell>": {...}}]] 027 table calls
// The /ocr/ paths check the signature 027 computes: token = MD5("/?" + path + "&" + n times
// MD5(salt + user token)), n the number of signed parameters (the body's and the timestamp), and a
// timestamp within five minutes. Each request is logged to standard output as one line.
// Start: mono CvOcrService.exe [--prefix http://127.0.0.1:8001/] [--lang eng] [--user-token T] [--salt S]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CvOcrService
{
    public static class Program
    {
        private static string salt = "YOUR_SIGNING_SALT";
        private static string userToken = "";

        public static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:8001/";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--prefix": prefix = args[i + 1]; break;
                    case "--lang": Tesseract.Language = args[i + 1]; break;
                    case "--user-token": userToken = args[i + 1]; break;
                    case "--salt": salt = args[i + 1]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            string reply;
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                reply = Answer(request, JObject.Parse(body)).ToString(Formatting.None);
            }
            catch (ServiceError e)
            {
                status = e.Status;
                reply = new JObject { ["status"] = "failed", ["message"] = e.Message }.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                status = e is JsonException || e is FormatException || e is ArgumentException ? 400 : 500;
                reply = new JObject { ["status"] = "failed", ["message"] = e.Message }.ToString(Formatting.None);
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} clientUser={request.Headers["clientUser"]} " +
                $"clientMac={request.Headers["clientMac"]} engineCode={request.Headers["engineCode"]} -> {status}");
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JToken Answer(HttpListenerRequest request, JObject body)
        {
            if (request.HttpMethod != "POST")
            {
                throw new ServiceError(405, "POST only");
            }
            string path = request.Url.AbsolutePath;
            switch (path)
            {
                case "/cv/ocr":
                    return LinesByText(Tesseract.Read(Picture(body, "image")));
                case "/cv/tree":
                    return Success(Items(Tesseract.Read(Picture(body, "image"))));
                case "/picture/info":
                    return Items(Tesseract.Read(Picture(body, "image")));
                case "/cv/text":
                    {
                        var points = body["points"].ToObject<List<List<int>>>();
                        Rectangle region = Rectangle.FromLTRB(points.Min(p => p[0]), points.Min(p => p[1]), points.Max(p => p[0]), points.Max(p => p[1]));
                        return Success(string.Join("\n", Tesseract.Read(Picture(body, "image"), region).Select(l => l.Text)));
                    }
                case "/cv/points":
                    return Points(Picture(body, "image"), body["start_point"], body["end_point"]);
                case "/ocr/text":
                    CheckSignature(request, body);
                    return LinesByText(Tesseract.Read(Picture(body, "picBase64")));
                case "/ocr/table":
                    {
                        CheckSignature(request, body);
                        var position = body["position"].ToObject<List<List<int>>>();
                        Rectangle region = Rectangle.FromLTRB(position[0][0], position[0][1], position[1][0], position[1][1]);
                        return new JArray(Tesseract.Read(Picture(body, "picBase64"), region).Select(line => LinesByText(line.Words)));
                    }
                default:
                    throw new ServiceError(404, "no such path: " + path);
            }
        }

        private static Bitmap Picture(JObject body, string field)
        {
            string base64 = (string)body[field];
            if (string.IsNullOrEmpty(base64))
            {
                throw new ServiceError(400, "no " + field);
            }
            return new Bitmap(new MemoryStream(Convert.FromBase64String(base64)));
        }

        private static JObject Success(JToken result) => new JObject { ["status"] = "success", ["message"] = "", ["result"] = result };

        private static JObject Corners(Rectangle r) => new JObject
        {
            ["tl"] = new JArray(r.Left, r.Top),
            ["tr"] = new JArray(r.Right, r.Top),
            ["bl"] = new JArray(r.Left, r.Bottom),
            ["br"] = new JArray(r.Right, r.Bottom),
        };

        /// <summary>One object per line: its text as the property name, its corners as the value.</summary>
        private static JArray LinesByText(IEnumerable<TextLine> lines) =>
            new JArray(lines.Select(l => new JObject { [l.Text] = Corners(l.Box) }));

        /// <summary>
        /// The lines as CVItem records (corners clockwise from top-left). A text seen more than once is
        /// not unique; its anchor is the result_id of the nearest unique line.
        /// </summary>
        private static JArray Items(List<TextLine> lines)
        {
            Func<TextLine, bool> unique = l => lines.Count(o => o.Text == l.Text) == 1;
            Func<Rectangle, Rectangle, double> distance = (a, b) => Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2);
            return new JArray(lines.Select((line, i) =>
            {
                TextLine anchor = unique(line) ? null : lines.Where(unique).OrderBy(o => distance(o.Box, line.Box)).FirstOrDefault();
                Rectangle r = line.Box;
                return new JObject
                {
                    ["algorithm"] = "ocr",
                    ["result_id"] = i.ToString(),
                    ["result_value"] = new JObject
                    {
                        ["text_contents"] = line.Text,
                        ["template_image"] = "",
                        ["locations"] = new JArray(new JArray(r.Left, r.Top), new JArray(r.Right, r.Top), new JArray(r.Right, r.Bottom), new JArray(r.Left, r.Bottom)),
                        ["is_unique"] = anchor == null,
                        ["anchor"] = anchor == null ? "" : lines.IndexOf(anchor).ToString(),
                    },
                };
            }));
        }

        /// <summary>
        /// The region from the start item's top-left to the end item's bottom-right, each item found
        /// again by its text in the new picture; without a start it begins at the picture's origin,
        /// without an end it runs to the picture's far corner.
        /// </summary>
        private static JObject Points(Bitmap picture, JToken startPoint, JToken endPoint)
        {
            List<TextLine> lines = Tesseract.Read(picture);
            Rectangle? Find(JToken point)
            {
                if (point == null || point.Type != JTokenType.Object)
                {
                    return null;
                }
                string text = (string)point["result_value"]?["text_contents"];
                TextLine line = lines.FirstOrDefault(l => l.Text == text);
                if (line == null)
                {
                    throw new ServiceError(200, "text not found: " + text);
                }
                return line.Box;
            }
            try
            {
                Point from = Find(startPoint)?.Location ?? Point.Empty;
                Rectangle? end = Find(endPoint);
                Point to = end.HasValue ? new Point(end.Value.Right, end.Value.Bottom) : new Point(picture.Width, picture.Height);
                return Success(new JArray(new JArray(from.X, from.Y), new JArray(to.X, from.Y), new JArray(to.X, to.Y), new JArray(from.X, to.Y)));
            }
            catch (ServiceError e) when (e.Status == 200)
            {
                return new JObject { ["status"] = "failed", ["message"] = e.Message, ["result"] = new JArray() };
            }
        }

        private static void CheckSignature(HttpListenerRequest request, JObject body)
        {
            string token = request.QueryString["token"];
            if (!long.TryParse(request.QueryString["timestamp"], out long timestamp) || string.IsNullOrEmpty(token))
            {
                throw new ServiceError(401, "token and timestamp required");
            }
            if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - timestamp) > 300)
            {
                throw new ServiceError(401, "timestamp out of range");
            }
            string hash = Md5(salt + userToken);
            string expected = Md5("/?" + request.Url.AbsolutePath + "&" + string.Concat(Enumerable.Repeat(hash, body.Count + 1)));
            if (token != expected)
            {
                throw new ServiceError(401, "bad token");
            }
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private sealed class ServiceError : Exception
        {
            public ServiceError(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; }
        }
    }
}
