/*
 * Drives one element, named by a path inside a browser session, by sending named commands over the
 * session's connection. Each command builds a JObject with the session's context id, the current
 * path and any extra fields, and passes the same 5000 value as the last argument to Send. Methods
 * return the response content as a string, a token or a boolean, or throw nothing and return
 * nothing. Methods that inspect the response's Error turn it into a CommandException: code -1
 * becomes not found and any other code becomes an API error. The path can be replaced between
 * calls, so one instance can address different elements of the same session.
 */
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using Errors;

namespace Elements
{
    internal class PluginPipeClient
    {
        /// <summary>
        /// Copied from the session's SessionId in the constructor, so it stays fixed for this
        /// instance's lifetime even if the path changes.
        /// </summary>
        private readonly int _contextId;

        /// <summary>
        /// Every command reads this at call time, so a value set through SetArgument applies to all
        /// later commands.
        /// </summary>
        private string _path;

        private readonly BrowserBridge.BrowserSession _session;
        public string Argument()
    {
        return _path;
    }
    public void SetArgument(string path)
    {
        _path = path;
    }
        internal PluginPipeClient(BrowserBridge.BrowserSession session, string path)
        {
            _session = session;
            _contextId = session.SessionId;
            _path = path;
        }
        /// <summary>
        /// Sends getTitle for the current path and returns the response content as a string.
        /// </summary>
        public string FetchSessionState()
        {
            return _session.Connection.Send("getTitle", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// Sends getAttribute with the attribute name and its attType alongside the path, and
        /// returns the content as a string.
        /// </summary>
        public string SubmitValuePair(string name, string attributeType)
        {
            return _session.Connection.Send("getAttribute", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "name",
                    name
                },
                {
                    "attType",
                    attributeType
                }
            }, 5000).Result.Content.ToString();
        }

