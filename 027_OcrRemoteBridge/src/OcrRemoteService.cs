/*
 * Sends images to a remote OCR service by HTTP POST and hands back the raw response text. Each
 * entry point encodes the image as base64 and, for tables, adds the selected rectangle and an
 * optional table algorithm string, serializes these into the JSON body, then passes the request
 * and the same parameter dictionary to SendSignedRequest. That method adds a Unix timestamp to the
 * dictionary, builds an MD5 signature from the URL path and a token hash derived from the global
 * user token, and appends token and timestamp to the query string. SendWithClientHeaders then adds
 * client identity headers and sends. The string-returning methods throw RPAException on failure,
 * while the Try methods return false and fill a JMessage.
 */
namespace OcrRemoteBridge
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Text;
    using CYVARO.RPA.Plugin.Core;
    using CYVARO.RPA.Plugin.OcrOffline.Utils;
    using CYVARO.RPA.WinAutomation.CommonUtility;
    using Validation;
    using JMessage = CYVARO.RPA.JMessage;

    #pragma warning disable 1591

    /// <summary>
    /// OCR 远程服务调用
    /// </summary>
    internal class OcrRemoteService
    {
        /// <summary>
        /// 通用成倍识别
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string PostBitmapForText(Bitmap bitmap, string url)
        {
            // Any failure inside, including the RPAException thrown below for a non-OK status, is
            // caught and rethrown as a text recognition error with the original as inner
            // exception, so callers only ever see that one error type from this method.
            try
            {
                string picBase64 = ImageHelper.Bitmap2Base64(bitmap);

                var item = new HttpItem()
                {
                    URL = url,//URL。
                    Method = "POST",//URL     可选项 默认为Get
                };

                // 发送的参数
                var parameters = new Dictionary<string, object>();
                // Only the image goes into the body here; no position is sent, unlike the table
                // methods.
                parameters["picBase64"] = picBase64;
                // The body is serialized before SendSignedRequest adds "timestamp" to the same
                // dictionary, so the timestamp travels only in the URL, not in the JSON body.
                string postData = JsonHelper.JsonByNewtonJson(parameters);

                item.Postdata = postData;
                HttpResult result = SendSignedRequest(item, parameters);

                // Only HTTP 200 counts as success, and the body is returned as is without a JSON
                // check.
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    NLogger.Default.Trace("xStatusCode.OK " + result.Html);
                    return result.Html;
                }

                NLogger.Default.Error("区域识别失败，HTTP连接错误！ " + result?.Html);
                throw new RPAException(eErrorMessageType.甲骨文OCR调用区域识别执行错误, eComponentType.OCR识别);
            }
            catch (Exception e)
            {
                throw new RPAException(eErrorMessageType.甲骨文OCR文字识别错误, default(eComponentType), e);
            }
        }


        /// <summary>
        /// OCR表格识别
        /// </summary>
        /// <param name="image"></param>
        /// <param name="url"></param>
        /// <param name="result"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TryRecognizeTable(ImageData image, string url, ref string result, ref JMessage message)
        {
            try
            {
                // A null image gives a null base64 here, but the position list below dereferences
                // image.StartPoint, so a null image ends in the catch with the runtime error
                // message.
                string picBase64 = image?.Base64?.ToString();
                // The rectangle is sent as two [x, y] pairs, start corner then end corner, e.g.
                // (10,20) to (110,80) becomes [[10,20],[110,80]]. Being a reference type, this
                // list is left out of the signed parameters in SendSignedRequest.
                var position = new List<List<int>>
                {
                    new List<int>
                    {
                        image.StartPoint.X, image.StartPoint.Y
                    },
                    new List<int>
                    {
                        image.EndPoint.X, image.EndPoint.Y
                    }
                };
                var item = new HttpItem
                {
                    URL = url, //URL。
                    Method = "POST", //URL     可选项 默认为Get
                };
                // 发送的参数
                var parameters = new Dictionary<string, object>();
                parameters["picBase64"] = picBase64;
                parameters["position"] = position;
                string postData = JsonHelper.JsonByNewtonJson(parameters);
                item.Postdata = postData;
                HttpResult response = SendSignedRequest(item, parameters);
                NLogger.Default.Info("OCR表格识别  " + response.Html);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NLogger.Default.Trace("xStatusCode.OK " + response.Html);
                    string jsonError = string.Empty;
                    // A 200 status is not enough: the body must also pass ResponseChecker.IsJson;
                    // jsonError receives its detail but is not used further.
                    if (ResponseChecker.IsJson(response.Html, ref jsonError))
                    {
                        // result is written only here; on every failure path it keeps the caller's
                        // value and message is set instead.
                        result = response.Html;
                        return true;
                    }

                    message = OcrTableError.GetErrMessage(eErrorMessageType.OCR表格识别返回结果不是json, "表格识别返回结果不是合法的json");
                }
                else
                {
                    NLogger.Default.Error("OCR表格识别失败，HTTP连接错误！ " + response?.Html);
                    message = OcrTableError.GetErrMessage(eErrorMessageType.OCR表格识别HTTP连接错误, "");
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error("OCR表格识别调用时 捕获到异常 \n" + e.ToString());
                message = OcrTableError.GetErrMessage(eErrorMessageType.OCr表格识别运行时错误, "");
            }

            // Reached after a non-JSON body, a non-200 status or any exception.
            return false;
        }


        /// <summary>
        /// OCR表格识别
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool
            TryRecognizeTableEx(ImageDataEx image, string url, ref string result, ref JMessage message)
        {
            try
            {
                string picBase64 = image?.Base64?.ToString();
                // tableAlgInfo may be null; SendSignedRequest treats a null value as an empty
                // string for signing, while the JSON body is serialized from the null as given.
                string tableAlgInfo = image?.TableAlgInfo?.ToString();
                var position = new List<List<int>>
                {
                    new List<int>
                    {
                        image.StartPoint.X, image.StartPoint.Y
                    },
                    new List<int>
                    {
                        image.EndPoint.X, image.EndPoint.Y
                    }
                };
                var item = new HttpItem
                {
                    URL = url, //URL。
                    Method = "POST", //URL     可选项 默认为Get
                };

                // 发送的参数
                var parameters = new Dictionary<string, object>();
                parameters["picBase64"] = picBase64;
                parameters["position"] = position;
                parameters["tableAlgInfo"] = tableAlgInfo;
                string postData = JsonHelper.JsonByNewtonJson(parameters);
                item.Postdata = postData;
                HttpResult response = SendSignedRequest(item, parameters);
                NLogger.Default.Info("OCR表格识别  " + response.ToString());
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NLogger.Default.Trace("xStatusCode.OK " + response.Html);
                    string jsonError = string.Empty;
                    if (ResponseChecker.IsJson(response.Html, ref jsonError))
                    {
                        result = response.Html;
                        return true;
                    }

                    // Same checks as TryRecognizeTable, but reported with the region-table error
                    // codes.
                    message = OcrTableError.GetErrMessage(eErrorMessageType.OCR区域表格识别返回结果不是json, "表格识别返回结果不是合法的json");
                }
                else
                {
                    NLogger.Default.Error("OCR表格识别失败，HTTP连接错误！ " + response?.Html);
                    message = OcrTableError.GetErrMessage(eErrorMessageType.OCR区域表格识别HTTP连接错误, "");
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error("OCR表格识别调用时 捕获到异常 \n" + e.ToString());
                message = OcrTableError.GetErrMessage(eErrorMessageType.OCr表格识别运行时错误, "");
            }

            // Reached after a non-JSON body, a non-200 status or any exception.
            return false;
        }

        /// <summary>
        /// 区域识别
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string RecognizeTable(ImageData image, string url)
        {
            // Same request as TryRecognizeTable, but failures surface as an RPAException (wrapped
            // by the catch) instead of a false return, and the body is not checked for JSON.
            try
            {
                string picBase64 = image?.Base64?.ToString();
                var position = new List<List<int>>
                {
                    new List<int>
                    {
                        image.StartPoint.X, image.StartPoint.Y
                    },
                    new List<int>
                    {
                        image.EndPoint.X, image.EndPoint.Y
                    }
                };
                var item = new HttpItem()
                {
                    URL = url,//URL。
                    Method = "POST",//URL     可选项 默认为Get
                };

                var parameters = new Dictionary<string, object>();
                parameters["picBase64"] = picBase64;
                parameters["position"] = position;


                string postData = JsonHelper.JsonByNewtonJson(parameters);
                // The trace contains the whole body, base64 image included.
                NLogger.Default.Trace("发送:" + postData);


                item.Postdata = postData;
                HttpResult response = SendSignedRequest(item, parameters);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NLogger.Default.Trace("xStatusCode.OK " + response.Html);
                    return response.Html;
                }

                NLogger.Default.Error("区域识别失败，HTTP连接错误！ " + response?.Html);
                throw new RPAException(eErrorMessageType.甲骨文OCR调用区域识别执行错误, eComponentType.OCR识别);
            }
            catch (Exception e)
            {
                throw new RPAException(eErrorMessageType.甲骨文OCR文字识别错误, default(eComponentType), e);
            }
        }


        /// <summary>
        /// 区域表格识别
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string RecognizeTableEx(ImageDataEx image, string url)
        {
            // Same request as TryRecognizeTableEx, with errors thrown as in RecognizeTable.
            try
            {
                string picBase64 = image?.Base64?.ToString();
                string tableAlgInfo = image?.TableAlgInfo?.ToString();
                var position = new List<List<int>>
                {
                    new List<int>
                    {
                        image.StartPoint.X, image.StartPoint.Y
                    },
                    new List<int>
                    {
                        image.EndPoint.X, image.EndPoint.Y
                    }
                };
                var item = new HttpItem()
                {
                    URL = url,//URL。
                    Method = "POST",//URL     可选项 默认为Get
                };
                var parameters = new Dictionary<string, object>();
                parameters["picBase64"] = picBase64;
                parameters["position"] = position;
                parameters["tableAlgInfo"] = tableAlgInfo;
                string postData = JsonHelper.JsonByNewtonJson(parameters);
                NLogger.Default.Info("表格文字识别开始");
                item.Postdata = postData;
                NLogger.Default.Trace("发送:" + postData);
                var response = SendSignedRequest(item, parameters);
                NLogger.Default.Info("表格文字识别完成 ");
                NLogger.Default.Trace("xStatusCode.OK " + response.Html);
                // Only HTTP 200 returns the body; any other status leads to the wrapped
                // RPAException.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NLogger.Default.Trace("xStatusCode.OK " + response.Html);
                    return response.Html;
                }

                NLogger.Default.Error("区域识别失败，HTTP连接错误！ " + response?.Html);
                throw new RPAException(eErrorMessageType.甲骨文OCR调用区域识别执行错误, eComponentType.OCR识别);
            }
            catch (Exception e)
            {
                throw new RPAException(eErrorMessageType.甲骨文OCR文字识别错误, default(eComponentType), e);
            }
        }

        /// <summary>
        /// 9.22 新增 OCR接口调用 验证
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HttpResult SendSignedRequest(HttpItem item, Dictionary<string, object> parameters)
        {
            // Computed once per request: MD5 of a fixed salt prefix followed by the user token
            // from global configuration, reused for every parameter below.
            string tokenHash = EncryptUtils.MD5Encrypt("YOUR_SIGNING_SALT" + GlobleConfigurations.UserToken);
            var now = DateTime.Now;
            now = now.ToUniversalTime();
            // Unix seconds: ticks since 1970-01-01 divided by TicksPerSecond (10,000,000), e.g.
            // 15,000,000,000 ticks past the epoch gives 1500; converting to UTC first keeps the
            // local offset out.
            long timestamp = (now.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks) / TimeSpan.TicksPerSecond;


            // This writes into the caller's dictionary; Add throws if "timestamp" is already
            // present, which none of the callers in this class set.
            parameters.Add("timestamp", timestamp);

            /*
             * 先处理参数
             */
            var sortedParameters = parameters.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => (object) p.Value);
            // After sorting by key, the table methods' entries come in the order picBase64,
            // position, tableAlgInfo, timestamp.
            var tokenBuilder = new StringBuilder();
            var signParameters = new List<KeyValuePair<string, object>>();
            // Template for the signed text: {0} takes the URL path, {1} the token string.
            string signSource = "/?{0}&{1}";

            // A relative or malformed URL throws here, before anything is sent; the callers' catch
            // blocks turn that into their own errors.
            var uri = new Uri(item.URL);
            foreach (KeyValuePair<string, object> entry in sortedParameters)
            {
                // The hash is appended once per parameter whatever its type, so with picBase64,
                // position and timestamp the builder holds the hash three times.
                tokenBuilder.Append(tokenHash);

                // Null values become an empty string so that GetType below does not throw.
                object value = entry.Value ?? "";

                // Only strings and value types such as the long timestamp are kept; arrays and
                // other reference types, like the position list, are skipped. The trace shows at
                // most 20 characters per value, so the base64 image is not dumped.
                if (!value.GetType().IsArray)
                {
                    // 如果参数带数组或者带类型 则忽略
                    if (value is String || !value.GetType().IsClass)
                    {
                        signParameters.Add(new KeyValuePair<string, object>(entry.Key, value));
                        NLogger.Default.Trace("TOKEN" + entry.Key.ToUpper() + "=>" +
                                              (value.ToString().Length > 20
                                                  ? value.ToString().Substring(0, 20)
                                                  : value.ToString()));
                    }
                }
            }

            // Builds pairs with upper-cased keys prefixed by Q, e.g.
            // QPICBASE64=...&QTIMESTAMP=1500.
            var query = string.Join("&", signParameters.Select(p => string.Format(@"Q{0}={1}", p.Key.ToUpper(), p.Value ?? "")));

            // With path "/ocr" and three parameters the signed text is "/?/ocr&" followed by the
            // token hash three times.
            signSource = string.Format(signSource, uri.AbsolutePath, tokenBuilder.ToString(), query);

            // The signature is the MD5 of that text.
            var signature = EncryptUtils.MD5Encrypt(signSource);

            // The separator is "&" when the URL already holds a "?" after its first character,
            // otherwise "?", so the URL ends in token=<signature>&timestamp=<seconds>.
            item.URL = string.Format("{0}{1}token={2}&timestamp={3}", item.URL, item.URL.IndexOf("?") > 0 ? "&" : "?",
                signature, timestamp);
            NLogger.Default.Trace("请求URL：" + item.URL);


            // Headers are added only after the URL is final.
            return SendWithClientHeaders(item);
        }

        /// <summary>
        /// 2021.2.4 新增  OCR
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HttpResult SendWithClientHeaders(HttpItem item)
        {
            // The three header values come from global configuration; each call builds a new
            // HttpItem, so they are added once per request.
            item.Header.Add("clientUser", GlobleConfigurations.ClientUser);
            item.Header.Add("clientMac", GlobleConfigurations.ClientMac);
            item.Header.Add("engineCode", GlobleConfigurations.EngineCode);

            // A new HttpHelper per call sends the item with its URL, method, Postdata and headers
            // and returns the result.
            var helper = new HttpHelper();
            return helper.GetHtml(item);
        }
    }
}
