/*
 * Exposes the running browser window to other processes through .NET Remoting and builds the reply
 * strings sent back to them. Init opens an IPC channel named after the current process id and
 * publishes two singleton remoted services. The static Browser field must be assigned first, as
 * Program does, because GetDocumentPoint reads it. The Response overloads wrap results in a
 * PipeResponse, and UniqueId splits a slash-separated id into integer frame ids.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Newtonsoft.Json;
using System.Diagnostics;
using CYVARO.RPA.Plugin.Core;

namespace CYVARO.RPA.Plugin.ZExplorer.IPC
{
    public class BrowserIPC
    {
        /// <summary>
        /// Window instance read by GetDocumentPoint; it stays null until the host assigns it.
        /// </summary>
        public static CYVARO.ZExplorer.MainWindow Browser;

        /// <summary>
        /// Every reply carries Code 200. A nonzero script code is reported inside Result.Error,
        /// with the script result's text as the message. Code 0 turns the result into a JToken.
        /// </summary>
        public static string Response(JSResponse jsresponse)
        {
            if (jsresponse.code == 0)
            {
                return new PipeResponse()
                {
                    Code = 200,
                    Result = new PipeResult()
                    {
                        Content = jsresponse.result == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(jsresponse.result)
                    }
                }.ToString();
            }
            else
            {
                return new PipeResponse()
                {
                    Code = 200,
                    Result = new PipeResult()
                    {
                        Content = null,
                        Error = new RPCResponseError()
                        {
                            Code = jsresponse.code,
                            Message = jsresponse.result.ToString()
                        }
                    }
                }.ToString();
            }
        }

        /// <summary>
        /// Content receives the JSON text of obj. A call with a string argument binds to the string
        /// overload below, so its text is not quoted a second time.
        /// </summary>
        public static string Response(object obj)
        {
            return new PipeResponse()
            {
                Code = 200,
                Result = new PipeResult()
                {
                    Content = JsonConvert.SerializeObject(obj)
                }
            }.ToString();
        }
        public static string Response()
        {
            return new PipeResponse()
            {
                Code = 200,
            }.ToString();
        }
        public static string Response(string obj)
        {
            return new PipeResponse()
            {
                Code = 200,
                Result = new PipeResult()
                {
                    Content = obj
                }
            }.ToString();
        }

        /// <summary>
        /// Reports the window's screen position and size, for example
        /// {"x":10,"y":20,"width":800,"height":450}.
        /// </summary>
        public static string GetDocumentPoint()
        {
            var obj = new
            {
                x = Browser.Location.X,
                y = Browser.Location.Y,
                width = Browser.Width,
                height = Browser.Height
            };
            return JsonConvert.SerializeObject(obj);
        }

        public static void Init()
        {
            RemotingConfiguration.ApplicationName = "zexplore";
            var properites = new System.Collections.Hashtable();
            // Using the process id as the port name gives each browser process its own channel
            // name.
            properites["portName"] = Process.GetCurrentProcess().Id.ToString();

            // Binary formatters with TypeFilterLevel.Low restrict which types the server will
            // deserialize from callers.
            ChannelServices.RegisterChannel(new IpcChannel(properites, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider
            {
                TypeFilterLevel = TypeFilterLevel.Low
            }), false);

            // Singleton mode makes all callers of the "dom" and "browser" endpoints share one
            // object per service.
            RemotingConfiguration.RegisterWellKnownServiceType(
                 typeof(BrowserDom),
                 "dom",
                 WellKnownObjectMode.Singleton);

            RemotingConfiguration.RegisterWellKnownServiceType(
            typeof(Browser),
                                "browser",
                                WellKnownObjectMode.Singleton);
        }
    }

    public class UniqueId
    {
        public UniqueId(string uniqueId)
        {
            // Only the segments before the last two become frame ids: "0/3/a/b" gives FrameIds [0,
            // 3] and TargetFrame 1. Fewer than three segments throws, and a non-numeric leading
            // segment makes int.Parse throw FormatException.
            var frames = uniqueId.Split('/');
            if (frames.Length < 3)
                throw new Exception("无效的UniqueId:" + uniqueId);

            this.Raw = uniqueId;
            this.FrameIds = new int[frames.Length - 2];
            for (var i = 0; i < frames.Length - 2; i++)
                this.FrameIds[i] = int.Parse(frames[i]);

            this.TargetFrame = this.FrameIds.Length - 1;
        }

        public string Raw { get; set; }
        public int TabId { get; set; }
        public int[] FrameIds { get; set; }
        public long TargetFrame { get; set; }
    }
}
