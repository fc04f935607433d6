/*
 * Lets the user capture a screen region and sends the image to an HTTP recognition service on a
 * worker thread while a modal waiting window blocks the caller. The response text is returned and
 * also saved to a file. The static waitingWindow and an UploadState instance are the state shared
 * between the UI thread and the worker. A separate path reads previously saved JSON results for
 * ImagePath into CVObjs and opens an element window that shows them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CYVARO.RPA;
using CYVARO.RPA.CV;
using CYVARO.RPA.WinAutomation.CommonUtility;
using static CYVARO.RPA.Windows.UIANode;
using Resources2;

namespace ScreenCapture
{
    internal class ScreenCapturePicker
    {
        public string ImagePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.imagePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.imagePath = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CaptureRegion()
        {
            ScreenCapturePicker.UploadState state = new ScreenCapturePicker.UploadState();
            state.owner = this;
            // The whole desktop is captured first, and the modal CVScreenWnd works on that bitmap.
            // The FilePath it leaves behind becomes ImagePath.
            Bitmap bitmap = UIAAutomation.GetDesktop().Capture();
            state.screenWindow = new CVScreenWnd(bitmap, null);
            state.recognizedText = string.Empty;
            state.screenWindow.ShowDialog();
            this.ImagePath = state.screenWindow.FilePath;
            // The window must be assigned before the thread starts, because the worker's finally
            // block closes it through this static field.
            ScreenCapturePicker.waitingWindow = new WaitingWnd();
            Thread thread = new Thread(new ThreadStart(state.RunRecognition));
            thread.Start();
            // This call blocks until the worker closes the window from its finally block.
            ScreenCapturePicker.waitingWindow.ShowDialog();
            // Returns only after the waiting window has closed, by which point the worker has set
            // recognizedText, or its error, which is thrown here on the calling thread.
            if (state.error != null)
            {
                state.error.Throw();
            }
            return state.recognizedText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RequestRecognition(string imageFile)
        {
            // The image file is loaded, converted to base64 and sent as the image field of a JSON
            // Payload to a table URL with a table HTTP method. The raw response body is returned
            // unparsed.
            string base64Image = ImageHelper.Bitmap2Base64(new Bitmap(Image.FromFile(imageFile)));
            HttpItem httpItem = new HttpItem();
            httpItem.URL = (StringTable.twngEIxItv(22760));
            httpItem.Method = (StringTable.twngEIxItv(7302));
            string postData = JsonHelper.JsonByNewtonJson(new Payload
            {
                image = base64Image,
                app = (StringTable.twngEIxItv(22850))
            });
            httpItem.Postdata = postData;
            string response = new HttpHelper().GetHtml(httpItem).Html;
            return response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowElementPicker(string path = null)
        {
            // ImagePath must already be set, here or by CaptureRegion; otherwise LoadCvObjects
            // calls Replace on null and throws.
            if (path != null)
                ImagePath = path;
            LoadCvObjects();
            CVElementWnd cvelementWnd = new CVElementWnd(ImagePath, cvObjects);
            cvelementWnd.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadCvObjects()
        {
            string imgJsonStr = string.Empty;
            // The path of the results file is derived by replacing one table string in ImagePath
            // with another. The whole file is then decoded as UTF-8.
            using (FileStream fileStream = File.OpenRead(ImagePath.Replace(StringTable.twngEIxItv(22862), StringTable.twngEIxItv(22872))))
            {
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);
                imgJsonStr = Encoding.UTF8.GetString(buffer);
            }
            // The top-level JSON must be an array, or the cast throws InvalidCastException. Each
            // element is deserialized into its own CVItem.
            JArray items = (JArray)JsonHelper.JsonDesByNewtonJson(imgJsonStr);
            List<CVItem> cvItems = new List<CVItem>();
            foreach (JToken token in items.Children())
            {
                CVItem item = JsonHelper.JsonDesByNewtonJson<CVItem>(token.ToString());
                cvItems.Add(item);
            }
            // A new CVObjs is created on every call, so results loaded earlier are replaced rather
            // than merged.
            cvObjects = new CVObjs();
            cvObjects.TextResults.Clear();
            cvObjects.TextResults.AddRange(cvItems);
        }

        private static WaitingWnd waitingWindow;

        private CVObjs cvObjects;

        private string imagePath;

        /// <summary>
        /// Carries the capture window, the owner and the outcome between CaptureRegion on the UI
        /// thread and RunRecognition on the worker.
        /// </summary>
        private sealed class UploadState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RunRecognition()
            {
                try
                {
                    this.recognizedText = this.owner.RequestRecognition(this.screenWindow.FilePath);
                    // GetFileNameWithoutExtension drops the directory, so the response is written
                    // to a relative path under the current working directory, not next to the
                    // captured image.
                    using (FileStream fileStream = File.Create(Path.GetFileNameWithoutExtension(this.screenWindow.FilePath) + StringTable.twngEIxItv(30196)))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(this.recognizedText);
                        fileStream.Write(bytes, 0, bytes.Length);
                        fileStream.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is captured with its stack trace so that CaptureRegion can
                    // rethrow it on the calling thread.
                    this.error = ExceptionDispatchInfo.Capture(ex);
                }
                finally
                {
                    // The window belongs to the UI thread, so it is closed through its Dispatcher.
                    // This runs on both success and failure; without it, ShowDialog in
                    // CaptureRegion would never return.
                    ScreenCapturePicker.waitingWindow.Dispatcher.Invoke(delegate ()
                    {
                        ScreenCapturePicker.waitingWindow.Close();
                    });
                }
            }

            public string recognizedText;

            public ExceptionDispatchInfo error;

            public ScreenCapturePicker owner;

            public CVScreenWnd screenWindow;
        }
    }
}