        /// <summary>
        /// The checker string is passed through unchanged, and the response content is turned into
        /// a bool by Convert.ToBoolean.
        /// </summary>
        public bool CheckFlag(string checker)
        {
            return System.Convert.ToBoolean(_session.Connection.Send("check", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "checker",
                    checker
                }
            }, 5000).Result.Content);
        }

        public string ReadQuotedValue(string attributeName)
        {
            var text = _session.Connection.Send("getText", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "attrName",
                    attributeName
                },
                {
                    "path",
                    _path
                }
            }, 5000).Result.Content.ToString();
            // Only text that both starts and ends with a tab character is unwrapped.
            if (text.StartsWith("\t") && text.EndsWith("\t"))
            {
                // Drops the first and last character, then turns each two-character backslash-t
                // sequence into a real tab. For example, tab, a, backslash, t, b, tab becomes a,
                // tab, b.
                return text.Substring(1, text.Length - 2).Replace("\\t", "\t");
            }

            // Text without a tab at both ends comes back exactly as received.
            return text;
        }

        /// <summary>
        /// Sends checkPath for the current path and converts the response content to a bool.
        /// </summary>
        public bool IsActive()
        {
            return System.Convert.ToBoolean(_session.Connection.Send("checkPath", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000).Result.Content);
        }

        /// <summary>
        /// Passes the caller's script under the scriptEngine command and returns the content as a
        /// string.
        /// </summary>
        public string ReadValue(string script)
        {
            return _session.Connection.Send("scriptEngine", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "script",
                    script
                }
            }, 5000).Result.Content.ToString();
        }

        public string SendJsonArray(JArray plans)
        {
            // The plans are serialized to a string and then deserialized again before being sent.
            // The explicit JArray cast below throws InvalidCastException if that result is not a
            // JArray.
            var json = JsonHelper.JsonByNewtonJson(plans);
            var pipeResponse = _session.Connection.Send("dragEvent", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "plans",
                    (JArray)JsonHelper.JsonDesByNewtonJson(json)
                }
            }, 5000);
            // Logs the error message first, then maps the code. For example, code -1 throws
            // MARS_JAVAOBJ_NOT_FOUND, and code 3 throws MARS_JAVAOBJ_API_ERROR.
            if (pipeResponse.Result.Error != null)
            {
                NLogger.Default.Error(pipeResponse.Result.Error.Message);
                if (pipeResponse.Result.Error.Code != -1)
                {
                    throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_API_ERROR);
                }

                throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_NOT_FOUND);
            }

            return pipeResponse.Result.Content.ToString();
        }

        /// <summary>
        /// Sends getClassification with classificationType, which defaults to "text". It returns
        /// the raw content token rather than a string, and handles errors the same way as
        /// SendJsonArray.
        /// </summary>
        public JToken ReadContentToken(string classificationType = "text")
        {
            var pipeResponse = _session.Connection.Send("getClassification", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "classificationType",
                    classificationType
                }
            }, 5000);
            if (pipeResponse.Result.Error != null)
            {
                NLogger.Default.Error(pipeResponse.Result.Error.Message);
                if (pipeResponse.Result.Error.Code != -1)
                {
                    throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_API_ERROR);
                }

                throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_NOT_FOUND);
            }

            return pipeResponse.Result.Content;
        }

        /// <summary>
        /// Same payload, logging and error mapping as ReadContentToken, but sent as
        /// getClassificationEx.
        /// </summary>
        public JToken FetchContentToken(string classificationType = "text")
        {
            var pipeResponse = _session.Connection.Send("getClassificationEx", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "classificationType",
                    classificationType
                }
            }, 5000);
            if (pipeResponse.Result.Error != null)
            {
                NLogger.Default.Error(pipeResponse.Result.Error.Message);
                if (pipeResponse.Result.Error.Code != -1)
                {
                    throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_API_ERROR);
                }

                throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_NOT_FOUND);
            }

            return pipeResponse.Result.Content;
        }

        public string RunOperation()
        {
            var pipeResponse = _session.Connection.Send("hierarchyTags", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000);
            // Uses the same code mapping as SendJsonArray, but throws without logging the error
            // message first.
            if (pipeResponse.Result.Error != null)
            {
                if (pipeResponse.Result.Error.Code != -1)
                {
                    throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_API_ERROR);
                }

                throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_NOT_FOUND);
            }

            return pipeResponse.Result.Content.ToString();
        }

        /// <summary>
        /// Sends getParent with stopAtFirstNonDrivable as a JSON boolean, returns the content as a
        /// string and maps errors without logging.
        /// </summary>
        public string ApplyFlag(bool stopAtFirstNonDrivable)
        {
            var pipeResponse = _session.Connection.Send("getParent", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "stopAtFirstNonDrivable",
                    stopAtFirstNonDrivable
                }
            }, 5000);
            if (pipeResponse.Result.Error != null)
            {
                if (pipeResponse.Result.Error.Code != -1)
                {
                    throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_API_ERROR);
                }

                throw new CommandException(eErrorMessageType.MARS_JAVAOBJ_NOT_FOUND);
            }

            return pipeResponse.Result.Content.ToString();
        }

        /// <summary>
        /// Sends stopDesiredTransparency and discards the value Send returns, so this method
        /// neither returns a result nor throws from the response.
        /// </summary>
        public void ResetState()
        {
            _session.Connection.Send("stopDesiredTransparency", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000);
        }

        /// <summary>
        /// Sends setDesiredTransparency with the flag and removeIfExist, which stays true unless
        /// the caller passes false. The returned value is discarded.
        /// </summary>
        public void PushValue(string flag, bool removeIfExist = true)
        {
            _session.Connection.Send("setDesiredTransparency", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                },
                {
                    "flag",
                    flag
                },
                {
                    "removeIfExist",
                    removeIfExist
                }
            }, 5000);
        }

        /// <summary>
        /// Sends setVisibleCursor and converts the response content to a bool.
        /// </summary>
        public bool IsReady()
        {
            return System.Convert.ToBoolean(_session.Connection.Send("setVisibleCursor", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000).Result.Content);
        }

        /// <summary>
        /// Hands the viewTester response content to FilterConverter.SerializeRows and returns the
        /// string that call produces.
        /// </summary>
        public string ReadDecodedText()
        {
            return FilterJsonConversion.FilterConverter.SerializeRows(_session.Connection.Send("viewTester", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000).Result.Content);
        }

        /// <summary>
        /// Sends elementScreenshot for the current path and discards the returned value.
        /// </summary>
        public void Disconnect()
        {
            _session.Connection.Send("elementScreenshot", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000);
        }

        /// <summary>
        /// Throws on every call without contacting the session, using
        /// MARS_ACCESSBRIDGE_GET_MOUSE_ELEMENT_ERROR.
        /// </summary>
        public void ThrowNotSupported()
        {
            throw new CommandException(eErrorMessageType.MARS_ACCESSBRIDGE_GET_MOUSE_ELEMENT_ERROR);
        }

        /// <summary>
        /// Sends the click command for the current path and discards the returned value.
        /// </summary>
        public void Terminate()
        {
            _session.Connection.Send("click", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000);
        }

        /// <summary>
        /// Sends the same focus command and payload as Activate.
        /// </summary>
        public void Stop()
        {
            _session.Connection.Send("focus", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000);
        }

        public void Activate()
        {
            _session.Connection.Send("focus", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000);
        }

        /// <summary>
        /// Sends getAllText for the current path and returns the content as a string.
        /// </summary>
        public string GetText()
        {
            return _session.Connection.Send("getAllText", new JObject
            {
                {
                    "context",
                    _contextId
                },
                {
                    "path",
                    _path
                }
            }, 5000).Result.Content.ToString();
        }
    }
}
