using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using StringTables;
using AppStartup;

namespace CYVARO.RPA.Plugin.IE
{
    /// <summary>
    /// Runs a resource script inside the first matching open browser window. Only that one window
    /// is targeted, and nothing is reported when no window is found.
    /// </summary>
    public class Browser {

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string LoadScript()
        {
            Assembly assembly = Assembly.Load(StringTable.zYTdN8Vcov(252));
            string[] manifestResourceNames = new string[]
            {
                StringTable.zYTdN8Vcov(268)
            };
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                // If no resource has this prefixed name, the stream is null, StreamReader throws,
                // and the catch below leaves the builder empty.
                using (Stream stream = assembly.GetManifestResourceStream(StringTable.zYTdN8Vcov(302) + manifestResourceNames[0]))
                {
                    StreamReader streamReader = new StreamReader(stream);
                    stringBuilder.Append(streamReader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.zYTdN8Vcov(370) + ((ex != null) ? ex.ToString() : null));
            }

            // On a load failure this returns an empty string, so an empty script still goes on to
            // be executed.
            return stringBuilder.ToString().Replace(StringTable.zYTdN8Vcov(394), "").Replace(StringTable.zYTdN8Vcov(426), "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init()
        {
            InjectScript(this.LoadScript());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InjectScript(string js)
        {
            SHDocVw.InternetExplorer Internetxplorer = FindInternetExplorer();
            if (Internetxplorer != null)
            {
                // The as cast yields null for a non-HTML document, which would make the
                // parentWindow access throw.
                MSHTML.IHTMLWindow2 parentWindow = (Internetxplorer.Document as MSHTML.IHTMLDocument2).parentWindow;
                parentWindow.execScript(js, StringTable.zYTdN8Vcov(440));
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SHDocVw.InternetExplorer FindInternetExplorer()
        {

            SHDocVw.ShellWindows shellWindows = new SHDocVw.ShellWindowsClass();
            SHDocVw.InternetExplorer Internetxplorer;
            foreach (SHDocVw.InternetExplorer item in (SHDocVw.IShellWindows)shellWindows)
            {
                // The full path is upper-cased, so the searched text only matches if it is
                // uppercase. A match at index 0 is ignored because the test is i > 0.
                int i = item.FullName.ToUpper().IndexOf(StringTable.zYTdN8Vcov(458));

                if (i > 0)
                {
                    Internetxplorer = item;
                    return Internetxplorer;
                }
            }
            // Null here makes InjectScript skip silently.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Browser()
        {
            Bootstrap.fvo8Aexz0GUbX();
        }
    }
}
