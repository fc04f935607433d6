/*
 * Appends timestamped entries to log.txt under the user's roaming application-data folder, with a
 * static lock so concurrent callers never interleave writes.
 */
using System;
using System.IO;

namespace Logging {

    class Logger {

        private static String dirPath;
        private static String logFilePath;
        private static readonly Object writeLock = new Object();
        static Logger() {
            dirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CYVARO.RPA.BrowserAutomationServer";
            logFilePath = dirPath + "\\log.txt";
        }
        public static void Write(String info) {
            lock (writeLock) {
                // Checked on every write, so a folder deleted while running is recreated.
                if (!Directory.Exists(dirPath)) {
                    Directory.CreateDirectory(dirPath);
                }
                // The start---/---end markers delimit each entry, keeping multi-line text such as
                // stack traces identifiable.
                File.AppendAllText(logFilePath, DateTime.Now.ToString("yyyy/M/d HH:mm:ss:fff")+"  start---"+info+"---end\r\n");
            }
        }
    }
}
