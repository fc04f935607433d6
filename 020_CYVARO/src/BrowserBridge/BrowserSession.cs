/*
 * Wraps an IBrowserConnection and a numeric session id so that each browser operation becomes one
 * named request: a JObject payload goes to connection.Send with a 5000 timeout, and the reply's
 * Result.Content is returned or reshaped. Most requests carry sessionId under the same key, while
 * a few (page info, refresh, content, name lookup, update, configure, invoke) send no id.
 * ReadStateJson and RunCommand send a follow-up request 200 ms after the main one and fold the
 * first reply into a two-field JSON result. A static windowRect, shared by every instance, is
 * filled by UpdateWindowRect or FindWindowRect and then read by HitTest and GetElementRectOffset
 * to move between screen and window-relative coordinates, so one of those must run first.
 */
using System;
namespace BrowserBridge
{
	internal class BrowserSession
	{
		/// <summary>
		/// Fixed at construction; it is the id sent in most payloads and the default target of
		/// Select.
		/// </summary>
		private readonly int sessionId;

		private readonly CYVARO.RPA.Plugin.Core.IBrowserConnection connection;

		/// <summary>
		/// Overwritten by GetElementRect and GetElementRectOffset on each successful reply;
		/// ElementRect exposes the last value stored.
		/// </summary>
		private System.Drawing.Rectangle elementRect;

		/// <summary>
		/// Static, so every session reads and writes the same rectangle; a value left by one
		/// session or point stays until the next successful update.
		/// </summary>
		private static System.Drawing.Rectangle windowRect;

		/// <summary>
		/// Written only by GetElementRectAt, which records the point before recomputing the window
		/// rectangle.
		/// </summary>
		private System.Drawing.Point lastPoint;

		public int SessionId
		{
			get
			{
				return sessionId;
			}
			set
			{
				value = sessionId;
			}
		}

		public CYVARO.RPA.Plugin.Core.IBrowserConnection Connection
		{
			get
			{
				return connection;
			}
		}

		public System.Drawing.Rectangle ElementRect
		{
			get
			{
				return elementRect;
			}
		}

		/// <summary>
		/// Duplicate calls this with the current id and connection, so the copy talks over the same
		/// connection.
		/// </summary>
		public BrowserSession(int e, CYVARO.RPA.Plugin.Core.IBrowserConnection m)
		{
			sessionId = e;
			connection = m;
		}

