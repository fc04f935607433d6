/*
 * Drives one element inside a browser tab through a BrowserHost and BrowserTab connection and
 * exposes it through the GUI node interfaces, mixing script-level element operations with real
 * mouse and keyboard input from FlaUI. The host, tab, element id, element operations, region and
 * window title are static, so every instance shares them. A static finder such as FindNode,
 * FindNodeByLocator or TryGetNode must run first, and instance members then act on whatever
 * element the last finder or GetRectanglesJson left behind. The finders create a fresh host, retry
 * tab acquisition up to ten times 100 ms apart, wait for the tab, record its title and store the
 * matched id. Instance operations check that id, build ElementOperations, then either call it or
 * bring the window forward and move the cursor; other helpers capture downloads and screenshots
 * and score candidate selectors.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.Edge;
using ClientShutdown;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AutomationErrors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace DesktopAutomation
{
	/// <summary>
	/// Instance fields hold only the automation element and per-node caches of process details and
	/// selectors. Everything that identifies the target element is static, so two instances cannot
	/// point at different elements at the same time. Whichever finder ran last decides the element
	/// that every instance reads and clicks.
	/// </summary>
	internal class UiElementNode : Selector, IGuiNode_6_1_0, IGuiWebNode, IGuiNode, IGuiNode_MouseExtension, IGuiNode_InputExtension, IGuiNode_GetElementSelectExtension
	{
		/// <summary>
		/// Reports WebBrowser no matter which constructor built the node or what element is
		/// current.
		/// </summary>
		public CYVARO.RPA.WinAutomation.CommonUtility.eGuiType GuiType
		{
			get
			{
				return eGuiType.WebBrowser;
			}
		}

		/// <summary>
		/// Passes the selector text to the Selector base and leaves the shared static state as it
		/// is.
		/// </summary>
		public UiElementNode(string selector) : base(selector, null)
		{
			// The lazy getters ProcessFullPath and ProcessName query the process only when their
			// field is null. Starting from an empty string means they return empty for this node.
			this.processFullPath = string.Empty;
			this.processName = string.Empty;
		}

		/// <summary>
		/// Replaces the host shared by all nodes and keeps the UI Automation element for this
		/// instance. NodeSelector and TableNodeSelector read the process id from that element to
		/// add module details.
		/// </summary>
		public UiElementNode(AutomationElement element, BrowserHost host, BrowserTab tab, ElementOperations operations)
		{
			this.processFullPath = string.Empty;
			this.processName = string.Empty;
			UiElementNode.browserHost = host;
			this.automationElement = element;
		}

		/// <summary>
		/// Used by the finders once the statics already hold the found tab and element id. The node
		/// carries no automation element, so its selectors are built without process details.
		/// </summary>
		public UiElementNode(BrowserHost host, BrowserTab tab, ElementOperations operations)
		{
			this.processFullPath = string.Empty;
			this.processName = string.Empty;
			UiElementNode.browserHost = host;
		}

		/// <summary>
		/// Guard called first by most public entry points, so they fail before a browser host is
		/// created. It throws AutomationErrorException with a numeric message type when the check
		/// fails.
		/// </summary>
		public static void VerifyEnvironment()
		{
			// Reads the services key of the machine's hive. If the key is missing, OpenSubKey
			// returns null and the call throws. The check passes when either service name is listed.
			string[] array = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services").GetSubKeyNames();
			if (!array.Contains("AppXSvc") && !array.Contains("uCPDSvc"))
			{
				throw new AutomationErrorException((eErrorMessageType)995);
			}
			// A listed service is not enough on its own: a process of this name must also be
			// running, or a second, different message type is thrown.
			if (Process.GetProcessesByName("AppXSVC").Length == 0)
			{
				throw new AutomationErrorException((eErrorMessageType)996);
			}
		}

		/// <summary>
		/// TryGetNode stores this result in LastWindowTitle and writes it to the trace log.
		/// </summary>
		public static string GetWindowTitles(Point point)
		{
			return WindowsByClassFinder.WindowTitlesForClass(point);
		}

		/// <summary>
		/// Resolves the element under a screen point. It returns false, and never throws, when no
		/// element id comes back or when anything in the lookup fails; failures are logged at error
		/// level. On success the statics hold the active tab, its title, the element id and the
		/// region captured at pick time, and node is a new instance that carries the given
		/// automation element.
		/// </summary>
		public static bool TryGetNode(AutomationElement element, Point point, string selectorOverride, out IGuiNode node)
		{
			// The override is stored before the try block and stays set even when the lookup
			// fails. NodeSelector later consumes and clears it. A null or empty argument leaves
			// any earlier override in place.
			if (!string.IsNullOrEmpty(selectorOverride))
			{
				UiElementNode.SelectorOverride = selectorOverride;
			}
			node = null;
			bool result;
			try
			{
				UiElementNode.PendingTitle = string.Empty;
				UiElementNode.LastWindowTitle = UiElementNode.GetWindowTitles(point);
				NLogger.Default.Trace("class:" + UiElementNode.LastWindowTitle);
				// A new host is created on every call and replaces the shared one that all
				// existing nodes use.
				UiElementNode.browserHost = new BrowserHost(10);
				UiElementNode.elementId = UiElementNode.browserHost.ElementFormPoint(point);
				if (!string.IsNullOrEmpty(UiElementNode.elementId))
				{
					// This region is what BoundingRectangle returns until GetRegion recomputes it.
					UiElementNode.elementRegion = UiElementNode.browserHost.GetElementBounding(point, UiElementNode.elementId);
					// Takes the host's active tab rather than looking one up by id, so the tab
					// under the point is assumed to be the active one.
					UiElementNode.browserTab = BrowserHost.ActiveTab;
					UiElementNode.ForegroundWindowTitle = UiElementNode.ResolveTitle(UiElementNode.browserTab.TabId);
					node = new UiElementNode(element, UiElementNode.browserHost, null, null);
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				NLogger.Default.Error("error:" + ex.Message);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns a JSON array text of every element id that matches the selector in the found
		/// tab. VerifyEnvironment sits outside the try block, so its errors reach the caller as
		/// they are. Every other failure, including an empty match, comes back as ElementNotFound
		/// wrapping the cause. When no tab turns up in ten attempts the result is null, not an
		/// exception.
		/// </summary>
		public static string FindElementJson(string selector, string extraSelector = null, string extraFilter = null)
		{
			UiElementNode.VerifyEnvironment();
			string result;
			try
			{
				UiElementNode.browserHost = new BrowserHost(10);
				List<SelectorProps> list = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
				// Ten attempts with a 100 ms sleep after each miss give at least one second of
				// waiting before giving up, plus whatever time Acquire takes.
				for (int i = 0; i < 10; i++)
				{
					UiElementNode.browserTab = UiElementNode.FindBrowserTab(list);
					if (UiElementNode.browserTab != null)
					{
						// A filtered query waits longer for the tab: with extraFilter set the wait
						// is up to 10000 ms, and with it empty it is 1000 ms.
						int msToWait = string.IsNullOrEmpty(extraFilter) ? 1000 : 10000;
						UiElementNode.browserHost.WaitTabCreated(UiElementNode.browserTab.TabId, msToWait);
						UiElementNode.ForegroundWindowTitle = UiElementNode.ResolveTitle(UiElementNode.browserTab.TabId);
						string text = string.Empty;
						// extraSelector takes precedence: when both extras are given, extraFilter
						// is ignored.
						if (!string.IsNullOrEmpty(extraSelector))
						{
							text = UiElementNode.browserTab.QuerySelectorAll(selector, extraSelector, -1, null, null);
						}
						else
						{
							if (!string.IsNullOrEmpty(extraFilter))
							{
								text = UiElementNode.browserTab.QuerySelectorAllAttr(selector, extraFilter);
							}
							else
							{
								text = UiElementNode.browserTab.QuerySelectorAll(selector, -1, null);
							}
						}
						// The tab's reply must be a JSON array; any other text makes Parse throw,
						// and the catch below turns that into ElementNotFound.
						JArray jarray = JArray.Parse(text);
						if (jarray.Count == 0)
						{
							throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
						}
						return jarray.ToString();
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info(", Timeout No.:");
					}
				}
				result = null;
			}
			catch (Exception ex)
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound, ex);
			}
			return result;
		}

		/// <summary>
		/// Same tab search as FindElementJson, but the tab wait is always up to 10000 ms and the
		/// tab returns a table of rows. Both lists are sent as compact JSON, and the reply must
		/// deserialize into a list of string lists. After ten attempts without a tab the method
		/// returns the empty list it started with, not null.
		/// </summary>
		public static List<List<string>> CollectSelectorData(List<SelectorProps> selector, List<CollectData_SelectorData> selectorData)
		{
			UiElementNode.VerifyEnvironment();
			try
			{
				List<List<string>> result = new List<List<string>>();
				UiElementNode.browserHost = new BrowserHost(10);
				for (int i = 0; i < 10; i++)
				{
					UiElementNode.browserTab = UiElementNode.FindBrowserTab(selector);
					if (UiElementNode.browserTab != null)
					{
						int msToWait = 10000;
						UiElementNode.browserHost.WaitTabCreated(UiElementNode.browserTab.TabId, msToWait);
						UiElementNode.ForegroundWindowTitle = UiElementNode.ResolveTitle(UiElementNode.browserTab.TabId);
						result = JsonHelper.ToObject<List<List<string>>>(UiElementNode.browserTab.QueryCollectionData(JsonHelper.ToJsonNoneFormating(selector), JsonHelper.ToJsonNoneFormating(selectorData)));
						return result;
					}
					Thread.Sleep(100);
					NLogger.Default.Info(", Timeout No.:");
				}
				return result;
			}
			catch (Exception ex)
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound, ex);
			}
		}

		private static BrowserTab FindBrowserTab(List<SelectorProps> selector)
		{
			BrowserTab tab = null;
			// The first selector level's title and url props, with their patterns, narrow the
			// tab search. If that finds nothing, any tab is accepted.
			if (selector.Count > 0 && selector[0].Props != null && selector[0].Props.Count > 0)
			{
				// Find returns the first prop with that name. When the prop is missing, the
				// null-conditional operators pass null for both its value and its pattern.
				Props nameProp = selector[0]?.Props.Find((Props m) => m.Name == "title");
				Props idProp = selector[0]?.Props.Find((Props m) => m.Name == "url");
				tab = UiElementNode.browserHost.Acquire(nameProp?.Value, nameProp?.Pattern, idProp?.Value, idProp?.Pattern, false);
			}
			if (tab == null)
			{
				// Empty strings for every filter let Acquire return any tab it has.
				tab = UiElementNode.browserHost.Acquire("", "", "", "", false);
			}
			return tab;
		}

		/// <summary>
		/// Computes the screen rectangle of each element id in the JSON array. It uses the tab left
		/// by an earlier finder, so one must have run. Each output entry is a JSON string holding a
		/// serialized Rectangle, not a nested object. An empty input gives "[]".
		/// </summary>
		public static string GetRectanglesJson(string elementIds)
		{
			JArray jarray = new JArray();
			foreach (JToken jtoken in JArray.Parse(elementIds))
			{
				// Overwrites the shared element id on each pass, so after the loop the last id in
				// the list is the current element for every node.
				UiElementNode.elementId = jtoken.ToString();
				BrowserTab.GetMousePosition(UiElementNode.ForegroundWindowTitle);
				Rectangle region = UiElementNode.browserTab.BuildElementBounding(UiElementNode.elementId);
				jarray.Add(JsonConvert.SerializeObject(region));
			}
			return jarray.ToString();
		}

		/// <summary>
		/// Builds a selector for each element id and swaps its first level for the first level of
		/// baseSelector, so all results share the caller's window and tab level. Each entry gains
		/// the common props and is added as a string. baseSelector must contain at least one level,
		/// or indexing it throws.
		/// </summary>
		public static string MergeViewProps(string elementIds, string baseSelector)
		{
			JArray jarray = new JArray();
			JArray jarray2 = JArray.Parse(elementIds);
			JArray jarray3 = JArray.Parse(baseSelector);
			foreach (JToken jtoken in jarray2)
			{
				JArray jarray4 = JArray.Parse(UiElementNode.browserTab.BuildSelector(jtoken.ToString()));
				// Example: a built selector [tabLevel, div, span] with base [myTab, ...] becomes
				// [myTab, div, span].
				jarray4[0] = jarray3[0];
				string text = ExtractViewData.AddCommonProps(jarray4.ToString(), eGuiType.WebBrowser.ToString());
				jarray.Add(text);
			}
			return jarray.ToString();
		}

		/// <summary>
		/// Takes a locator array whose first level may carry title, url and cssSelector keys. It
		/// returns a JSON array with the built selector text of each matched element. Any failure,
		/// including no match, becomes ElementNotFound without an inner exception. Ten attempts
		/// without a tab return null.
		/// </summary>
		public static string FindChildrenJson(string locator)
		{
			UiElementNode.VerifyEnvironment();
			string result;
			try
			{
				UiElementNode.browserHost = new BrowserHost(10);
				JToken jtoken = (JToken)(object)JsonHelper.JsonDesByNewtonJson(locator);
				string text = string.Empty;
				for (int i = 0; i < 10; i++)
				{
					// Every branch ends in break, so only the first level of the locator is
					// examined, and text holds that level's cssSelector.
					foreach (JToken jtoken2 in jtoken)
					{
						text = jtoken2.Value<string>("cssSelector");
						// Value<string> yields null for a missing key. When both keys are present
						// but either is empty, the loop breaks without assigning the shared tab,
						// so the check below sees whatever tab was set before.
						if (jtoken2.Value<string>("title") != null && jtoken2.Value<string>("url") != null)
						{
							if (string.IsNullOrEmpty(jtoken2.Value<string>("title").ToString()) || string.IsNullOrEmpty(jtoken2.Value<string>("url").ToString()))
							{
								break;
							}
							UiElementNode.browserTab = UiElementNode.browserHost.Acquire(jtoken2.Value<string>("title").ToString(), jtoken2.Value<string>("url").ToString());
							break;
						}
						else
						{
							if (!string.IsNullOrEmpty(jtoken2.Value<string>("title")))
							{
								UiElementNode.browserTab = UiElementNode.browserHost.Acquire(jtoken2.Value<string>("title").ToString(), null);
								break;
							}
							if (!string.IsNullOrEmpty(jtoken2.Value<string>("url")))
							{
								UiElementNode.browserTab = UiElementNode.browserHost.Acquire(null, jtoken2.Value<string>("url").ToString());
								break;
							}
							UiElementNode.browserTab = UiElementNode.browserHost.Acquire(null, null);
							break;
						}
					}
					if (UiElementNode.browserTab != null)
					{
						JArray jarray = new JArray();
						UiElementNode.browserHost.WaitTabCreated(UiElementNode.browserTab.TabId, 1000);
						UiElementNode.ForegroundWindowTitle = UiElementNode.ResolveTitle(UiElementNode.browserTab.TabId);
						JArray jarray2 = new JArray();
						// A cssSelector asks for a single element, trying QuerySelectorOld first and then
						// QueryCssSelector. Without one, all matches are returned.
						if (!string.IsNullOrEmpty(text))
						{
							UiElementNode.elementId = UiElementNode.browserTab.QuerySelectorOld(locator, 0, null);
							if (string.IsNullOrEmpty(UiElementNode.elementId))
							{
								UiElementNode.elementId = UiElementNode.browserTab.QueryCssSelector(locator, 0, null);
							}
							jarray2.Add(UiElementNode.elementId);
						}
						else
						{
							jarray2 = JArray.Parse(UiElementNode.browserTab.QuerySelectorAllOld(locator, -1, null));
						}
						if (jarray2.Count == 0)
						{
							throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
						}
						// Each id is turned into its full selector text, so the result lists
						// selectors rather than raw ids.
						foreach (JToken jtoken3 in jarray2)
						{
							jarray.Add(UiElementNode.browserTab.BuildSelector(jtoken3.ToString()));
						}
						return jarray.ToString();
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info(", Timeout No.:");
					}
				}
				result = null;
			}
			catch (Exception)
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			return result;
		}

		/// <summary>
		/// Finds one element by a selector list and returns a node bound to it. With an anchor, the
		/// anchor-aware QuerySelector overload is used. Every exception inside the try becomes
		/// ElementNotFound without the cause, while ten attempts without a tab return null.
		/// scrollIntoView defaults to true; activate also brings the browser window to the front.
		/// </summary>
		public static IGuiNode FindNode(string selector, string anchor, bool scrollIntoView = true, bool activate = false)
		{
			UiElementNode.VerifyEnvironment();
			IGuiNode result;
			try
			{
				UiElementNode.browserHost = new BrowserHost(10);
				List<SelectorProps> list = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);
				for (int i = 0; i < 10; i++)
				{
					UiElementNode.browserTab = UiElementNode.FindBrowserTab(list);
					if (UiElementNode.browserTab != null)
					{
						UiElementNode.browserHost.WaitTabCreated(UiElementNode.browserTab.TabId, 1000);
						UiElementNode.ForegroundWindowTitle = UiElementNode.ResolveTitle(UiElementNode.browserTab.TabId);
						if (!string.IsNullOrEmpty(anchor))
						{
							UiElementNode.elementId = UiElementNode.browserTab.QuerySelector(selector, anchor, 0, null);
						}
						else
						{
							UiElementNode.elementId = UiElementNode.browserTab.QuerySelector(selector, 0, null);
						}
						// Logs the id at trace level even when it is empty, before the check below
						// throws.
						NLogger.Default.Trace("自动修复元素结果：" + UiElementNode.elementId);
						if (string.IsNullOrEmpty(UiElementNode.elementId))
						{
							throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
						}
						// This stored instance is what GetSubElements, ActivateNode and
						// GetTableData use directly, since they do not rebuild it.
						UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
						if (scrollIntoView)
						{
							UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
						}
						if (activate)
						{
							UiElementNode.browserTab.IsActive();
							// The window is found by exact title: the tab title followed by the
							// fixed suffix. A title that changed since it was resolved will not
							// match.
							UiCommon.ForceShow(NativeMethods.FindWindow(null, UiElementNode.ForegroundWindowTitle + "_ahk_class_FrameWindow"));
						}
						return new UiElementNode(UiElementNode.browserHost, null, null);
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info(", Timeout No.:");
					}
				}
				result = null;
			}
			catch (Exception)
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			return result;
		}

		/// <summary>
		/// Same tab search and activation as FindChildrenJson and FindNode. The difference is on
		/// failure: errors are logged and null is returned instead of ElementNotFound, so callers
		/// must check for null. VerifyEnvironment runs outside the try block and still throws.
		/// </summary>
		public static IGuiNode FindNodeByLocator(string locator, bool scrollIntoView = true, bool activate = false)
		{
			UiElementNode.VerifyEnvironment();
			IGuiNode result;
			try
			{
				UiElementNode.browserHost = new BrowserHost(10);
				JToken jtoken = (JToken)(object)JsonHelper.JsonDesByNewtonJson(locator);
				string text = string.Empty;
				for (int i = 0; i < 10; i++)
				{
					foreach (JToken jtoken2 in jtoken)
					{
						text = jtoken2.Value<string>("cssSelector");
						if (jtoken2.Value<string>("title") != null && jtoken2.Value<string>("url") != null)
						{
							if (string.IsNullOrEmpty(jtoken2.Value<string>("title").ToString()) || string.IsNullOrEmpty(jtoken2.Value<string>("url").ToString()))
							{
								break;
							}
							UiElementNode.browserTab = UiElementNode.browserHost.Acquire(jtoken2.Value<string>("title").ToString(), jtoken2.Value<string>("url").ToString());
							break;
						}
						else
						{
							if (!string.IsNullOrEmpty(jtoken2.Value<string>("title")))
							{
								UiElementNode.browserTab = UiElementNode.browserHost.Acquire(jtoken2.Value<string>("title").ToString(), null);
								break;
							}
							if (!string.IsNullOrEmpty(jtoken2.Value<string>("url")))
							{
								UiElementNode.browserTab = UiElementNode.browserHost.Acquire(null, jtoken2.Value<string>("url").ToString());
								break;
							}
							UiElementNode.browserTab = UiElementNode.browserHost.Acquire(null, null);
							break;
						}
					}
					if (UiElementNode.browserTab != null)
					{
						UiElementNode.browserHost.WaitTabCreated(UiElementNode.browserTab.TabId, 1000);
						UiElementNode.ForegroundWindowTitle = UiElementNode.ResolveTitle(UiElementNode.browserTab.TabId);
						// The order of the two lookups depends on cssSelector: an empty value tries
						// QuerySelectorOld first, and any other value tries QueryCssSelector first.
						if (string.IsNullOrEmpty(text))
						{
							UiElementNode.elementId = UiElementNode.browserTab.QuerySelectorOld(locator, 0, null);
							if (string.IsNullOrEmpty(UiElementNode.elementId))
							{
								UiElementNode.elementId = UiElementNode.browserTab.QueryCssSelector(locator, 0, null);
							}
						}
						else
						{
							UiElementNode.elementId = UiElementNode.browserTab.QueryCssSelector(locator, 0, null);
							if (string.IsNullOrEmpty(UiElementNode.elementId))
							{
								UiElementNode.elementId = UiElementNode.browserTab.QuerySelectorOld(locator, 0, null);
							}
						}
						if (string.IsNullOrEmpty(UiElementNode.elementId))
						{
							throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
						}
						UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
						if (scrollIntoView)
						{
							UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
						}
						if (activate)
						{
							UiElementNode.browserTab.IsActive();
							// Activation refreshes the title from the host's active tab id rather
							// than from the tab found above, then looks the window up by that
							// title plus the suffix.
							UiElementNode.ForegroundWindowTitle = UiElementNode.browserHost.GetTitle(UiElementNode.browserHost.ActiveTabID());
							UiCommon.ForceShow(NativeMethods.FindWindow(null, UiElementNode.ForegroundWindowTitle + "_ahk_class_FrameWindow"));
						}
						return new UiElementNode(UiElementNode.browserHost, null, null);
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info(", Timeout No.:");
					}
				}
				result = null;
			}
			catch (Exception ex)
			{
				NLogger.Default.Error("Element Finder Error:" + Environment.NewLine + ex);
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Returns the shared element id, so every instance reports the same value.
		/// </summary>
		public string UserDefinedID
		{
			get
			{
				return UiElementNode.elementId;
			}
		}

		public string Idx
		{
			get
			{
				return "0";
			}
		}

		public string AutomationId
		{
			get
			{
				return "";
			}
		}

		public string ClassName
		{
			get
			{
				return "Browser";
			}
		}

		/// <summary>
		/// Takes the text after the last '/' in the element id. For example, an id ending in
		/// "/html/body/DIV" yields "DIV", and an id with no slash yields the whole id.
		/// </summary>
		public string ControlType
		{
			get
			{
				string result;
				if (!string.IsNullOrEmpty(UiElementNode.elementId))
				{
					string[] array = UiElementNode.elementId.Split(new char[]
					{
						'/'
					});
					if (array.Length != 0)
					{
						result = array[array.Length - 1];
					}
					else
					{
						result = "";
					}
				}
				else
				{
					result = "";
				}
				return result;
			}
		}

		/// <summary>
		/// Builds fresh operations and asks for the attribute with an empty name. The value
		/// returned is whatever ElementOperations gives for that name.
		/// </summary>
		public string Name
		{
			get
			{
				if (string.IsNullOrEmpty(UiElementNode.elementId))
				{
					throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
				}
				UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
				return UiElementNode.elementOperations.GetAttribute("");
			}
		}

		public string Role
		{
			get
			{
				return "";
			}
		}

		public string Description
		{
			get
			{
				return "";
			}
		}

		public string ProcessFullPath
		{
			get
			{
				// Runs the lookup only when the field is null. Any failure, including a missing
				// automation element, stores an empty string, so later reads do not retry.
				if (this.processFullPath == null)
				{
					try
					{
						string fullPath = UiCommon.GetProcessFullPath(this.automationElement.Properties.ProcessId.Value);
						this.processFullPath = fullPath;
					}
					catch (Exception)
					{
						this.processFullPath = string.Empty;
					}
				}
				return this.processFullPath;
			}
		}

		public string ProcessName
		{
			get
			{
				// Same lazy pattern as ProcessFullPath: a failure stores an empty string that is
				// then returned on every read.
				if (this.processName == null)
				{
					try
					{
						string name = UiCommon.GetProcessName(this.automationElement.Properties.ProcessId.Value);
						this.processName = name;
					}
					catch (Exception)
					{
						this.processName = string.Empty;
					}
				}
				return this.processName;
			}
		}

		/// <summary>
		/// Builds the selector once per instance and caches it. Common props, the main module path
		/// and a CSS selector are added on every read.
		/// </summary>
		public string NodeSelector
		{
			get
			{
				if (string.IsNullOrEmpty(this.nodeSelector))
				{
					if (string.IsNullOrEmpty(UiElementNode.SelectorOverride))
					{
						this.nodeSelector = UiElementNode.browserTab.BuildSelector(UiElementNode.elementId);
					}
					else
					{
						this.nodeSelector = UiElementNode.browserTab.BuildSelector(UiElementNode.elementId);
						try
						{
							if (string.IsNullOrEmpty(UiElementNode.SelectorOverride))
							{
								throw new AutomationErrorException((eErrorMessageType)121);
							}
							this.nodeSelector = UiElementNode.browserTab.BuildSimilarSelector(UiElementNode.SelectorOverride, this.nodeSelector, UiElementNode.elementId);
						}
						catch (AutomationErrorException ex)
						{
							this.nodeSelector = UiElementNode.SelectorOverride;
							UiElementNode.SelectorOverride = null;
							throw ex;
						}
					}
					// Clearing here makes the override one-shot: the next picked node builds its
					// plain selector unless TryGetNode sets a new one.
					UiElementNode.SelectorOverride = null;
				}
				string extraInfo = null;
				// Reads the process id from automationElement, so only nodes built with an element
				// supply it.
				string mainModuleFilepath = this.automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(this.automationElement.Properties.ProcessId.Value, out extraInfo);
				// The CSS selector is rebuilt on every read rather than cached.
				string text = UiElementNode.browserTab.BuildCssSelector(UiElementNode.elementId);
				return ExtractViewData.AddCommonProps(this.nodeSelector, eGuiType.WebBrowser, mainModuleFilepath, null, text, null, extraInfo);
			}
		}

		/// <summary>
		/// A browser element has no native handle of its own here, so zero is reported.
		/// </summary>
		public IntPtr WindowHandle
		{
			get
			{
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns a fresh node over the same static state, so it acts on the same current element
		/// as this one.
		/// </summary>
		public IGuiNode Parent
		{
			get
			{
				return new UiElementNode(UiElementNode.browserHost, null, null);
			}
		}

		public IGuiNode AutomationElementParent
		{
			get
			{
				return new UiElementNode(UiElementNode.browserHost, null, null);
			}
		}

		/// <summary>
		/// Returns the last stored region without recomputing it; TryGetNode and GetRegion update
		/// it.
		/// </summary>
		public Rectangle BoundingRectangle
		{
			get
			{
				return UiElementNode.elementRegion;
			}
		}

		/// <summary>
		/// Child enumeration is not provided: null, not an empty list, is returned.
		/// </summary>
		public List<IGuiNode> Children
		{
			get
			{
				return null;
			}
		}

		public bool IsTopLevelWindow
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Uses the active tab of a new host created with a larger argument than the finders use.
		/// When the tab reports no script executor, it injects the code loaded from the provider
		/// built with selectorText. It then runs StartConfig with the request and closes the host
		/// instance before returning its result.
		/// </summary>
		public static string CaptureSelectorText(string selectorText, string request, string extra)
		{
			UiElementNode.VerifyEnvironment();
			UiElementNode.browserHost = new BrowserHost(10000);
			UiElementNode.browserTab = BrowserHost.ActiveTab;
			UiElementNode.browserTab.IsActive();
			// Injection happens only when IsExecutorJavaScript reports false, so a tab that
			// already has the executor is left as it is.
			if (!UiElementNode.browserTab.IsExecutorJavaScript())
			{
				EdgeExtensionProvider selectorBuilder = new EdgeExtensionProvider(selectorText);
				string builtSelector = selectorBuilder.LoadInjectCode();
				UiElementNode.browserTab.InJectScript(builtSelector);
			}
			string result = UiElementNode.browserTab.StartConfig(request);
			BrowserHost.CloseInstance();
			return result;
		}

		/// <summary>
		/// Reads a value through StartCapture on the active tab, then closes the host instance. No
		/// element id is needed.
		/// </summary>
		public static string ReadValueOf(string key)
		{
			UiElementNode.VerifyEnvironment();
			UiElementNode.browserHost = new BrowserHost(10000);
			UiElementNode.browserTab = BrowserHost.ActiveTab;
			string result = UiElementNode.browserTab.StartCapture(key);
			BrowserHost.CloseInstance();
			return result;
		}

		/// <summary>
		/// Runs a caller-supplied script function against the current element. The script is first
		/// stored on window under a name that includes the current time in milliseconds, and after
		/// 100 ms that function is called with the arguments. The script must be a function
		/// expression for the call to work. The result is whatever Executejs returns for the call.
		/// </summary>
		public static string SendElementValue(string script, string args)
		{
			if (UiElementNode.browserTab != null)
			{
				if (string.IsNullOrEmpty(UiElementNode.elementId))
				{
					throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
				}
				ElementOperations child = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
				// DateTime.Now is local time, so the number is local milliseconds since 1970. Two
				// calls in the same millisecond reuse the name, and the later assignment replaces
				// the earlier function.
				TimeSpan timeSpan = DateTime.Now - new DateTime(1970, 1, 1);
				long num = Convert.ToInt64(timeSpan.TotalMilliseconds);
				string assignScript = string.Format("window._rpa_callback_function_{0}={1};", num, script);
				child.Executejs(assignScript);
				Thread.Sleep(100);
				// An empty argument string or the literal text null calls the function with no
				// arguments.
				if (string.IsNullOrEmpty(args) || args == "null")
				{
					return child.Executejs(string.Format(string.Format("_rpa_callback_function_{0}();", num)));
				}
				JArray jarray = null;
				// Non-array argument text is reported as ExtensionScriptError. At this point the
				// function is already assigned on window.
				try
				{
					jarray = JArray.Parse(args);
				}
				catch (Exception)
				{
					throw new AutomationErrorException(eErrorMessageType.ExtensionScriptError);
				}
				int num2 = jarray.Count;
				string text = string.Empty;
				foreach (JToken jtoken in jarray)
				{
					// Each element becomes a script literal. For example, ["a",2,1.5,true] turns
					// into "a",2,1.5,true, with strings keeping their JSON quotes. Objects, arrays
					// and null raise ExtensionScriptError.
					switch (jtoken.Type)
					{
					case JTokenType.String:
						text += jtoken.ToString(Formatting.None);
						break;
					case JTokenType.Integer:
						text += Convert.ToInt32(jtoken).ToString();
						break;
					case JTokenType.Float:
						// Invariant culture keeps a dot as the decimal separator, so 1.5 is
						// written as 1.5 and never as 1,5 under other cultures.
						text += Convert.ToDouble(jtoken).ToString(CultureInfo.InvariantCulture);
						break;
					case JTokenType.Boolean:
						// bool.ToString gives True or False; lowering it produces the script
						// literals true and false.
						text += Convert.ToBoolean(jtoken).ToString().ToLowerInvariant();
						break;
					default:
						throw new AutomationErrorException(eErrorMessageType.ExtensionScriptError);
					}
					// Counts the items still to come, so commas go only between items and never
					// after the last one.
					num2--;
					if (num2 > 0)
					{
						text += ",";
					}
				}
				StringBuilder stringBuilder = new StringBuilder(256);
				stringBuilder.Append(string.Format("_rpa_callback_function_{0}({1});", num, text));
				return child.Executejs(stringBuilder.ToString());
			}
			// The tab check comes before the element check, so with no tab the error is
			// CurrentActiveTabNotFound even when no element id is set.
			throw new AutomationErrorException(eErrorMessageType.CurrentActiveTabNotFound);
		}

		/// <summary>
		/// Uses the rectangle that BrowserTab.GetMousePosition returns for the title as the capture
		/// area and saves it to path.
		/// </summary>
		public static void CaptureToFile(string title, string path = "")
		{
			UiElementNode.SaveScreenshot(BrowserTab.GetMousePosition(title), path);
		}

		/// <summary>
		/// Checks no element id itself; MoveCursorToAnchor calls GetRegion, which throws
		/// ElementNotFound when none is set.
		/// </summary>
		public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
			Mouse.Click(MouseButton.Middle);
		}

		public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
			Mouse.DoubleClick(MouseButton.Middle);
		}

		/// <summary>
		/// Moves the real cursor relative to the element's screen rectangle. 0 is the centre, 1
		/// top-left, 2 top-right, 3 bottom-left, 4 bottom-right and 5 a random point, with offsets
		/// added in every case but 5. Any other value leaves the cursor where it is. Example:
		/// region (100, 50, 200, 40) with anchor 2 and offsets 5, 5 moves to (305, 55).
		/// </summary>
		public void MoveCursorToAnchor(int anchor, int offsetX = 0, int offsetY = 0)
		{
			// The region is computed even for anchors that do not use it, so a missing element
			// always throws here first.
			Rectangle region = this.GetRegion(3);
			if (anchor == 0)
			{
				// GetClickablePoint computes the region again, so anchor 0 queries the bounding
				// box twice.
				Point clickablePoint = this.GetClickablePoint();
				Mouse.Position = new Point(clickablePoint.X + offsetX, clickablePoint.Y + offsetY);
			}
			else
			{
				if (anchor == 1)
				{
					Mouse.Position = new Point(region.X + offsetX, region.Y + offsetY);
				}
				else
				{
					if (anchor == 2)
					{
						Mouse.Position = new Point(region.X + region.Width + offsetX, region.Y + offsetY);
					}
					else
					{
						if (anchor == 3)
						{
							Mouse.Position = new Point(region.X + offsetX, region.Y + region.Height + offsetY);
						}
						else
						{
							if (anchor == 4)
							{
								Mouse.Position = new Point(region.X + region.Width + offsetX, region.Y + region.Height + offsetY);
							}
							else
							{
								if (anchor == 5)
								{
									// The offsets are ignored for the random anchor.
									Mouse.Position = region.GetRandomPoint();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the operations stored by the last finder or element call instead of building new
		/// ones, so it targets whatever element those were built for.
		/// </summary>
		public string GetSubElements()
		{
			UiElementNode.VerifyEnvironment();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			return UiElementNode.elementOperations.GetChild();
		}

		/// <summary>
		/// Like GetSubElements, it reuses the stored operations and only scrolls the element into
		/// view.
		/// </summary>
		public static void ActivateNode()
		{
			UiElementNode.VerifyEnvironment();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
		}

		/// <summary>
		/// Copies the screen area into a bitmap of the same size and saves it. Save picks the
		/// encoder from the image's own format, not the file extension, and an in-memory bitmap
		/// falls back to PNG. A zero width or height, or a bad path, makes the bitmap or the save
		/// throw, and the error is reported as ScreenShootExceptionOccurred with the cause.
		/// </summary>
		public static void SaveScreenshot(Rectangle region, string path)
		{
			try
			{
				using (Bitmap bitmap = new Bitmap(region.Width, region.Height))
				{
					using (Graphics graphics = Graphics.FromImage(bitmap))
					{
						graphics.CopyFromScreen(region.X, region.Y, 0, 0, region.Size);
					}
					bitmap.Save(path);
				}
			}
			catch (Exception ex)
			{
				throw new AutomationErrorException(eErrorMessageType.ScreenShootExceptionOccurred, ex);
			}
		}

		/// <summary>
		/// Searches all descendants, not only direct children, and returns the first element whose
		/// name and class both match exactly, or null.
		/// </summary>
		public static AutomationElement FindChildByNameAndClass(AutomationElement parent, string name, string className)
		{
			AndCondition andCondition = new AndCondition(new List<ConditionBase>
			{
				new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, name),
				new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.ClassName, className)
			});
			return parent.FindAll(TreeScope.Descendants, andCondition).FirstOrDefault<AutomationElement>();
		}

		/// <summary>
		/// Clicks the centre of a named descendant inside the browser frame window, found by the
		/// foreground title plus the fixed suffix. When no such top-level window exists, it returns
		/// true without clicking. It returns false when the descendant is missing or anything
		/// throws, and logs the exception at trace level.
		/// </summary>
		private static bool ClickFrameWindow()
		{
			try
			{
				IntPtr intPtr = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, UiElementNode.ForegroundWindowTitle + "_ahk_class_FrameWindow");
				if (intPtr != IntPtr.Zero)
				{
					Thread.Sleep(200);
					AutomationElement window = UiCommon.UIAAutomation.FromHandle(intPtr);
					ConditionBase condition = new AndCondition(new List<ConditionBase>
					{
						new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name, "ahk_class FrameWindow")
					});
					AutomationElement automationElement = window.FindAll(TreeScope.Descendants, condition).FirstOrDefault<AutomationElement>();
					if (automationElement == null)
					{
						return false;
					}
					Rectangle boundingRectangle = automationElement.BoundingRectangle;
					// Centre by integer division: a rectangle (10, 20, 100, 50) is clicked at (60,
					// 45).
					Mouse.LeftClick(new Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
				}
				return true;
			}
			catch (Exception arg)
			{
				NLogger.Default.Trace("查找目标前先判断无法继续，执行其他分支", arg);
				return false;
			}
		}

		/// <summary>
		/// Polls up to four times. The sleep comes before each check, so even an already open
		/// window takes at least one second, and a missing one takes about four.
		/// </summary>
		private static bool WaitForWindow(string title)
		{
			for (int i = 0; i < 4; i++)
			{
				Thread.Sleep(1000);
				if (NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, title) != IntPtr.Zero)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// After a short pause, clicks the centre of the named button in the window found by its
		/// exact title. Nothing happens when that window is not open.
		/// </summary>
		private static void ClickExtractSaveButton()
		{
			Thread.Sleep(200);
			IntPtr intPtr = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "提取保存页面");
			if (intPtr != IntPtr.Zero)
			{
				AutomationElement window = UiCommon.UIAAutomation.FromHandle(intPtr);
				AutomationElement automationElement = UiElementNode.FindChildByNameAndClass(window, "保存按钮", "Button");
				Rectangle boundingRectangle = automationElement.BoundingRectangle;
				Mouse.LeftClick(new Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
			}
		}

		/// <summary>
		/// Fills the save dialog found by title with folder plus file name and presses its save
		/// button. When the dialog is absent it returns true without doing anything. fileName is by
		/// reference: when empty, it takes the name already shown in the dialog. Example: folder
		/// C:\out, empty fileName, dialog showing a.pdf sets fileName to a.pdf and the field to
		/// C:\out\a.pdf. Any exception is logged at trace level and yields false.
		/// </summary>
		private static bool FillDownloadDialog(string folder, ref string fileName)
		{
			bool result;
			try
			{
				Thread.Sleep(1000);
				IntPtr intPtr = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "下载");
				if (intPtr != IntPtr.Zero)
				{
					Thread.Sleep(200);
					AutomationElement automationElement = UiCommon.UIAAutomation.FromHandle(intPtr);
					AutomationElement automationElement2 = UiElementNode.FindChildByNameAndClass(automationElement, "文件名:", "ComboBox");
					if (string.IsNullOrEmpty(fileName))
					{
						fileName = automationElement2.AsComboBox().EditableText;
					}
					automationElement2.AsComboBox().EditableText = Path.Combine(folder, fileName);
					Thread.Sleep(200);
					AutomationElement automationElement3 = UiElementNode.FindChildByNameAndClass(automationElement, "保存(S)", "Button");
					Rectangle boundingRectangle = automationElement3.BoundingRectangle;
					Mouse.LeftClick(new Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
					// The same save button point is clicked a second time, after 200 ms, unless
					// the field now reads exactly the folder.
					if (automationElement2.AsComboBox().EditableText != folder)
					{
						Thread.Sleep(200);
						Mouse.LeftClick(new Point(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2));
					}
				}
				result = true;
			}
			catch (Exception ex)
			{
				NLogger.Default.Trace(ex);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Clicks the current element with the real mouse, waits for the browser to report a
		/// download, then works out the saved path. If a save dialog appears, it is filled and the
		/// folder plus file name are returned. Otherwise the method searches the download record
		/// until the file exists and copies it to the target when the paths differ. Timeouts raise
		/// DownloadTimeout, and search or copy errors raise DownloadFailure.
		/// </summary>
		public static string WaitForDownloadedFile(string folder = "", string fileName = "", int timeout = 10000)
		{
			UiElementNode.browserTab.IsActive();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			// Scrolling first keeps the element inside the viewport, so the computed screen
			// rectangle points at visible pixels when the mouse clicks.
			UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
			BrowserTab.GetMousePosition(UiElementNode.ForegroundWindowTitle);
			Rectangle rectangle = UiElementNode.browserTab.BuildElementBounding(UiElementNode.elementId);
			Mouse.LeftClick(new Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2));
			JToken jtoken = null;
			JArray jarray = null;
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// Errors from Downloading are logged and retried. The timeout is checked after each
			// 100 ms sleep, so with the default 10000 it throws on the first pass after 10 s.
			do
			{
				Thread.Sleep(100);
				if (stopwatch.ElapsedMilliseconds > timeout)
				{
					stopwatch.Stop();
					throw new AutomationErrorException(eErrorMessageType.DownloadTimeout);
				}
				try
				{
					jtoken = UiElementNode.browserTab.Downloading();
					jarray = JArray.Parse(jtoken.ToString());
				}
				catch (Exception ex)
				{
					NLogger.Default.Trace("downloading! " + ex.Message);
				}
			}
			while (jarray == null || jarray.Count == 0);
			stopwatch.Stop();
			string result = string.Empty;
			// Without a file name, the name of the first reported download is kept and placed in
			// folder. For example, folder D:\dl and filename C:\tmp\r.csv give D:\dl\r.csv.
			if (string.IsNullOrEmpty(fileName))
			{
				result = Path.Combine(folder, Path.GetFileName(jtoken[0].Value<string>("filename")));
			}
			else
			{
				result = Path.Combine(folder, fileName);
			}
			if (UiElementNode.WaitForWindow("下载"))
			{
				// A failed fill is retried once after 200 ms.
				if (!UiElementNode.FillDownloadDialog(folder, ref fileName))
				{
					Thread.Sleep(200);
					UiElementNode.FillDownloadDialog(folder, ref fileName);
				}
				if (UiElementNode.WaitForWindow("提取保存页面"))
				{
					UiElementNode.ClickExtractSaveButton();
					// Collapses doubled backslashes. For example, C:\out\\a.pdf comes back as
					// C:\out\a.pdf.
					return Path.Combine(folder, fileName).Replace("\\\\", "\\");
				}
				return Path.Combine(folder, fileName).Replace("\\\\", "\\");
			}
			else
			{
				if (jtoken[0] == null)
				{
					throw new AutomationErrorException(eErrorMessageType.DownloadFailure);
				}
				Stopwatch stopwatch2 = new Stopwatch();
				stopwatch2.Start();
				try
				{
					// There is no pause between passes, so DownLoadSearch is queried repeatedly
					// until a match exists on disk or the timeout passes. An id that does not
					// parse is sent as 0.
					while (stopwatch2.ElapsedMilliseconds <= timeout)
					{
						int num = 0;
						int.TryParse(jtoken[0].Value<string>("id"), out num);
						foreach (JToken jtoken2 in UiElementNode.browserTab.DownLoadSearch(num))
						{
							// Ids are compared as strings, and ClickFrameWindow runs for each
							// matching record before the file is checked on disk.
							if (jtoken[0].Value<string>("id") == jtoken2.Value<string>("id").ToString() && result != null)
							{
								UiElementNode.ClickFrameWindow();
								if (File.Exists(jtoken2.Value<string>("filename").ToString()))
								{
									if (result != jtoken2.Value<string>("filename").ToString())
									{
										// The copy overwrites an existing file at result, and it
										// is skipped when the download already sits at exactly
										// that path.
										File.Copy(jtoken2.Value<string>("filename").ToString(), result, true);
									}
									stopwatch2.Stop();
									return result.Replace("\\\\", "\\");
								}
							}
						}
					}
					stopwatch2.Stop();
				}
				catch (Exception ex2)
				{
					throw new AutomationErrorException(eErrorMessageType.DownloadFailure, ex2);
				}
				throw new AutomationErrorException(eErrorMessageType.DownloadTimeout);
			}
		}

		/// <summary>
		/// Starts a download of url in the active tab and polls its record until the reported file
		/// exists, then copies it to targetPath, overwriting any file there, and returns the
		/// download id. A timeout raises DownloadTimeout inside the try block, and the catch
		/// rewraps it as DownloadFailure with the timeout as the cause. Errors that are not
		/// AutomationErrorException, such as a copy to an empty targetPath, pass through unwrapped.
		/// </summary>
		public static string CopyDownloadedFile(string url, string targetPath = "", int timeout = 10000)
		{
			UiElementNode.VerifyEnvironment();
			UiElementNode.browserHost = new BrowserHost(10);
			UiElementNode.browserTab = BrowserHost.ActiveTab;
			string downloadId = UiElementNode.browserTab.DownLoadUrl(url);
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			try
			{
				while (stopwatch.ElapsedMilliseconds <= timeout)
				{
					int num = 0;
					int.TryParse(downloadId, out num);
					foreach (JToken jtoken in UiElementNode.browserTab.DownLoadSearch(num))
					{
						// Only records whose id matches the download started here and that carry a
						// filename are considered.
						if (downloadId == jtoken.Value<string>("id").ToString() && jtoken.Value<string>("filename") != null)
						{
							if (File.Exists(jtoken.Value<string>("filename").ToString()))
							{
								File.Copy(jtoken.Value<string>("filename").ToString(), targetPath, true);
								stopwatch.Stop();
								return jtoken.Value<string>("id");
							}
						}
					}
				}
				throw new AutomationErrorException(eErrorMessageType.DownloadTimeout);
			}
			catch (AutomationErrorException ex)
			{
				throw new AutomationErrorException(eErrorMessageType.DownloadFailure, ex);
			}
		}

		/// <summary>
		/// Creates a fresh host each call, replacing the shared one, and returns the URL it reports
		/// for the tab id.
		/// </summary>
		public static string GetStringById(int id)
		{
			UiElementNode.VerifyEnvironment();
			UiElementNode.browserHost = new BrowserHost(10);
			string result;
			if (UiElementNode.browserHost != null)
			{
				result = UiElementNode.browserHost.GetUrl(id);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Unlike the finders, reuses the shared host when one exists and creates one only when
		/// none does. It then returns the host's title for the tab id.
		/// </summary>
		public static string ResolveTitle(int tabId)
		{
			if (UiElementNode.browserHost == null)
			{
				UiElementNode.browserHost = new BrowserHost(10);
			}
			string result;
			if (UiElementNode.browserHost != null)
			{
				result = UiElementNode.browserHost.GetTitle(tabId);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// With currentUserOnly, each process is kept only when its owner's user name equals
		/// Environment.UserName. Domains are not compared, and one WMI query runs per process.
		/// </summary>
		public static Process[] GetProcessesByName(string name, bool currentUserOnly)
		{
			Process[] result;
			if (!currentUserOnly)
			{
				result = Process.GetProcessesByName(name);
			}
			else
			{
				result = (from m in Process.GetProcessesByName(name)
				where UiElementNode.GetProcessOwner(m.Id) == Environment.UserName
				select m).ToArray<Process>();
			}
			return result;
		}

		/// <summary>
		/// Queries WMI for the process and calls GetOwner, which fills the two-slot array with user
		/// and domain. A return of 0 means success, and only the user part is returned. When no
		/// process matches, or no call succeeds, the fixed fallback text is returned.
		/// </summary>
		public static string GetProcessOwner(int processId)
		{
			foreach (ManagementObject managementObject in new ManagementObjectSearcher("select * from Win32_Process Where ProcessID = " + processId.ToString()).Get())
			{
				string[] array = new string[]
				{
					string.Empty,
					string.Empty
				};
				object[] args = array;
				if (Convert.ToInt32(managementObject.InvokeMethod("GetOwner", args)) == 0)
				{
					return array[0];
				}
			}
			return "未知的系统帐户";
		}

		/// <summary>
		/// Tree search is not provided for browser nodes: null, not an empty list, is returned, so
		/// callers must check for it.
		/// </summary>
		public List<IGuiNode> FindAll(IGuiNode node = null, int depth = 1, int timeout = 10000)
		{
			return null;
		}

		public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY)
		{
			return null;
		}

		/// <summary>
		/// Moves focus through the page script on the current element; no window is brought
		/// forward.
		/// </summary>
		public void Focus()
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.Focus();
		}

		public IGuiNode GetChildByIdx(int index)
		{
			return null;
		}

		/// <summary>
		/// Centre of the screen rectangle by integer division, recomputed on each call. A region
		/// (100, 50, 201, 41) gives (200, 70).
		/// </summary>
		public Point GetClickablePoint()
		{
			Point result = default(Point);
			Rectangle region = this.GetRegion(3);
			result.X = region.X + region.Width / 2;
			result.Y = region.Y + region.Height / 2;
			return result;
		}

		public string GetElementCheck()
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			return UiElementNode.elementOperations.GetCheckStatus();
		}

		/// <summary>
		/// mode 1 sends one option code to GetSelectOption, and every other mode, including the
		/// default 2, sends the other.
		/// </summary>
		public string GetElementSelect(int mode = 2)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			string b = (mode == 1) ? "4" : "98";
			var jarray = UiElementNode.elementOperations.GetSelectOption(b);
			return jarray.ToString();
		}

		public string GetElementSelectEx(string filter)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			var jarray = UiElementNode.elementOperations.GetSelectOptionEx(filter);
			return jarray.ToString();
		}

		/// <summary>
		/// Recomputes and stores the region: kind 2 relative to the page, kind 3 on screen. kind 1
		/// throws a numeric message type. Any other kind returns the region stored last without
		/// recomputing it. Because the result is stored in the shared field, BoundingRectangle sees
		/// it afterwards.
		/// </summary>
		public Rectangle GetRegion(int kind)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			BrowserTab.GetMousePosition(UiElementNode.ForegroundWindowTitle);
			if (kind == 1)
			{
				throw new AutomationErrorException((eErrorMessageType)997);
			}
			if (kind == 2)
			{
				UiElementNode.elementRegion = UiElementNode.browserTab.BuildRelativeElementBounding(UiElementNode.elementId);
			}
			else
			{
				if (kind == 3)
				{
					UiElementNode.elementRegion = UiElementNode.browserTab.BuildElementBounding(UiElementNode.elementId);
				}
			}
			return UiElementNode.elementRegion;
		}

		public string GetText()
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			return UiElementNode.elementOperations.GetText();
		}

		/// <summary>
		/// Uses the script click only when everything is at its default: operateType 0, no offsets
		/// and cursor anchor 0. Any other setting activates the tab, brings the window forward,
		/// waits 500 ms, then moves the real cursor and left-clicks. Unlike the double and right
		/// clicks, this path does not scroll the element into view first.
		/// </summary>
		public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
			{
				UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
				UiElementNode.elementOperations.Click();
			}
			else
			{
				UiElementNode.browserTab.IsActive();
				this.SetForeground();
				Thread.Sleep(500);
				this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
				Mouse.LeftClick();
			}
		}

		public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			// cursorPos is not part of this test, so a non-zero anchor with zero offsets and
			// operateType 0 still uses the script double click.
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
			{
				UiElementNode.elementOperations.DoubleClick();
			}
			else
			{
				UiElementNode.browserTab.IsActive();
				this.SetForeground();
				UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
				Thread.Sleep(500);
				this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
				Mouse.DoubleClick(MouseButton.Left);
			}
		}

		/// <summary>
		/// Moves the cursor only. No tab activation or window focus happens, so the hover lands
		/// wherever the window currently sits on screen.
		/// </summary>
		public void MouseHover(UiElementHoverParams hoverParams = null)
		{
			if (hoverParams == null)
			{
				hoverParams = new UiElementHoverParams();
			}
			this.MoveCursorToAnchor(hoverParams.cursorPos, hoverParams.offsetX, hoverParams.offsetY);
		}

		public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			// As with the double click, the anchor alone does not force the physical path; only
			// operateType or a non-zero offset does.
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
			{
				UiElementNode.elementOperations.RightClick();
			}
			else
			{
				UiElementNode.browserTab.IsActive();
				this.SetForeground();
				UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
				Thread.Sleep(500);
				this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
				Mouse.RightClick();
			}
		}

		public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.browserTab.IsActive();
			this.SetForeground();
			Thread.Sleep(500);
		}

		/// <summary>
		/// 0 unchecks and every other value checks. The element is focused first.
		/// </summary>
		public void SetElementCheck(int state)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.Focus();
			if (state == 0)
			{
				UiElementNode.elementOperations.SetCheckStatus(false);
			}
			else
			{
				UiElementNode.elementOperations.SetCheckStatus(true);
			}
		}

		/// <summary>
		/// mode 0 treats values as a JSON array of option indexes. Each index must parse as an
		/// integer between 0 and the option count inclusive, so with three options 3 still passes
		/// and 5 raises IndexOutOfRange. Text that is not a number raises OptionIndexNotFound.
		/// Other modes pick options whose text contains any given value.
		/// </summary>
		public void SetElementMultipleSelect(int mode, string values)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.Focus();
			string b = (mode == 1) ? "4" : "98";
			JArray jarray = JArray.Parse(UiElementNode.elementOperations.GetSelectOptions(b).ToString());
			JArray jarray3;
			try
			{
				// Text in values that is not a JSON array is reported as OptionIndexNotFound with
				// the parse error.
				jarray3 = JArray.Parse(values);
			}
			catch (Exception ex)
			{
				throw new AutomationErrorException(eErrorMessageType.OptionIndexNotFound, ex);
			}
			if (mode == 0)
			{
				JArray jarray2 = new JArray();
				for (int i = 0; i < jarray3.Count; i++)
				{
					int num2 = 0;
					if (!int.TryParse(jarray3[i].ToString(), out num2))
					{
						throw new AutomationErrorException(eErrorMessageType.OptionIndexNotFound);
					}
					if (!(jarray.Count >= num2 && num2 >= 0))
					{
						throw new AutomationErrorException(eErrorMessageType.IndexOutOfRange);
					}
					jarray2.Add(num2);
				}
				UiElementNode.elementOperations.SetSelectOptions(jarray2);
			}
			else
			{
				JArray jarray4 = new JArray();
				IEnumerable<JToken> arg = new JArray();
				// Example with options Apple, Banana, Cherry and values an, Ch: option 1 contains
				// an and option 2 contains Ch, so the distinct set {1, 2} has two entries and the
				// search stops, sending [1, 2]. Matching is an ordinal, case-sensitive substring
				// test.
				for (int j = 0; j < jarray.Count; j++)
				{
					for (int k = 0; k < jarray3.Count; k++)
					{
						if (jarray[j].ToString().Contains(jarray3[k].ToString()))
						{
							jarray4.Add(j);
						}
					}
					// The distinct set is recomputed only once at least two indexes have been
					// collected, and the search stops when its size equals the number of values.
					if (jarray4.Count > 1)
					{
						arg = jarray4.Distinct<JToken>();
						if (arg.Count<JToken>() == jarray3.Count)
						{
							break;
						}
					}
				}
				// An empty set, or one whose size differs from the number of values, raises
				// ExtensionScriptError. Otherwise the collected indexes are sent.
				if (arg.Count<JToken>() == 0 || arg.Count<JToken>() != jarray3.Count)
				{
					throw new AutomationErrorException(eErrorMessageType.ExtensionScriptError);
				}
				UiElementNode.elementOperations.SetSelectOptions(jarray4);
			}
		}

		/// <summary>
		/// mode 0 treats value as one option index with the same inclusive range check as the
		/// multiple select. Other modes select the first option whose text contains value, using a
		/// case-sensitive test. With options Red and Dark red, the value red picks index 1. No
		/// match raises ExtensionScriptError.
		/// </summary>
		public void SetElementSelect(int mode, string value)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.Focus();
			string b = (mode == 1) ? "4" : "98";
			JArray jarray = JArray.Parse(UiElementNode.elementOperations.GetSelectOptions(b).ToString());
			if (mode == 0)
			{
				JArray jarray2 = new JArray();
				int i = 0;
				// The loop body runs at most once and only when options exist. With no options,
				// the empty index array is sent without parsing value.
				while (i < jarray.Count)
				{
					int num2 = 0;
					if (!int.TryParse(value, out num2))
					{
						throw new AutomationErrorException(eErrorMessageType.OptionIndexNotFound);
					}
					if (!(jarray.Count >= num2 && num2 >= 0))
					{
						throw new AutomationErrorException(eErrorMessageType.IndexOutOfRange);
					}
					jarray2.Add(num2);
					break;
				}
				UiElementNode.elementOperations.SetSelectOptions(jarray2);
			}
			else
			{
				JArray jarray3 = new JArray();
				for (int j = 0; j < jarray.Count; j++)
				{
					if (jarray[j].ToString().Contains(value))
					{
						jarray3.Add(j);
						UiElementNode.elementOperations.SetSelectOptions(jarray3);
						return;
					}
				}
				if (jarray3.Count == 0)
				{
					throw new AutomationErrorException(eErrorMessageType.ExtensionScriptError);
				}
			}
		}

		/// <summary>
		/// The title comes from the host's active tab, which may not be the tab the element was
		/// found in. The window is then looked up by that title plus the fixed suffix and forced to
		/// the front.
		/// </summary>
		public void SetForeground()
		{
			UiElementNode.ForegroundWindowTitle = UiElementNode.browserHost.GetTitle(UiElementNode.browserHost.ActiveTabID());
			UiCommon.ForceShow(NativeMethods.FindWindow(null, UiElementNode.ForegroundWindowTitle + "_ahk_class_FrameWindow"));
		}

		/// <summary>
		/// The element is focused first and must report itself editable, or ElementIsNotOperateAble
		/// is thrown. With simulate, existing text is cleared with Ctrl+A and Delete, then mode 0
		/// types text and other modes type the old text followed by text. For example, with ab
		/// present, mode 1 and text c, the field is cleared and abc is typed. Without simulate, the
		/// script input runs, overwriting when mode is 0.
		/// </summary>
		public void SetText(string text, int mode, bool simulate)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.Focus();
			if (UiElementNode.elementOperations.IsEditable())
			{
				if (simulate)
				{
					UiElementNode.browserTab.IsActive();
					this.SetForeground();
					UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
					bool overwrite = mode == 0;
					string currentText = UiElementNode.elementOperations.GetText();
					if (!string.IsNullOrEmpty(currentText))
					{
						// Keys are pressed in order and released in reverse, so Ctrl stays held
						// while A and Delete go down.
						Keyboard.Press(VirtualKeyShort.CONTROL);
						Keyboard.Press(VirtualKeyShort.KEY_A);
						Keyboard.Press(VirtualKeyShort.DELETE);
						Keyboard.Release(VirtualKeyShort.DELETE);
						Keyboard.Release(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.CONTROL);
						Thread.Sleep(200);
					}
					if (overwrite)
					{
						KeyboardSimulate.KeyboardSimulateInput(text);
					}
					else
					{
						KeyboardSimulate.KeyboardSimulateInput(currentText + text);
					}
				}
				else
				{
					UiElementNode.elementOperations.Input(text, mode == 0);
				}
			}
			else
			{
				throw new AutomationErrorException(eErrorMessageType.ElementIsNotOperateAble);
			}
		}

		public string GetEnableClick()
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			// The disabled property is inverted, so an element without it set reports True.
			return (!UiElementNode.elementOperations.GetProperty("disabled")).ToString();
		}

		public void SetElementAttribute(string name, string value)
		{
			UiElementNode.VerifyEnvironment();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.SetAttribute(name, value);
		}

		public string GetElementAttribute(string name)
		{
			UiElementNode.VerifyEnvironment();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			return UiElementNode.elementOperations.GetAttribute(name);
		}

		public string FindElementWithPicPath(string path)
		{
			return "";
		}

		public string GetRelativeInfo()
		{
			return "";
		}

		public string FindRelativeElementsInfo(string info, ref JArray elements)
		{
			return "";
		}

		public Bitmap ElementToBitmap()
		{
			return null;
		}

		/// <summary>
		/// Reads table data through the stored operations from the last finder or element call;
		/// options is not sent.
		/// </summary>
		public string GetTableData(string options)
		{
			return UiElementNode.elementOperations.GetTableData();
		}

		public string ClickTableCell(string cell)
		{
			throw new NotSupportedException();
		}

		public void IntoView()
		{
			UiElementNode.VerifyEnvironment();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
		}

		public string GetHtml()
		{
			UiElementNode.VerifyEnvironment();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			return UiElementNode.elementOperations.GetHtml();
		}

		public void MouseRightThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			// The script path sends a right double click followed by a right click, giving three
			// right presses in total.
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
			{
				UiElementNode.elementOperations.RightDoubleClick();
				UiElementNode.elementOperations.RightClick();
			}
			else
			{
				UiElementNode.browserTab.IsActive();
				this.SetForeground();
				UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
				Thread.Sleep(500);
				this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
				Mouse.RightDoubleClick();
				Mouse.RightClick();
			}
		}

		/// <summary>
		/// Like the other middle-button clicks, it relies on MoveCursorToAnchor to throw when no
		/// element is set.
		/// </summary>
		public void MouseConterThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
			Mouse.DoubleClick(MouseButton.Middle);
			Mouse.Click(MouseButton.Middle);
		}

		public void MouseThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			// The script path runs a double click and then a single click, giving a triple click.
			// As in MouseClick, a non-zero cursor anchor also forces the physical path.
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
			{
				UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
				UiElementNode.elementOperations.DoubleClick();
				UiElementNode.elementOperations.Click();
			}
			else
			{
				UiElementNode.browserTab.IsActive();
				this.SetForeground();
				Thread.Sleep(500);
				this.MoveCursorToAnchor(clickParams.cursorPos, offsetX, offsetY);
				Mouse.LeftDoubleClick();
				Mouse.LeftClick();
			}
		}

		/// <summary>
		/// inputType 1 types with the real keyboard, 0 uses the script input, and 2 pastes through
		/// the clipboard. Any other value only focuses the element. For keyboard input, mode 0
		/// clears the field first, and other modes select all and press Right so typing continues
		/// after the existing text. A positive interval types one character at a time, so abc with
		/// 50 ms takes at least 150 ms.
		/// </summary>
		public void SetText(string text, int mode, int inputType, int interval = 0)
		{
			if (string.IsNullOrEmpty(UiElementNode.elementId))
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			UiElementNode.elementOperations = new ElementOperations(UiElementNode.browserTab, UiElementNode.elementId);
			UiElementNode.elementOperations.Focus();
			if (UiElementNode.elementOperations.IsEditable())
			{
				if (inputType == 1)
				{
					UiElementNode.browserTab.IsActive();
					this.SetForeground();
					UiElementNode.elementOperations.ScrollIntoViewIfNeeded();
					if (mode == 0)
					{
						Keyboard.Press(VirtualKeyShort.CONTROL);
						Keyboard.Press(VirtualKeyShort.KEY_A);
						Keyboard.Press(VirtualKeyShort.DELETE);
						Keyboard.Release(VirtualKeyShort.DELETE);
						Keyboard.Release(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.CONTROL);
						Thread.Sleep(200);
					}
					else
					{
						Keyboard.Press(VirtualKeyShort.CONTROL);
						Keyboard.Press(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.CONTROL);
						Thread.Sleep(200);
						Keyboard.Press(VirtualKeyShort.RIGHT);
						Keyboard.Release(VirtualKeyShort.RIGHT);
						Thread.Sleep(200);
					}
					if (interval > 0)
					{
						foreach (string character in this.SplitIntoChars(text))
						{
							KeyboardSimulate.KeyboardSimulateInput(character);
							Thread.Sleep(interval);
						}
					}
					else
					{
						KeyboardSimulate.KeyboardSimulateInput(text);
					}
				}
				else
				{
					if (inputType == 0)
					{
						if (mode == 0)
						{
							UiElementNode.elementOperations.Input(text, true);
						}
						else
						{
							UiElementNode.elementOperations.Input(text, false);
						}
					}
					else
					{
						if (inputType == 2)
						{
							UiCommon.ClipboardPaste(text, mode, "");
						}
					}
				}
			}
			else
			{
				throw new AutomationErrorException(eErrorMessageType.ElementIsNotOperateAble);
			}
		}

		/// <summary>
		/// Splits by UTF-16 code unit, so a character outside the basic plane becomes two separate
		/// halves, each typed on its own.
		/// </summary>
		public List<string> SplitIntoChars(string text)
		{
			List<string> list = new List<string>();
			foreach (char c in text.ToCharArray())
			{
				list.Add(c.ToString());
			}
			return list;
		}

		/// <summary>
		/// Each read asks the host again and overwrites the shared table element id.
		/// TableNodeSelector depends on that id, so IsTable must be read before it.
		/// </summary>
		public bool IsTable
		{
			get
			{
				UiElementNode.isTable = UiElementNode.browserHost.GetIsTableName(UiElementNode.elementId, out UiElementNode.tableElementId);
				return UiElementNode.isTable;
			}
		}

		public string TableNodeSelector
		{
			get
			{
				// Cached per instance after the first read. A later change of the table id does
				// not update this cache, though the CSS selector below is rebuilt each time.
				if (string.IsNullOrEmpty(this.tableNodeSelector))
				{
					this.tableNodeSelector = UiElementNode.browserTab.BuildSelector(UiElementNode.tableElementId);
				}
				string extraInfo = null;
				// A node found by selector alone has no automation element, so no process details.
				string mainModuleFilepath = this.automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(this.automationElement.Properties.ProcessId.Value, out extraInfo);
				string text = UiElementNode.browserTab.BuildCssSelector(UiElementNode.tableElementId);
				return ExtractViewData.AddCommonProps(this.tableNodeSelector, eGuiType.WebBrowser, mainModuleFilepath, null, text, null, extraInfo);
			}
		}

		public List<SelectorProps> MatchNextButtonSelector(ParamDoElementEditorModel model)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Searches the page with the tags-only selector. FindElementJson throws ElementNotFound
		/// when nothing matches. A single match returns the original selector unchanged. Otherwise
		/// each other element's selector, with its first tab level removed, is scored against the
		/// original by SelectBestSelector. The current element is recognised by the shared element
		/// id, which FindElementJson does not change.
		/// </summary>
		public List<SelectorProps> AutoBulidCollectDataSelector(ParamBulidCollectDataSelectorModel model)
		{
			string json = UiElementNode.FindElementJson(JsonHelper.ToJson(model.OnlyContainsTagsSelector), null, null);
			List<string> list = new List<string>();
			JArray jarray = JArray.Parse(json);
			List<SelectorProps> result;
			if (jarray.Count == 1)
			{
				result = model.OriginalSelector;
			}
			else
			{
				foreach (JToken jtoken in jarray)
				{
					if (jtoken.ToString() != this.UserDefinedID)
					{
						JArray jarray2 = JArray.Parse(UiElementNode.browserTab.BuildSelector(jtoken.ToString()));
						jarray2.Remove(jarray2[0]);
						string item = jarray2.ToString(Formatting.None, new JsonConverter[0]);
						list.Add(item);
					}
				}
				result = this.SelectBestSelector(model.OriginalSelector, list);
			}
			return result;
		}

		/// <summary>
		/// Both selectors are cut to the shorter length. For example, lengths 5 and 3 leave three
		/// levels each, and the levels must then agree on Type and Name at every position, or an
		/// empty list is returned.
		/// </summary>
		public List<SelectorProps> CompareBulidCollectDataSelector(ParamBulidCollectDataSelectorModel model)
		{
			List<SelectorProps> list = JsonHelper.ToObject<List<SelectorProps>>(model.OriginalSelector);
			List<SelectorProps> list2 = JsonHelper.ToObject<List<SelectorProps>>(model.CompareOriginalSelector);
			if (list.Count > list2.Count)
			{
				list.RemoveRange(list2.Count, list.Count - list2.Count);
			}
			if (list.Count < list2.Count)
			{
				list2.RemoveRange(list.Count, list2.Count - list.Count);
			}
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Type != list2[i].Type || list[i].Name != list2[i].Name)
				{
					return new List<SelectorProps>();
				}
			}
			return BrowserTab.CompareBulidSimileSelector(list, list2);
		}

		/// <summary>
		/// Scores each candidate against the original using only the style, id and readonly props.
		/// Candidates with a different level count are dropped first. For each candidate, the
		/// number of original props with no equal name and value at each level is recorded. A
		/// candidate with no differences at all is discarded. The chosen one goes to
		/// CompareBulidSimileSelector; with none left, the trimmed original list is returned.
		/// </summary>
		private List<SelectorProps> SelectBestSelector(List<SelectorProps> originalSelector, List<string> candidateSelectors)
		{
			int num = -1;
			List<SelectorProps> list = JsonHelper.ToObject<List<SelectorProps>>(originalSelector);
			List<List<SelectorProps>> list2 = (from m in candidateSelectors
			select JsonHelper.ToObject<List<SelectorProps>>(m)).ToList<List<SelectorProps>>();
			list2.RemoveAll((List<SelectorProps> x) => x.Count<SelectorProps>() != list.Count<SelectorProps>());
			Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>();
			string[] texts = new string[]
			{
				"style",
				"id",
				"readonly"
			};
			for (int i = 0; i < list.Count; i++)
			{
				// Removes every prop except the three names from the parsed list, and that trimmed
				// list is what gets returned when no candidate is chosen.
				list[i].Props.RemoveAll((Props p) => !texts.Contains(p.Name));
				for (int j = 0; j < list2.Count; j++)
				{
					if (!dictionary.ContainsKey(j))
					{
						dictionary[j] = new List<int>();
					}
					int shared = list[i].Props.Count((Props p) => list2[j][i].Props.Any((Props m) => m.Name == p.Name && m.Value == p.Value));
					int differing = list[i].Props.Count - shared;
					dictionary[j].Add(differing);
				}
			}
			// Tuple fields: candidate index, total differences, first differing level, last
			// differing level and level count.
			List<Tuple<int, int, int, int, int>> list3 = (from m in dictionary
			select new Tuple<int, int, int, int, int>(m.Key, m.Value.Sum(), m.Value.FindIndex((int n) => n > 0), m.Value.FindLastIndex((int n) => n > 0), m.Value.Count)).ToList<Tuple<int, int, int, int, int>>();
			list3.RemoveAll((Tuple<int, int, int, int, int> x) => x.Item2 == 0);
			List<SelectorProps> result;
			if (list3.Count<Tuple<int, int, int, int, int>>() == 0)
			{
				result = list;
			}
			else
			{
				// Candidates differing only at their last level are removed, unless every
				// candidate has that shape. Example with three levels: differences [0,1,0] and
				// [0,0,1]; the second differs only at the end and is removed, so the first is
				// chosen.
				if (list3.Count((Tuple<int, int, int, int, int> x) => x.Item3 == x.Item4 && x.Item4 == x.Item5 - 1) < list3.Count<Tuple<int, int, int, int, int>>())
				{
					list3.RemoveAll((Tuple<int, int, int, int, int> m) => m.Item3 == m.Item4 && m.Item4 == m.Item5 - 1);
				}
				int num2 = list3.Min((Tuple<int, int, int, int, int> m) => m.Item2);
				IEnumerable<Tuple<int, int, int, int, int>> enumerable = from m in list3
				where m.Item2 == num2
				select m;
				if (enumerable.Count<Tuple<int, int, int, int, int>>() > 0)
				{
					Tuple<int, int, int, int, int> firstRange = enumerable.OrderBy((Tuple<int, int, int, int, int> m) => m.Item3).First<Tuple<int, int, int, int, int>>();
					Tuple<int, int, int, int, int> lastRange = enumerable.OrderBy((Tuple<int, int, int, int, int> m) => m.Item4).Last<Tuple<int, int, int, int, int>>();
					int num3 = enumerable.Count((Tuple<int, int, int, int, int> m) => m.Item3 == firstRange.Item3);
					int num4 = enumerable.Count((Tuple<int, int, int, int, int> m) => m.Item4 == lastRange.Item4);
					// Among candidates tied on the smallest total, the one with the earliest first
					// difference wins when more candidates share that position than share the
					// latest last difference. Otherwise, ties included, the one with the latest
					// last difference wins.
					if (num3 > num4)
					{
						num = firstRange.Item1;
					}
					else
					{
						num = lastRange.Item1;
					}
				}
				if (num == -1)
				{
					result = list;
				}
				else
				{
					List<SelectorProps> list4 = list2[num];
					result = BrowserTab.CompareBulidSimileSelector(originalSelector, list4);
				}
			}
			return result;
		}

		/// <summary>
		/// Reuses the shared host when one exists and acquires any tab. It returns the first
		/// non-empty selector the tab builds from the candidates, trying them in list order. When a
		/// tab is found but no candidate gives a result, the next attempt starts without a sleep.
		/// After ten attempts null is returned, and any error becomes ElementNotFound.
		/// </summary>
		public string GetNextElementBuildSelector(List<string> candidates)
		{
			string result;
			try
			{
				UiElementNode.browserHost = (UiElementNode.browserHost ?? new BrowserHost(10));
				for (int i = 0; i < 10; i++)
				{
					UiElementNode.browserTab = UiElementNode.browserHost.Acquire("", "", "", "", false);
					if (UiElementNode.browserTab != null)
					{
						// Mutates the caller's list: an empty list gains one empty entry, so a
						// single query still runs.
						if (candidates.Count == 0)
						{
							candidates.Add("");
						}
						foreach (string candidate in candidates)
						{
							string text = UiElementNode.browserTab.GetNextElementBuildSelector(candidate);
							if (!string.IsNullOrEmpty(text))
							{
								return text;
							}
						}
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info(", Timeout No.:");
					}
				}
				result = null;
			}
			catch (Exception)
			{
				throw new AutomationErrorException(eErrorMessageType.ElementNotFound);
			}
			return result;
		}

		/// <summary>
		/// Scrolls the page toward the target offset until it is reached or stops moving. A missing
		/// scrollTop key makes the lookup null and throws, and a non-numeric value fails
		/// Convert.ToInt32. With no tab after ten attempts, the method returns without scrolling.
		/// </summary>
		public static void WaitUntilValueReached(string json)
		{
			JObject jobject = JsonConvert.DeserializeObject<JObject>(json);
			// The value under "scrollTop" is used as the target scroll offset. An empty string means
			// 0.
			int num = (jobject["scrollTop"].ToString() == "") ? 0 : Convert.ToInt32(jobject["scrollTop"].ToString());
			int num2 = -1;
			UiElementNode.browserHost = (UiElementNode.browserHost ?? new BrowserHost(10));
			for (int i = 0; i < 10; i++)
			{
				UiElementNode.browserTab = UiElementNode.browserHost.Acquire("", "", "", "", false);
				if (UiElementNode.browserTab != null)
				{
					for (;;)
					{
						// An unreadable scroll value parses as 0, and fractions are truncated
						// toward zero.
						float num3 = 0f;
						float.TryParse(UiElementNode.browserTab.GetScroll("top"), out num3);
						int num4 = (int)num3;
						// An unchanged position means the page cannot scroll further. Example with
						// target 500: reads of 0 and then 300 each trigger a scroll, and a second
						// read of 300 ends the loop.
						if (num2 == num4)
						{
							return;
						}
						num2 = num4;
						if (num4 >= num)
						{
							return;
						}
						UiElementNode.browserTab.Scroll("top", num);
						Thread.Sleep(200);
					}
				}
				Thread.Sleep(100);
				NLogger.Default.Info(", Timeout No.:");
			}
		}

		/// <summary>
		/// Shared by every node. Most finders replace it with a new host, while ResolveTitle and a
		/// few helpers reuse it.
		/// </summary>
		private static BrowserHost browserHost;

		/// <summary>
		/// Tab of the last finder call. Instance operations assume it is set and do not check for
		/// null.
		/// </summary>
		private static BrowserTab browserTab;

		/// <summary>
		/// Most element calls rebuild it from the current tab and id. GetSubElements, ActivateNode
		/// and GetTableData use it as left.
		/// </summary>
		private static ElementOperations elementOperations;

		/// <summary>
		/// Last computed element rectangle, returned by BoundingRectangle.
		/// </summary>
		private static Rectangle elementRegion = default(Rectangle);

		/// <summary>
		/// TryGetNode stores the window titles found at the picked point here and writes them to
		/// the trace log.
		/// </summary>
		public static string LastWindowTitle = string.Empty;

		public static string PendingTitle = string.Empty;

		/// <summary>
		/// One-shot selector text from TryGetNode, consumed and cleared by the first NodeSelector
		/// build.
		/// </summary>
		internal static string SelectorOverride = string.Empty;

		/// <summary>
		/// Tab title used with the fixed suffix to find the browser window, and passed to
		/// GetMousePosition before screen rectangles are built.
		/// </summary>
		internal static string ForegroundWindowTitle = string.Empty;

		/// <summary>
		/// Identifies the current element for all instances. An empty or null value makes element
		/// operations throw ElementNotFound.
		/// </summary>
		private static string elementId;

		/// <summary>
		/// Written through the out argument when IsTable is read.
		/// </summary>
		private static string tableElementId;

		/// <summary>
		/// The element-taking constructor sets it; the process lookups and the selector properties
		/// read its process id.
		/// </summary>
		internal AutomationElement automationElement;

		private string processFullPath;

		private string processName;

		/// <summary>
		/// Per-instance cache filled by the first NodeSelector read.
		/// </summary>
		private string nodeSelector;

		private static bool isTable = false;

		private string tableNodeSelector;
	}
}
