/*
 * Turns codes into display text using a dictionary loaded once from an XML resource embedded in
 * the assembly. Both GetTranslatedNameByCode overloads change the code to lower case and replace
 * spaces with underscores. They fill the shared static cache on the first call of either overload,
 * then look up the code. The two-argument form also appends a colon and the extra text. A code
 * with no entry comes back in its changed form, and an exception is logged and returns the code.
 * CreateInstance hands out one instance, but the cache is static, so every caller shares it.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace CYVARO.RPA.Plugin.Core
{

    /// <summary>
    /// 多语言转换类，读取xml文件解析成字典
    /// 字典key(需要翻译的文本)       value(目标语言文本)
    /// </summary>
    public class TargrtXmlHelper
    {
        public static TargrtXmlHelper _instance = null;
        static object writeLock = new object();
        /// <summary>
        /// 缓存字典
        /// </summary>
        private static Dictionary<string, string> _cacheDic;
        /// <summary>
        /// 获取单例
        /// </summary>
        /// <returns></returns>
        public static TargrtXmlHelper CreateInstance()
        {
            // The first check skips the lock once the instance exists; the second check, inside
            // the lock, stops two early callers from each creating an instance.
            if (_instance == null)
            {
                lock (writeLock)
                {
                    if (_instance == null)
                    {
                        _instance = new TargrtXmlHelper();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// 获取需要翻译的文本
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetTranslatedNameByCode(string code,string text)
        {
            try
            {
                if (_cacheDic == null)
                {
                    // For example, "Start Task" becomes "start_task" before the lookup.
                    code = code.ToLower().Replace(' ', '_');
                    // The cache is assigned before it is loaded, so if loading fails it stays
                    // empty or partly filled, and later calls look up against it without loading
                    // again.
                    _cacheDic = new Dictionary<string, string>();

                    XmlDocument document = new XmlDocument();
                    // With no resolver, the loader does not fetch external entities or DTDs.
                    document.XmlResolver = null;

                    Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource._013);
                    document.Load(st);

                    // Each child element of the document's last node becomes an entry: its
                    // lower-cased name is the key and its inner text is the value. When two names
                    // match after lower-casing, the first one is kept.
                    foreach (XmlElement item in document.LastChild.ChildNodes)
                    {
                        if (!_cacheDic.ContainsKey(item.Name.ToLower()))
                            _cacheDic[item.Name.ToLower()] = item.InnerText;
                    }

                    // On the first call a matching code goes through the cached lookup below, so
                    // the text is appended just as on later calls.
                    if (_cacheDic.ContainsKey(code.ToLower()))
                        return GetTranslatedNameByCode(code, text);
                }
                else
                {
                    code = code.ToLower().Replace(' ', '_');
                    if (_cacheDic.ContainsKey(code.ToLower()))
                    {
                        // When text is null or empty, the translation is returned on its own with
                        // no colon.
                        if (!string.IsNullOrEmpty(text))
                        {
                            string str = _cacheDic[code.ToLower()];
                            // A cached value that already has a colon is cut at its first
                            // underscore, and that first part takes the colon and text.
                            if (str.Contains(":"))
                            {
                                return (str.Split(new char[] { '_' })[0] + ":" + text);
                            }
                            return _cacheDic[code.ToLower()] + ":" + text;
                        }
                        else
                            return _cacheDic[code.ToLower()];
                    }
                }

                // Reached when the code has no entry. For example, "My Step" with text "x" gives
                // "my_step:x", and with no text it gives "my_step".
                if (string.IsNullOrEmpty(text))
                    return code;
                return code + ":" + text;

            }
            catch (Exception ex)
            {
                // A null code throws at ToLower, ends up here, and null is returned.
                NLogger.Default.Error("Resource GetTranslatedNameByCode Error:" + ex.Message, ex);
                return code;
            }

        }


        /// <summary>
        ///  获取需要翻译的文本
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetTranslatedNameByCode(string code)
        {
            try
            {
                if (_cacheDic == null)
                {
                    code = code.ToLower().Replace(' ', '_');
                    _cacheDic = new Dictionary<string, string>();

                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;

                    Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource._013);
                    document.Load(st);

                    foreach (XmlElement item in document.LastChild.ChildNodes)
                    {
                        if (!_cacheDic.ContainsKey(item.Name.ToLower()))
                            _cacheDic[item.Name.ToLower()] = item.InnerText;
                    }

                    // On the first call this overload returns a match directly, with nothing
                    // appended.
                    if (_cacheDic.ContainsKey(code.ToLower()))
                        return _cacheDic[code.ToLower()];
                }
                else
                {
                    code = code.ToLower().Replace(' ', '_');
                    if (_cacheDic.ContainsKey(code.ToLower()))
                    {
                        return _cacheDic[code.ToLower()];
                    }
                }


                // A code with no entry comes back lower-cased with underscores; for example, "Run
                // Flow" returns "run_flow".
                return code;

            }
            catch (Exception ex)
            {
                NLogger.Default.Error("Resource GetTranslatedNameByCode Error:" + ex.Message, ex);
                return code;
            }

        }
    }
}