		/// <summary>
		/// Fire-and-forget: the reply from Send is not inspected.
		/// </summary>
		public void NotifyStatus(string e)
		{
			connection.Send(Resources2.StringTable.twngEIxItv(28062), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(25930),
					e
				}
			}, 5000);
		}

		/// <summary>
		/// Sends the session id with a fixed extra key and value.
		/// </summary>
		public bool IsReady()
		{
			CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(28122), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(28190),
					Resources2.StringTable.twngEIxItv(28210)
				}
			}, 5000);
			// A null Content counts as not ready; otherwise the token is converted with
			// Convert.ToBoolean.
			return pipeResponse.Result.Content != null && Convert.ToBoolean(pipeResponse.Result.Content);
		}

		public string ReadStateJson()
		{
			// The first reply is the one reshaped below; the second request, sent after a 200 ms
			// pause, has an empty payload and its reply is discarded.
			CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(28240), new Newtonsoft.Json.Linq.JObject(), 5000);
			System.Threading.Thread.Sleep(200);
			connection.Send(Resources2.StringTable.twngEIxItv(28290), new Newtonsoft.Json.Linq.JObject(), 5000);
			Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject();
			// With null content nothing is added, so the method returns the text of an empty
			// object, "{}".
			if (pipeResponse.Result.Content != null)
			{
				Newtonsoft.Json.Linq.JObject result = Newtonsoft.Json.Linq.JObject.Parse(pipeResponse.Result.Content.ToString());
				// When the reply's status field equals the expected value, the result gets the
				// success marker and the first list entry; otherwise it gets the failure marker
				// and the whole parsed reply.
				if (result.ContainsKey(Resources2.StringTable.twngEIxItv(28340)) && result.Value<string>(Resources2.StringTable.twngEIxItv(28340)) == Resources2.StringTable.twngEIxItv(28356))
				{
					jObject[Resources2.StringTable.twngEIxItv(266)] = Resources2.StringTable.twngEIxItv(284);
					Newtonsoft.Json.Linq.JArray jArray = result.Value<Newtonsoft.Json.Linq.JArray>(Resources2.StringTable.twngEIxItv(28368));
					// A list of two entries keeps only the first; an empty list stores a fixed
					// fallback string instead.
					if (jArray.Count > 0)
					{
						jObject[Resources2.StringTable.twngEIxItv(298)] = jArray[0];
					}
					else
					{
						jObject[Resources2.StringTable.twngEIxItv(298)] = Resources2.StringTable.twngEIxItv(28386);
					}
				}
				else
				{
					jObject[Resources2.StringTable.twngEIxItv(266)] = Resources2.StringTable.twngEIxItv(28402);
					jObject[Resources2.StringTable.twngEIxItv(298)] = result;
				}
			}
			return jObject.ToString();
		}

		public string RunCommand(string e)
		{
			try
			{
				// Input is parsed first, so malformed JSON raises a parse exception that escapes
				// the method; only CommandException is converted below.
				Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(e);
				CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(28420), new Newtonsoft.Json.Linq.JObject
				{
					{
						Resources2.StringTable.twngEIxItv(298),
						jObject
					}
				}, 5000);
				System.Threading.Thread.Sleep(200);
				connection.Send(Resources2.StringTable.twngEIxItv(28472), new Newtonsoft.Json.Linq.JObject(), 5000);
				Newtonsoft.Json.Linq.JObject jObject2 = new Newtonsoft.Json.Linq.JObject();
				// If the reply content cannot be parsed as a JSON object, for example a plain
				// string, the catch below stores the raw content with the failure marker.
				try
				{
					Newtonsoft.Json.Linq.JObject result = Newtonsoft.Json.Linq.JObject.Parse(pipeResponse.Result.Content.ToString());
					if (result.ContainsKey(Resources2.StringTable.twngEIxItv(28340)) && result.Value<string>(Resources2.StringTable.twngEIxItv(28340)) == Resources2.StringTable.twngEIxItv(28356))
					{
						jObject2[Resources2.StringTable.twngEIxItv(266)] = Resources2.StringTable.twngEIxItv(284);
						Newtonsoft.Json.Linq.JArray jArray = result.Value<Newtonsoft.Json.Linq.JArray>(Resources2.StringTable.twngEIxItv(28368));
						if (jArray.Count > 0)
						{
							jObject2[Resources2.StringTable.twngEIxItv(298)] = jArray[0];
						}
						else
						{
							jObject2[Resources2.StringTable.twngEIxItv(298)] = Resources2.StringTable.twngEIxItv(28386);
						}
					}
					else
					{
						jObject2[Resources2.StringTable.twngEIxItv(266)] = Resources2.StringTable.twngEIxItv(28402);
						jObject2[Resources2.StringTable.twngEIxItv(298)] = result;
					}
				}
				catch (Exception)
				{
					jObject2[Resources2.StringTable.twngEIxItv(266)] = Resources2.StringTable.twngEIxItv(28402);
					jObject2[Resources2.StringTable.twngEIxItv(298)] = pipeResponse.Result.Content;
				}
				return jObject2.ToString();
			}
			catch (Errors.CommandException)
			{
				// Any CommandException from the calls above becomes an RPAException tagged as a
				// script error in web automation; the original message is not passed on.
				throw new CYVARO.RPA.WinAutomation.CommonUtility.RPAException(CYVARO.RPA.WinAutomation.CommonUtility.eErrorMessageType.ScriptError, CYVARO.RPA.WinAutomation.CommonUtility.eComponentType.WebAutomation);
			}
		}

		/// <summary>
		/// Reads one named field through GetStatus and compares it to a fixed value; a missing
		/// field gives null and so false, and any exception is logged and also gives false.
		/// </summary>
		public bool CheckCondition()
		{
			try
			{
				if (GetStatus(Resources2.StringTable.twngEIxItv(25864)) == Resources2.StringTable.twngEIxItv(21658))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error(ex.Message);
				return false;
			}
			return false;
		}

		/// <summary>
		/// Polls CheckCondition every 200 ms until more than e milliseconds have passed. The sleep
		/// comes before each check, so even e = 0 performs one check after 200 ms; with the default
		/// 10000 there are at most about 50 checks, fewer when Send round trips take time.
		/// </summary>
		public bool WaitForCondition(int e = 10000)
		{
			System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
			stopwatch.Start();
			while (stopwatch.ElapsedMilliseconds <= e)
			{
				System.Threading.Thread.Sleep(200);
				if (CheckCondition())
				{
					stopwatch.Stop();
					return true;
				}
			}
			stopwatch.Stop();
			return false;
		}

		/// <summary>
		/// With e null or empty the whole status reply is returned as text; otherwise only the
		/// field named e is read, which needs the content to be a JSON object.
		/// </summary>
		public string GetStatus(string e = null)
		{
			CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(23616), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				}
			}, 5000);
			if (!string.IsNullOrEmpty(e))
			{
				return pipeResponse.Result.Content.Value<string>(e);
			}
			return pipeResponse.Result.Content.ToString();
		}

		/// <summary>
		/// Sends the request, then returns a new object with the same id and connection;
		/// elementRect and lastPoint start at their defaults in the copy.
		/// </summary>
		public BrowserSession Duplicate()
		{
			connection.Send(Resources2.StringTable.twngEIxItv(23636), new Newtonsoft.Json.Linq.JObject(), 5000);
			return new BrowserSession(sessionId, connection);
		}

		public string GetName()
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(23518), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				}
			}, 5000).Result.Content.ToString();
		}

		public string GetText()
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(23540), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				}
			}, 5000).Result.Content.ToString();
		}

		/// <summary>
		/// e must be a JSON array of objects; m and o are passed through unchanged into the final
		/// request. Each item needs one of the two text keys or the type field, since the type
		/// check calls ToString on the looked-up value.
		/// </summary>
		public string SubmitRecords(string e, int m, string o)
		{
			Newtonsoft.Json.Linq.JToken jToken = (Newtonsoft.Json.Linq.JToken)CYVARO.RPA.WinAutomation.CommonUtility.JsonHelper.JsonDesByNewtonJson(e);
			string text = string.Empty;
			string option = string.Empty;
			Newtonsoft.Json.Linq.JArray jArray = new Newtonsoft.Json.Linq.JArray();
			foreach (Newtonsoft.Json.Linq.JToken item in jToken)
			{
				// An item is kept when it has either text key or its type field matches one of two
				// fixed values; other items are dropped.
				if (item.Value<string>(Resources2.StringTable.twngEIxItv(19638)) != null || item.Value<string>(Resources2.StringTable.twngEIxItv(19664)) != null || item.Value<string>(Resources2.StringTable.twngEIxItv(6424)).ToString() == Resources2.StringTable.twngEIxItv(19752) || item.Value<string>(Resources2.StringTable.twngEIxItv(6424)).ToString() == Resources2.StringTable.twngEIxItv(19738))
				{
					Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject();
					// Both text keys write the same variable and both option keys write the same
					// variable, so across all items the last value seen wins; with two items each
					// holding text, the second item's text is used.
					foreach (Newtonsoft.Json.Linq.JToken item2 in item)
					{
						Newtonsoft.Json.Linq.JProperty jProperty = (Newtonsoft.Json.Linq.JProperty)item2;
						if (jProperty.Name == Resources2.StringTable.twngEIxItv(19638))
						{
							text = jProperty.Value.ToString();
						}
						else if (jProperty.Name == Resources2.StringTable.twngEIxItv(19664))
						{
							text = jProperty.Value.ToString();
						}
						else if (jProperty.Name == Resources2.StringTable.twngEIxItv(6458))
						{
							option = jProperty.Value.ToString();
						}
						else if (jProperty.Name == Resources2.StringTable.twngEIxItv(19712))
						{
							option = jProperty.Value.ToString();
						}
						else
						{
							// Every other property is copied, so a kept item becomes its own
							// filter entry without its text and option fields.
							jObject.Add(jProperty.Name, jProperty.Value);
						}
					}
					jArray.Add(jObject);
				}
			}
			// The collected text, and option when non-empty, are appended as one final entry with
			// a fixed type value after all copied entries.
			Newtonsoft.Json.Linq.JObject jObject2 = new Newtonsoft.Json.Linq.JObject();
			jObject2.Add(Resources2.StringTable.twngEIxItv(6424), Resources2.StringTable.twngEIxItv(28520));
			jObject2.Add(Resources2.StringTable.twngEIxItv(19638), text);
			if (!string.IsNullOrEmpty(option))
			{
				jObject2.Add(Resources2.StringTable.twngEIxItv(6458), option);
			}
			jArray.Add(jObject2);
			// The combined list is converted with a fixed mode string before being sent with the
			// session id, m and o.
			Newtonsoft.Json.Linq.JToken jContent = FilterJsonConversion.FilterConverter.BuildFilters(jArray.ToString(), Resources2.StringTable.twngEIxItv(27938));
			return connection.Send(Resources2.StringTable.twngEIxItv(23992), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(1184),
					jContent
				},
				{
					Resources2.StringTable.twngEIxItv(19768),
					m
				},
				{
					Resources2.StringTable.twngEIxItv(9958),
					o
				}
			}, 5000).Result.Content.ToString();
		}

		/// <summary>
		/// GetAttribute sends the same request with the same keys, so both return the same reply
		/// for the same argument.
		/// </summary>
		public string GetValue(string e)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(23576), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(25930),
					e
				}
			}, 5000).Result.Content.ToString();
		}

		/// <summary>
		/// Like FindElement, but also sends m as the index value.
		/// </summary>
		public string FindByIndex(string e, int m)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(28540), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(28566),
					e
				},
				{
					Resources2.StringTable.twngEIxItv(21312),
					m
				}
			}, 5000).Result.Content.ToString();
		}

		public string FindElement(string e)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(28588), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(28566),
					e
				}
			}, 5000).Result.Content.ToString();
		}

		/// <summary>
		/// Identical request and payload to GetValue.
		/// </summary>
		public string GetAttribute(string e)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(23576), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(25930),
					e
				}
			}, 5000).Result.Content.ToString();
		}

		/// <summary>
		/// Returns the raw content token, which may be null, rather than its text.
		/// </summary>
		public Newtonsoft.Json.Linq.JToken GetPageInfo()
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(24182), new Newtonsoft.Json.Linq.JObject(), 5000).Result.Content;
		}

		/// <summary>
		/// Same request as GetPageInfo with an index field added.
		/// </summary>
		public Newtonsoft.Json.Linq.JToken GetPageInfoAt(int e)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(24182), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(6442),
					e
				}
			}, 5000).Result.Content;
		}

		/// <summary>
		/// The payload holds only the name value and no session id.
		/// </summary>
		public string FindByName(string e)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(24312), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(7476),
					e
				}
			}, 5000).Result.Content.ToString();
		}

		public void Refresh()
		{
			connection.Send(Resources2.StringTable.twngEIxItv(24218), new Newtonsoft.Json.Linq.JObject(), 5000);
		}

		public Newtonsoft.Json.Linq.JToken GetContent()
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(24262), new Newtonsoft.Json.Linq.JObject(), 5000).Result.Content;
		}

		/// <summary>
		/// m must deserialize to a JSON object, or the cast fails; JObject.Add throws if m already
		/// contains the key that e is added under.
		/// </summary>
		public void Update(string e, string m)
		{
			Newtonsoft.Json.Linq.JObject jObject = (Newtonsoft.Json.Linq.JObject)CYVARO.RPA.WinAutomation.CommonUtility.JsonHelper.JsonDesByNewtonJson(m);
			jObject.Add(Resources2.StringTable.twngEIxItv(7476), e);
			connection.Send(Resources2.StringTable.twngEIxItv(23492), jObject, 5000);
		}

		/// <summary>
		/// Null arguments are sent as JSON null values rather than left out.
		/// </summary>
		public void Configure(string e = null, string m = null)
		{
			connection.Send(Resources2.StringTable.twngEIxItv(23460), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(7476),
					e
				},
				{
					Resources2.StringTable.twngEIxItv(9908),
					m
				}
			}, 5000);
		}

		public string Invoke(string e = null, string m = null, string o = null)
		{
			return connection.Send(Resources2.StringTable.twngEIxItv(23428), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(7476),
					e
				},
				{
					Resources2.StringTable.twngEIxItv(9908),
					m
				},
				{
					Resources2.StringTable.twngEIxItv(28620),
					o
				}
			}, 5000).Result.Content.ToString();
		}

		public void Open(string e)
		{
			connection.Send(Resources2.StringTable.twngEIxItv(23712), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(7476),
					e
				}
			}, 5000);
		}

		/// <summary>
		/// The default 0 means this session's own id; any other value targets that id instead, so
		/// Select(3) sends 3.
		/// </summary>
		public void Select(int e = 0)
		{
			if (e != 0)
			{
				connection.Send(Resources2.StringTable.twngEIxItv(23800), new Newtonsoft.Json.Linq.JObject
				{
					{
						Resources2.StringTable.twngEIxItv(23312),
						e
					}
				}, 5000);
			}
			else
			{
				connection.Send(Resources2.StringTable.twngEIxItv(23800), new Newtonsoft.Json.Linq.JObject
				{
					{
						Resources2.StringTable.twngEIxItv(23312),
						sessionId
					}
				}, 5000);
			}
		}

		public void Activate()
		{
			connection.Send(Resources2.StringTable.twngEIxItv(23774), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				}
			}, 5000);
		}

		public void Close()
		{
			connection.Send(Resources2.StringTable.twngEIxItv(23742), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				}
			}, 5000);
		}

		/// <summary>
		/// Sends the session id with a flag set to false.
		/// </summary>
		public void Deactivate()
		{
			connection.Send(Resources2.StringTable.twngEIxItv(23686), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(28636),
					false
				}
			}, 5000);
		}

		/// <summary>
		/// Refreshes the shared window rectangle from e, then sends e as window-relative
		/// coordinates. With e at (500, 300) and the window's top-left at (100, 50), the request
		/// carries (400, 250).
		/// </summary>
		public string HitTest(System.Drawing.Point e)
		{
			CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = null;
			try
			{
				UpdateWindowRect(e);
				// A window top at 0 or above the screen edge, or a rectangle never filled, returns
				// null without a request.
				if (windowRect.Y > 0)
				{
					pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(24038), new Newtonsoft.Json.Linq.JObject
					{
						{
							Resources2.StringTable.twngEIxItv(23312),
							sessionId
						},
						{
							Resources2.StringTable.twngEIxItv(7228),
							e.X - windowRect.X
						},
						{
							Resources2.StringTable.twngEIxItv(7234),
							e.Y - windowRect.Y
						}
					}, 5000);
				}
				else
				{
					return null;
				}
				if (pipeResponse != null)
				{
					return pipeResponse.Result.Content.ToString();
				}
				return null;
			}
			catch (Exception ex)
			{
				// If Send returned before the exception, the error text from its reply is logged;
				// otherwise the exception message is.
				CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error(pipeResponse != null ? pipeResponse.Result.Error.Message.ToString() : ex.Message, ex);
				return null;
			}
		}

		/// <summary>
		/// Updates the shared rectangle only when a window exists at e and GetWindowText returns a
		/// non-zero length; otherwise the previous value stays. Width and Height receive the right
		/// and bottom edges, so RECT (100, 50, 900, 650) gives X 100, Y 50, Width 900, Height 650.
		/// </summary>
		public static void UpdateWindowRect(System.Drawing.Point e)
		{
			IntPtr num = CYVARO.RPA.Plugin.Core.NativeMethods.WindowFromPoint(e);
			if (num != IntPtr.Zero)
			{
				// The buffer holds twice the reported title length; a window with an empty title
				// gets a zero-capacity buffer and GetWindowText returns 0, leaving the rectangle
				// as it was.
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(CYVARO.RPA.Plugin.Core.NativeMethods.GetWindowTextLength(num) * 2);
				if (CYVARO.RPA.Plugin.Core.NativeMethods.GetWindowText(num, stringBuilder, stringBuilder.Capacity) != 0)
				{
					CYVARO.RPA.Plugin.Core.NativeMethods.RECT lpRect = default(CYVARO.RPA.Plugin.Core.NativeMethods.RECT);
					CYVARO.RPA.Plugin.Core.NativeMethods.GetWindowRect(num, ref lpRect);
					windowRect.X = lpRect.Left;
					windowRect.Y = lpRect.Top;
					windowRect.Width = lpRect.Right;
					windowRect.Height = lpRect.Bottom;
				}
			}
			else
			{
				CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info(Resources2.StringTable.twngEIxItv(28662));
			}
		}

		/// <summary>
		/// An empty title is only logged, and the lookup still runs with just the fixed suffix
		/// appended.
		/// </summary>
		public static System.Drawing.Rectangle FindWindowRect(string e)
		{
			if (string.IsNullOrEmpty(e))
			{
				CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info(Resources2.StringTable.twngEIxItv(28690));
			}
			IntPtr parentHandle = CYVARO.RPA.Plugin.Core.NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, e + Resources2.StringTable.twngEIxItv(26498));
			IntPtr hwndChildAfter = IntPtr.Zero;
			// Takes the first child of the matched top-level window; its rectangle, not the
			// parent's, is stored and returned.
			IntPtr num = CYVARO.RPA.Plugin.Core.NativeMethods.FindWindowEx(parentHandle, hwndChildAfter, null, null);
			if (num != IntPtr.Zero)
			{
				CYVARO.RPA.Plugin.Core.NativeMethods.RECT lpRect = default(CYVARO.RPA.Plugin.Core.NativeMethods.RECT);
				CYVARO.RPA.Plugin.Core.NativeMethods.GetWindowRect(num, ref lpRect);
				windowRect.X = lpRect.Left;
				windowRect.Y = lpRect.Top;
				// Unlike UpdateWindowRect, real sizes are stored here: RECT (100, 50, 900, 650)
				// gives Width 800 and Height 600.
				windowRect.Width = lpRect.Right - lpRect.Left;
				windowRect.Height = lpRect.Bottom - lpRect.Top;
				return windowRect;
			}
			CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info(Resources2.StringTable.twngEIxItv(28662));
			// An all-zero rectangle is returned and the shared rectangle keeps its old value.
			return default(System.Drawing.Rectangle);
		}

		/// <summary>
		/// Returns the element's coordinates exactly as the reply gives them; a CommandException is
		/// logged and yields an empty rectangle, while other exceptions propagate.
		/// </summary>
		public System.Drawing.Rectangle GetElementRect(string e)
		{
			try
			{
				CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(24516), new Newtonsoft.Json.Linq.JObject
				{
					{
						Resources2.StringTable.twngEIxItv(23312),
						sessionId
					},
					{
						Resources2.StringTable.twngEIxItv(23326),
						e
					}
				}, 5000);
				elementRect.X = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(26486));
				elementRect.Y = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(26452));
				elementRect.Width = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(7240));
				elementRect.Height = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(7254));
				return elementRect;
			}
			catch (Errors.CommandException ex)
			{
				CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error(Resources2.StringTable.twngEIxItv(28730) + ex.Message.ToString());
				return default(System.Drawing.Rectangle);
			}
		}

		public System.Drawing.Rectangle GetElementRectOffset(string e)
		{
			try
			{
				CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(24516), new Newtonsoft.Json.Linq.JObject
				{
					{
						Resources2.StringTable.twngEIxItv(23312),
						sessionId
					},
					{
						Resources2.StringTable.twngEIxItv(23326),
						e
					}
				}, 5000);
				// Adds the shared window origin to turn reply coordinates into screen coordinates:
				// an element at (20, 30) in a window at (100, 50) gives (120, 80); size is copied
				// unchanged.
				elementRect.X = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(26486)) + windowRect.X;
				elementRect.Y = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(26452)) + windowRect.Y;
				elementRect.Width = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(7240));
				elementRect.Height = pipeResponse.Result.Content.Value<int>(Resources2.StringTable.twngEIxItv(7254));
				return elementRect;
			}
			catch (Errors.CommandException ex)
			{
				CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error(Resources2.StringTable.twngEIxItv(28730) + ex.Message.ToString());
				return default(System.Drawing.Rectangle);
			}
		}

		/// <summary>
		/// The window rectangle must be updated from e before the offset is applied, so this order
		/// matters.
		/// </summary>
		public System.Drawing.Rectangle GetElementRectAt(System.Drawing.Point e, string m)
		{
			lastPoint = e;
			UpdateWindowRect(lastPoint);
			return GetElementRectOffset(m);
		}

		/// <summary>
		/// Hands this session and e to a PluginPipeClient and returns the text it reads.
		/// </summary>
		public string Execute(string e)
		{
			Elements.PluginPipeClient pipeClient = new Elements.PluginPipeClient(this, e);
			return pipeClient.ReadDecodedText();
		}

		/// <summary>
		/// Converts the reply content with Convert.ToBoolean; unlike IsReady there is no null check
		/// first.
		/// </summary>
		public bool IsVisible()
		{
			return Convert.ToBoolean(connection.Send(Resources2.StringTable.twngEIxItv(23660), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				}
			}, 5000).Result.Content);
		}

		/// <summary>
		/// Builds filters from e in one mode and searches; if the reply text is empty, it rebuilds
		/// the filters in a second mode and searches once more, returning that reply even if it is
		/// also empty.
		/// </summary>
		public string Search(string e, int m = 0, string o = null)
		{
			Newtonsoft.Json.Linq.JToken jContent = FilterJsonConversion.FilterConverter.BuildFilters(e, Resources2.StringTable.twngEIxItv(27938));
			CYVARO.RPA.Plugin.Core.PipeResponse pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(23900), new Newtonsoft.Json.Linq.JObject
			{
				{
					Resources2.StringTable.twngEIxItv(23312),
					sessionId
				},
				{
					Resources2.StringTable.twngEIxItv(1184),
					jContent
				},
				{
					Resources2.StringTable.twngEIxItv(9958),
					o
				},
				{
					Resources2.StringTable.twngEIxItv(19768),
					m
				}
			}, 5000);
			if (string.IsNullOrEmpty(pipeResponse.Result.Content.ToString()))
			{
				jContent = FilterJsonConversion.FilterConverter.BuildFilters(e, Resources2.StringTable.twngEIxItv(27952));
				pipeResponse = connection.Send(Resources2.StringTable.twngEIxItv(23900), new Newtonsoft.Json.Linq.JObject
				{
					{
						Resources2.StringTable.twngEIxItv(23312),
						sessionId
					},
					{
						Resources2.StringTable.twngEIxItv(1184),
						jContent
					},
					{
						Resources2.StringTable.twngEIxItv(9958),
						o
					},
					{
						Resources2.StringTable.twngEIxItv(19768),
						m
					}
				}, 5000);
				return pipeResponse.Result.Content.ToString();
			}
			return pipeResponse.Result.Content.ToString();
		}
	}
}
