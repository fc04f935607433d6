/*
 * Wraps an element of a page shown in the Sogou browser as a GUI node for the automation plugin.
 * Static lookup methods (point inspection, selector queries, tab acquisition) open a browser
 * connection, choose a tab and record the found element's ID, and most instance members then read,
 * click, type into, select or download through that recorded element. The connection, tab, element
 * wrapper, element ID, cached bounds, tab title and a pending selector are all static fields, so
 * every SogouNode instance shares them and acts on whatever the latest lookup found. A lookup
 * therefore has to run before the instance members; otherwise those that check the ID throw
 * ElementNotFound. Selectors travel as JSON arrays of SelectorProps whose first entry is searched
 * for title and url props, and element downloads finish by driving the Save As windows through UI
 * Automation and the real mouse.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace CYVARO.RPA.Plugin.Sogou
{
	/// <summary>
	/// Implements several GUI node interfaces at once; members those interfaces require that this
	/// node does not serve return null, empty strings or fixed values.
	/// </summary>
	internal class SogouNode : Selector, IGuiNode_6_1_0, IGuiWebNode, IGuiNode, IGuiNode_MouseExtension, IGuiNode_InputExtension, IGuiNode_GetElementSelectExtension
	{
		/// <summary>
		/// Shared browser connection. Most lookup and download entry points replace it with a new
		/// Sogou(10000), so nodes created earlier see the newest connection through it.
		/// </summary>
		private static Sogou Sogou;

		/// <summary>
		/// Tab of the current element, picked by InitSogouTab or Acquire during lookups or taken
		/// from Sogou.SogouTab by the capture, config and URL download entry points. Instance
		/// members dereference it without a null check.
		/// </summary>
		private static SogouTab SogouTab;

		/// <summary>
		/// Wrapper for the element in userDefinedID. Most members rebuild it from SogouTab and
		/// userDefinedID before use, while GetSubElements, the static ScrollIntoViewIfNeeded and
		/// GetTableData reuse whatever was stored last.
		/// </summary>
		private static SogouElement SogouElement;

		/// <summary>
		/// Screen bounds last computed, set by InspectNode and by GetRegion for types 2 and 3;
		/// BoundingRectangle returns it without recomputing.
		/// </summary>
		private static Rectangle rectangle;

		/// <summary>
		/// ID of the current page element. Empty means nothing has been located, which the element
		/// members reject with ElementNotFound; GetBoundings overwrites it with each ID it walks,
		/// leaving the last one.
		/// </summary>
		private static string userDefinedID;

		/// <summary>
		/// Filled as an out value when IsTable is read; TableNodeSelector builds from it, so
		/// IsTable has to be read first.
		/// </summary>
		private static string table_userDefinedID;

		/// <summary>
		/// Only the first constructor sets this; for nodes made by selector lookups it stays null
		/// and process details come out empty or null.
		/// </summary>
		internal AutomationElement automationElement;

		public string UserDefinedID => userDefinedID;

		public eGuiType GuiType => eGuiType.Sogou;

		/// <summary>
		/// Keeps the automation element on the instance and the browser in the shared static; the
		/// tab and element parameters are not stored, so the shared SogouTab and SogouElement
		/// remain as the preceding lookup left them.
		/// </summary>
		public SogouNode(FlaUI.Core.AutomationElements.AutomationElement automationElement, Sogou Sogou, SogouTab SogouTab, SogouElement SogouElement)
		{
			SogouNode.Sogou = Sogou;
			this.automationElement = automationElement;
		}
		/// <summary>
		/// Builds the node from a serialized selector through the Selector base without touching
		/// the shared static state.
		/// </summary>
		public SogouNode(string json) : base(json, null)
		{
		}
		/// <summary>
		/// Used by selector lookups, where no automation element exists; only the shared browser is
		/// replaced.
		/// </summary>
		public SogouNode(Sogou Sogou, SogouTab SogouTab, SogouElement SogouElement)
		{
			SogouNode.Sogou = Sogou;
		}

		/// <summary>
		/// Title found under the inspected point by InspectNode.
		/// </summary>
		public static string title = string.Empty;

		public static string url = string.Empty;

		/// <summary>
		/// Returns the string WindowsByClassFinder reports for the point; InspectNode stores it in
		/// title.
		/// </summary>
		public static string SogouWindowTitles(Point point)
		{
			return WindowsByClassFinder.WindowTitlesForClass(point);
		}

		/// <summary>
		/// 控件探查
		/// </summary>
		/// <param name="element"></param>
		/// <param name="point"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public static bool InspectNode(FlaUI.Core.AutomationElements.AutomationElement element, Point point, string selector, out IGuiNode node)
		{
			// 暂存
			if (!string.IsNullOrEmpty(selector))
			{
				// A non-empty selector is kept so that the next NodeSelector read can combine it
				// with the selector built for the inspected element; an empty one leaves any
				// earlier saved selector in place.
				_selector = selector;
			}
            // Set before the try so the out parameter is assigned on every return path, the catch
            // included.
            node = null;
			try
			{
				title = SogouWindowTitles(point);
				// Each inspection replaces the shared connection with a fresh one.
				Sogou = new Sogou(10000);
				// An empty ID means inspection returns false with node left null.
				userDefinedID = Sogou.ElementFormPoint(point);
				if (!string.IsNullOrEmpty(userDefinedID))
				{
					// Bounds are fetched once here and cached in rectangle, which
					// BoundingRectangle returns without asking the browser again.
					rectangle = Sogou.GetElementBounding(point, userDefinedID);
					SogouTab = Sogou.SogouTab;
					// getTitle is refreshed because GetRegion, GetBoundings and the window lookups
					// read it later.
					getTitle = Title(SogouTab.TabId);
					// The node itself holds only the automation element; the element data it
					// exposes is the static state just stored.
					node = new SogouNode(element, Sogou, null, null);
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				// Any failure is logged and reported as false instead of propagating.
				NLogger.Default.Error("Sogou Exception:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns a JSON array of every match of the selector (or of the named attribute values
		/// when resultAttrName is given) in the tab chosen from the selector's title and url props.
		/// Up to 10 tab acquisitions are tried, 100 ms apart, and null is returned if none
		/// succeeds. Every exception, including the one for zero matches, reaches the caller as
		/// ElementNotFound wrapping its cause.
		/// </summary>
		public static string GetElementFromSelectorAll(string selector, string cssSelector = null, string resultAttrName = null)
		{
			try
			{
				Sogou = new Sogou(10000);
				// Deserializing before the loop means a malformed selector fails once, straight
				// into the catch, instead of on every retry.
				var jsonObj = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);

				for (var i = 0; i < 10; i++)
				{
					SogouTab = InitSogouTab(jsonObj);
					if (SogouTab != null)
					{
						// Attribute queries give IsLoaded a 10000 timeout, the other queries 1000.
						var timeout = string.IsNullOrEmpty(resultAttrName) ? 1000: 10000;
						Sogou.IsLoaded(SogouTab.TabId, timeout);
						getTitle = Title(SogouTab.TabId);
						var jsonstr = string.Empty;
						// cssSelector takes precedence over resultAttrName; with neither, the
						// plain selector query runs.
						if (!string.IsNullOrEmpty(cssSelector))
						{
							jsonstr = SogouTab.QuerySelectorAll(selector, cssSelector);
						}
						else if (!string.IsNullOrEmpty(resultAttrName))
						{
							jsonstr = SogouTab.QuerySelectorAllAttr(selector, resultAttrName);
						}
						else
						{
							jsonstr = SogouTab.QuerySelectorAll(selector);
						}
						var jArray = JArray.Parse(jsonstr);
						// Zero matches are treated as a failure, so callers get either a non-empty
						// array, null, or an exception, never [].
						if (jArray.Count == 0)
						{
							throw new SogouException(eErrorMessageType.ElementNotFound);
						}
						return jArray.ToString();
					}
					// Reached only when no tab was acquired; the loop then tries again.
					Thread.Sleep(100);
					NLogger.Default.Info("未获取到SogouTab信息");
				}
				return null;
			}
			catch (Exception e)
			{
				throw new SogouException(eErrorMessageType.ElementNotFound, e);
			}
		}
		/// <summary>
		/// Chooses the tab from the title and url props of the selector's first entry, each passed
		/// with its value and pattern; if that entry has no props or Acquire returns nothing,
		/// Acquire is retried with all four arguments empty.
		/// </summary>
		private static SogouTab InitSogouTab(List<SelectorProps> jsonObj)
		{
			SogouTab sgTab = null;
			// jsonObj[0] is indexed directly, so an empty selector list throws here, which the
			// callers' catch blocks turn into ElementNotFound.
			if (jsonObj[0].Props != null && jsonObj[0].Props.Count > 0)
			{
				var titleProp = jsonObj[0]?.Props.Find(p => p.Name == "title");
				var urlProp = jsonObj[0]?.Props.Find(p => p.Name == "url");

				// A missing title or url prop passes null for both its value and its pattern.
				sgTab = Sogou.Acquire(titleProp?.Value, titleProp?.Pattern,
					urlProp?.Value, urlProp?.Pattern);
			}
			if (sgTab == null)
			{
				sgTab = Sogou.Acquire("","", "", "");
			}
			return sgTab;
		}
		/// <summary>
		/// Takes a JSON array of element IDs from a previous query and returns a JSON array of
		/// their screen rectangles, each serialized as a JSON string inside the array. It needs
		/// SogouTab and getTitle from an earlier lookup and leaves userDefinedID set to the last ID
		/// in the list.
		/// </summary>
		public static string GetBoundings(string eleIds)
		{
			var jArray = new JArray();
			foreach (var ele in JArray.Parse(eleIds))
			{
				userDefinedID = ele.ToString();
				// GetMousePosition with the tab title runs before each bounding build, in the same
				// order GetRegion uses.
				var offset = SogouTab.GetMousePosition(getTitle);
				var rect = SogouTab.BuildElementBounding(userDefinedID);
				jArray.Add(JsonConvert.SerializeObject(rect));
			}
			return jArray.ToString();
		}

		/// <summary>
		/// Builds a selector for each element ID in eleIds and returns them as a JSON array of
		/// strings, each with the common Sogou props added.
		/// </summary>
		public static string BuildSelectors(string eleIds, string selector)
		{
			var jArray = new JArray();
			var eleJarr = JArray.Parse(eleIds);
			var selectorJarr = JArray.Parse(selector);
			foreach (var ele in eleJarr)
			{
				var selectorStr = SogouTab.BuildSelector(ele.ToString());
				var jarr = JArray.Parse(selectorStr);
				// The first entry of every built selector is replaced with the caller's first
				// entry, so all results share its window-level props; for example a caller
				// selector [W, ...] and a built selector [X, A, B] give [W, A, B].
				jarr[0] = selectorJarr[0];
				var jstr = jarr.ToString().AddCommonProps(eGuiType.Sogou.ToString());
				jArray.Add(jstr);
			}
			return jArray.ToString();
		}
		/// <summary>
		/// GetElementFromSelectorAll的老方法 
		/// </summary>
		/// <param name="selector"></param>
		/// <returns></returns>
		public static string GetElementFromSelectorAllOld(string selector)
		{
			try
			{
				Sogou = new Sogou(10000);
				JToken jsonArray = JsonHelper.JsonDesByNewtonJson(selector);
				string cssSelector = string.Empty;
				for (var i = 0; i < 10; i++)
				{
					// Every branch breaks, so only the first object decides the tab and supplies
					// cssSelector: both title and url use both, one of them uses that one, neither
					// uses Acquire(null, null). If title and url are both present but either is
					// empty, no Acquire runs and SogouTab keeps the value an earlier call left.
					foreach (JToken json in jsonArray)
					{
						cssSelector = json.Value<string>("cssSelector");

						if (json.Value<string>("title") != null && json.Value<string>("url") != null)
						{
							if (string.IsNullOrEmpty(json.Value<string>("title").ToString()) || string.IsNullOrEmpty(json.Value<string>("url").ToString()))
							{
								break;
							}
							SogouTab = Sogou.Acquire(json.Value<string>("title").ToString(), json.Value<string>("url").ToString());
							break;
						}
						else if (!string.IsNullOrEmpty(json.Value<string>("title")))
						{
							SogouTab = Sogou.Acquire(json.Value<string>("title").ToString(), null);
							break;
						}
						else if (!string.IsNullOrEmpty(json.Value<string>("url")))
						{
							SogouTab = Sogou.Acquire(null, json.Value<string>("url").ToString());
							break;
						}
						else
						{
							SogouTab = Sogou.Acquire(null, null);
							break;
						}
					}
					// SogouTab may be non-null here from an earlier call even when no Acquire ran
					// on this pass.
					if (SogouTab != null)
					{
						JArray jArray = new JArray();
						Sogou.IsLoaded(SogouTab.TabId, 1000);
						getTitle = Title(SogouTab.TabId);
						JArray arr = new JArray();
						// With a cssSelector key, one ID is found by the old selector query with
						// the CSS query as fallback; without it, every match comes from
						// QuerySelectorAllOld.
						if (!string.IsNullOrEmpty(cssSelector))
						{
							userDefinedID = SogouTab.QuerySelectorOld(selector);
							if (string.IsNullOrEmpty(userDefinedID))
							{
								userDefinedID = SogouTab.QueryCssSelector(selector);
							}
							arr.Add(userDefinedID);
						}
						else
						{
							arr = JArray.Parse(SogouTab.QuerySelectorAllOld(selector));
						}
						if (arr.Count == 0)
						{
							throw new SogouException(eErrorMessageType.ElementNotFound);
						}
						// Unlike GetElementFromSelectorAll, this returns a built selector per
						// match rather than the raw match.
						foreach (JToken a in arr)
						{
							jArray.Add(SogouTab.BuildSelector(a.ToString()));
						}
						return jArray.ToString();
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info("未获取到SogouTab信息");
					}
				}
				return null;
			}
			catch (Exception)
			{
				// All failures, including the zero-match case, become ElementNotFound without the
				// inner cause.
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}

		}
		/// <summary>
		/// （以单元素形式查找元素）根据Selector查询页面元素（以DOM元素节点的形式返回）
		/// </summary>
		/// <param name="selector"></param>
		/// <returns>返回元素ID</returns>
		public static IGuiNode GetElementFromSelector(string selector, string cssSelector, bool isMove = true, bool isHighlighting = false)
		{
			try
			{
				// The shared connection is replaced before each lookup, so earlier nodes now use
				// this one too.
				Sogou = new Sogou(10000);

				var jsonObj = JsonConvert.DeserializeObject<List<SelectorProps>>(selector);

				for (var i = 0; i < 10; i++)
				{
					// InitSogouTab is re-run on every attempt, so a tab that appears during the
					// retries is picked up.
					SogouTab = InitSogouTab(jsonObj);
					if (SogouTab != null)
					{
						Sogou.IsLoaded(SogouTab.TabId, 1000);
						getTitle = Title(SogouTab.TabId);

						// With cssSelector the query combines it with the selector; otherwise only
						// the selector is used.
						if (!string.IsNullOrEmpty(cssSelector))
						{
							userDefinedID = SogouTab.QuerySelector(selector, cssSelector);
						}
						else
						{
							userDefinedID = SogouTab.QuerySelector(selector);
						}
						NLogger.Default.Trace("userDefinedID:" + userDefinedID);
						// Throwing inside the try sends the empty result through the catch, so the
						// caller sees ElementNotFound without the inner cause.
						if (string.IsNullOrEmpty(userDefinedID))
						{
							throw new SogouException(eErrorMessageType.ElementNotFound);
						}
						// Stored statically so GetSubElements, ScrollIntoViewIfNeeded and
						// GetTableData can reuse it without rebuilding.
						SogouElement = new SogouElement(SogouTab, userDefinedID);
						if (isMove)
						{
							SogouElement.ScrollIntoViewIfNeeded();
						}
						// Highlighting activates the tab and forces its top-level window to the
						// front, found by exact title made of the tab title plus a fixed suffix.
						if (isHighlighting)
						{
							SogouTab.IsActive();
							var hwnd = NativeMethods.FindWindow(null, getTitle + " - Google Sogou");
							UiCommon.ForceShow(hwnd);
						}
						// The returned node has no automation element; its element is the ID
						// stored above.
						return new SogouNode(Sogou, null, null);
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info("未获取到SogouTab信息");
					}
				}
				// Reached only when no tab was found in 10 attempts.
				return null;
			}
			catch (Exception)
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
		}
		/// <summary>
		/// GetElementFromSelector的老方法 
		/// </summary>
		/// <param name="selector"></param>
		/// <returns>返回元素ID</returns>
		public static IGuiNode GetElementFromSelectorOld(string selector, bool isMove = true, bool isHighlighting = false)
		{
			try
			{
				Sogou = new Sogou(10000);
				JToken jsonArray = JsonHelper.JsonDesByNewtonJson(selector);
				string cssSelector = string.Empty;
				for (var i = 0; i < 10; i++)
				{
					foreach (JToken json in jsonArray)
					{
						cssSelector = json.Value<string>("cssSelector");
						if (json.Value<string>("title") != null && json.Value<string>("url") != null)
						{
							if (string.IsNullOrEmpty(json.Value<string>("title").ToString()) || string.IsNullOrEmpty(json.Value<string>("url").ToString()))
							{
								break;
							}
							SogouTab = Sogou.Acquire(json.Value<string>("title").ToString(), json.Value<string>("url").ToString());
							break;
						}
						else if (!string.IsNullOrEmpty(json.Value<string>("title")))
						{
							SogouTab = Sogou.Acquire(json.Value<string>("title").ToString(), null);
							break;
						}
						else if (!string.IsNullOrEmpty(json.Value<string>("url")))
						{
							SogouTab = Sogou.Acquire(null, json.Value<string>("url").ToString());
							break;
						}
						else
						{
							SogouTab = Sogou.Acquire(null, null);
							break;
						}
					}
					if (SogouTab != null)
					{
						Sogou.IsLoaded(SogouTab.TabId, 1000);
						getTitle = Title(SogouTab.TabId);
						// Query order depends on cssSelector: without it the old selector query
						// runs first and the CSS query is the fallback, with it the order is
						// reversed.
						if (string.IsNullOrEmpty(cssSelector))
						{
							userDefinedID = SogouTab.QuerySelectorOld(selector);
							if (string.IsNullOrEmpty(userDefinedID))
							{
								userDefinedID = SogouTab.QueryCssSelector(selector);
							}

						}
						else
						{
							userDefinedID = SogouTab.QueryCssSelector(selector);
							if (string.IsNullOrEmpty(userDefinedID))
							{
								userDefinedID = SogouTab.QuerySelectorOld(selector);
							}
						}

						if (string.IsNullOrEmpty(userDefinedID))
						{
							throw new SogouException(eErrorMessageType.ElementNotFound);
						}


						SogouElement = new SogouElement(SogouTab, userDefinedID);
						if (isMove)
						{
							SogouElement.ScrollIntoViewIfNeeded();
						}
						if (isHighlighting)
						{
							SogouTab.IsActive();
							// Here the window title comes from the browser's active tab rather
							// than from SogouTab.
							getTitle = Sogou.Title(Sogou.ActiveTabID());
							var hwnd = NativeMethods.FindWindow(null, getTitle + " - Google Sogou");
							UiCommon.ForceShow(hwnd);
						}
						return new SogouNode(Sogou, null, null);
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info("未获取到SogouTab信息");
					}
				}
				return null;
			}
			catch (Exception e)
			{
				// Unlike GetElementFromSelector, failures are logged and give null instead of
				// throwing.
				NLogger.Default.Error("Sogou Error:" + e);
				return null;
			}
		}


		#region ====== SogouElement ======



		public string Idx => "0";

		public string AutomationId => "";

		public string ClassName => "Sogou_WidgetWin_1";

		/// <summary>
		/// Returns the text after the last '/' in the element ID; for example an ID a/b/div gives
		/// div, and an ID without '/' is returned whole.
		/// </summary>
		public string ControlType
		{
			get
			{
				if (!string.IsNullOrEmpty(userDefinedID))
				{
					string[] controlType = userDefinedID.Split('/');
					if (controlType.Length > 0)
					{
						return controlType[controlType.Length - 1];
					}
					return "";
				}
				return "";
			}
		}

		/// <summary>
		/// Reads the element's Name attribute, rebuilding the shared wrapper first; throws when
		/// nothing has been located.
		/// </summary>
		public string Name
		{
			get
			{
				if (string.IsNullOrEmpty(userDefinedID))
				{
					throw new SogouException(eErrorMessageType.ElementNotFound);
				}
				SogouElement = new SogouElement(SogouTab, userDefinedID);
				return SogouElement.GetAttribute("Name");
			}
		}

		public string Role => "";

		public string Description => "";

		private string cachedProcessFullPath = string.Empty;
		/// <summary>
		/// A result that comes back empty, including after a failed lookup or with no automation
		/// element, is not cached, so the next read tries again.
		/// </summary>
		public string ProcessFullPath
		{
			get
			{
				if (string.IsNullOrEmpty(cachedProcessFullPath))
				{
					try
					{
						string result = UiCommon.GetProcessFullPath(automationElement.Properties.ProcessId.Value);
						//工作线程构建可能意味着不能访问 FlaUI 的属性值 - 因为那是在创建线程中发生的，所以需要缓存访问任何可能导致此问题的属性。
						cachedProcessFullPath = result;
					}
					catch (Exception)
					{
						cachedProcessFullPath = string.Empty;
					}
				}
				return cachedProcessFullPath;
			}
		}

		private string cachedProcessName = string.Empty;

		public string ProcessName
		{
			get
			{
				if (string.IsNullOrEmpty(cachedProcessName))
				{
					try
					{
						string result = UiCommon.GetProcessName(automationElement.Properties.ProcessId.Value);

						//工作线程构建可能意味着不能访问 FlaUI 的属性值 - 因为那是在创建线程中发生的，所以需要缓存访问任何可能导致此问题的属性。
						cachedProcessName = result;
					}
					catch (Exception)
					{
						cachedProcessName = string.Empty;
					}
				}
				return cachedProcessName;
			}
		}
		private string nodeSelector;
		/// <summary>
		/// Built once per instance and cached in nodeSelector; a selector saved by InspectNode is
		/// combined with the freshly built one through BuildSimilarSelector.
		/// </summary>
		public string NodeSelector
		{
			get
			{
				if (string.IsNullOrEmpty(nodeSelector))
				{
					if (string.IsNullOrEmpty(_selector))
					{
						nodeSelector = SogouTab.BuildSelector(userDefinedID);
					}
					else
					{
						nodeSelector = SogouTab.BuildSelector(userDefinedID);
						try
						{
							nodeSelector = SogouTab.BuildSimilarSelector(_selector, nodeSelector, userDefinedID);
							
						}
						catch (SogouException e)
						{
							// On failure the saved selector becomes the cached result and is
							// cleared before rethrowing, so the next read returns it instead of
							// trying again.
							nodeSelector = _selector;
							_selector = null;
							throw e;
						}
					}
					// Clearing makes the saved selector one-shot: only the first node read after
					// an inspection combines with it.
					_selector = null;
				}


				// Process details and the CSS selector are recomputed on every read even when
				// nodeSelector is cached; without an automation element the module path is null.
				string mainModeFilePath, appName = null;
				mainModeFilePath = automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(automationElement.Properties.ProcessId.Value, out appName);
				var cssSelector = SogouTab.BuildCssSelector(userDefinedID);
				return nodeSelector.AddCommonProps(eGuiType.Sogou, mainModeFilePath, null, cssSelector, null, appName);
			}
		}

		public IntPtr WindowHandle => IntPtr.Zero;

		/// <summary>
		/// Parent and AutomationElementParent both return a new node over the same shared state
		/// rather than a different element.
		/// </summary>
		public IGuiNode Parent
		{
			get
			{
				return new SogouNode(Sogou, null, null);
			}
		}

		public IGuiNode AutomationElementParent
		{
			get
			{
				return new SogouNode(Sogou, null, null);
			}
		}

		/// <summary>
		/// Returns the cached bounds; call GetRegion to refresh them.
		/// </summary>
		public Rectangle BoundingRectangle
		{
			get
			{
				return rectangle;
			}
		}

		public List<IGuiNode> Children => null;

		public bool IsTopLevelWindow => false;

		/// <summary>
		/// Opens a fresh connection, activates its current tab, sends the config to that tab and
		/// stops the connection before returning the tab's reply.
		/// </summary>
		public static string StartConfig(string file, string config, string url)
		{
			Sogou = new Sogou(10000);
			SogouTab = Sogou.SogouTab;
			SogouTab.IsActive();
			var res = SogouTab.StartConfig(config);
			Sogou.Stop();
			return res;
		}

		/// <summary>
		/// Opens a fresh connection, hands info to its current tab's capture call and stops the
		/// connection before returning the reply.
		/// </summary>
		public static string StartCapture(string info)
		{

			Sogou = new Sogou(10000);
			SogouTab = Sogou.SogouTab;
			
			var res = SogouTab.StartCapture(info);
			Sogou.Stop();
			return res;
		}


		/// <summary>
		/// Runs script code against the current element in two steps: it first assigns the code to
		/// a name built from a millisecond timestamp, then, 100 ms later, calls that name with
		/// arguments formatted from the params JSON array.
		/// </summary>
		public static string Executejs(string scriptCode, string @params)
		{
			if (SogouTab != null)
			{

				if (string.IsNullOrEmpty(userDefinedID))
				{
					throw new SogouException(eErrorMessageType.ElementNotFound);
				}
				var sogouElement = new SogouElement(SogouTab, userDefinedID);
				// The timestamp is milliseconds since the Unix epoch computed from local time, so
				// calls made in different milliseconds define different names and a later call
				// does not reuse an earlier definition.
				DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				TimeSpan timeSpan = DateTime.Now - startTime;
				Int64 currenttimer = System.Convert.ToInt64(timeSpan.TotalMilliseconds);
				string sct = string.Format("scriptCode{0}={1}", currenttimer, scriptCode);
				sogouElement.Executejs(sct);
				Thread.Sleep(100);
				// A null, empty or [] params string calls the function with no arguments.
				if (string.IsNullOrEmpty(@params) || @params == "[]")
				{
					return sogouElement.Executejs(string.Format(string.Format("scriptCode{0}()", currenttimer)));
				}
				else
				{
					JArray jArray = null;
					try
					{
						// Malformed params JSON is reported as ExtensionScriptError.
						jArray = JArray.Parse(@params);

					}
					catch (Exception)
					{
						throw new SogouException(eErrorMessageType.ExtensionScriptError);
					}
					int jArraycount = jArray.Count;
					string paramslistsr = string.Empty;
					// Parameters are joined with commas in order. For example, ["a", 2, 1.5]
					// produces scriptCodeN('a',2,1.5). Strings are escaped and wrapped in single
					// quotes, and any other token type (null, object, array) throws
					// ExtensionScriptError.
					foreach (var item in jArray)
					{
						switch (item.Type)
						{
							case JTokenType.String:
								paramslistsr += JsonConvert.ToString(item.ToString(), '\'');
								break;
							case JTokenType.Integer:
								// Integers go through Convert.ToInt32, so a value outside int
								// range throws OverflowException rather than ExtensionScriptError.
								paramslistsr += System.Convert.ToInt32(item).ToString();
								break;
							case JTokenType.Float:
								// Invariant culture keeps the decimal separator as '.', so 1.5 is
								// written 1.5 under any system locale.
								paramslistsr += System.Convert.ToDouble(item).ToString(System.Globalization.CultureInfo.InvariantCulture);
								break;
							case JTokenType.Boolean:
								paramslistsr += System.Convert.ToBoolean(item) ? "true" : "false";
								break;
							default:
								throw new SogouException(eErrorMessageType.ExtensionScriptError);
						}
						// The countdown puts a comma after each item except the last.
						jArraycount--;
						if (jArraycount > 0)
						{
							paramslistsr += ",";
						}
					}
					StringBuilder jsStr = new StringBuilder(256);
					jsStr.Append(string.Format("scriptCode{0}({1})", currenttimer, paramslistsr));
					return sogouElement.Executejs(jsStr.ToString());
				}
			}
			else
			{
				// Without a tab from an earlier lookup there is no page to run the script in.
				throw new SogouException(eErrorMessageType.CurrentActiveTabNotFound);
			}
		}

		/// <summary>
		/// Captures the screen rectangle that GetMousePosition returns for the given title and
		/// saves it to savePath.
		/// </summary>
		public static void WebBrowserScreenshot(string title, string savePath = "")
		{
			var point = SogouTab.GetMousePosition(title);
			Screenshot(point, savePath);
		}


		#endregion




		/// <summary>
		/// 光标中键单击控件
		/// </summary>
		/// <param name="offsetX">X偏移</param>
		/// <param name="offsetY">Y偏移</param> 
		public void MouseConterClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.Click(MouseButton.Middle);
			return;
		}

		/// <summary>
		/// 光标中键双击控件
		/// </summary>
		/// <param name="offsetX">X偏移</param>
		/// <param name="offsetY">Y偏移</param> 
		public void MouseConterDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.DoubleClick(MouseButton.Middle);
			return;
		}

		/// <summary>
		/// 光标移动
		/// </summary>
		/// <param name="cursorPos">坐标位置类型</param>
		/// <param name="offsetX">X偏移</param>
		/// <param name="offsetY">Y偏移</param> 
		public void MouseMove(int cursorPos, int offsetX = 0, int offsetY = 0)
		{
			Rectangle rectangle = this.GetRegion(3);
			//控件中心
			if (cursorPos == 0)
			{
				Point point = GetClickablePoint();
				Mouse.Position = new Point(point.X + offsetX, point.Y + offsetY);
			}
			//控件左上角
			else if (cursorPos == 1)
			{
				Mouse.Position = new Point(rectangle.X + offsetX, rectangle.Y + offsetY);
			}
			//控件右上角
			else if (cursorPos == 2)
			{
				Mouse.Position = new Point(rectangle.X + rectangle.Width + offsetX, rectangle.Y + offsetY);
			}
			//控件左下角
			else if (cursorPos == 3)
			{
				Mouse.Position = new Point(rectangle.X + offsetX, rectangle.Y + rectangle.Height + offsetY);
			}
			//控件右下角
			else if (cursorPos == 4)
			{
				Mouse.Position = new Point(rectangle.X + rectangle.Width + offsetX, rectangle.Y + rectangle.Height + offsetY);
			}
			//控件中间附近随机点
			else if (cursorPos == 5)
			{
				Mouse.Position = rectangle.GetRandomPoint();
			}
		}

		#region 扩展接口
		/// <summary>
		/// 超级浏览器获取元素子元素的数据
		/// </summary>
		public string GetSubElements()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			return SogouElement.GetChild();
		}

		/// <summary>
		/// 超级浏览器控件移动到可视进入区域
		/// </summary>
		public static void ScrollIntoViewIfNeeded()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement.ScrollIntoViewIfNeeded();
		}

		/// <summary>
		/// 临时略图
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="picPath"></param>
		public static void Screenshot(Rectangle rectangle, string picPath)
		{
			try
			{
				using (var btm = new Bitmap(rectangle.Width, rectangle.Height))
				{
					using (var g = Graphics.FromImage(btm))
					{
						g.CopyFromScreen(rectangle.X, rectangle.Y, 0, 0, rectangle.Size);
					}
					btm.Save(picPath);
				}
			}
			catch (Exception e)
			{
				throw new SogouException(eErrorMessageType.ScreenShootExceptionOccurred, e);
			}
		}

		#endregion


		#region 元素下载
		/// <summary>
		/// 获得另存为窗体元素
		/// </summary>
		/// <param name="automationElement">父窗体</param>
		/// <param name="name">查找名字，等于 Name= 填写此处、 自动化Id= 填写此处</param>
		/// <param name="className">元素类名称</param>
		/// <returns>元素</returns>
		public static AutomationElement GetSaveAsElement(AutomationElement automationElement, string name, string className)
		{
			var saveAsCondition = new AndCondition(new List<ConditionBase>()
					{
						new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name,name),
						new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.ClassName,className)
					});
			return automationElement.FindAll(TreeScope.Descendants, saveAsCondition).FirstOrDefault();
		}

		/// <summary>
		/// Finds the browser window by the tab title plus a fixed suffix and clicks the centre of
		/// its first descendant named 保留 (Keep). Returns true when the window is absent, false only
		/// when the window lacks that element or an error occurs.
		/// </summary>
		private static bool SelectedReserver()
		{
			try
			{
				var hwnd = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, getTitle + " - 搜狗高速浏览器");
				if (hwnd != IntPtr.Zero)
				{
					Thread.Sleep(200);
					var focus = UiCommon.UIAAutomation.FromHandle(hwnd);
					var protoconditions = new AndCondition(new List<ConditionBase>()
					{
						new PropertyCondition(UiCommon.UIAAutomation.PropertyLibrary.Element.Name,"保留"),
					});
					var protocol = focus.FindAll(TreeScope.Descendants, protoconditions).FirstOrDefault();
					if (protocol == null)
					{
						return false;
					}
					var rect = protocol.BoundingRectangle;
					Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
				}
				return true;
			}
			catch (Exception e)
			{
				NLogger.Default.Trace("点击保存按钮", e);
				return false;
			}
		}
		/// <summary>
		/// Polls four times, waiting one second before each check, for a top-level window whose
		/// title equals fromName exactly, giving up after about four seconds.
		/// </summary>
		private static bool FindSaveAsFrom(string fromName)
		{
			for (var i = 0; i < 4; i++)
			{
				Thread.Sleep(1000);
				if (NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, fromName) != IntPtr.Zero)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// After 200 ms, clicks the centre of the 是(Y) (Yes) button in the 确认另存为 (confirm Save As)
		/// window; it throws if the window exists but the button is not found.
		/// </summary>
		private static void NotarizeSaveAs()
		{

			Thread.Sleep(200);
			var hwnd = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "确认另存为");

			if (hwnd != IntPtr.Zero)
			{
				var focus = UiCommon.UIAAutomation.FromHandle(hwnd);
				var rect = GetSaveAsElement(focus, "是(Y)", "CCPushButton").BoundingRectangle;
				Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
			}
		}
		/// <summary>
		/// Fills the Save As dialog's file name box with saveFile joined with fileName and clicks
		/// Save. When fileName is empty on entry, the name already shown in the box is used and
		/// written back through the ref parameter, so the caller learns the final name. Returns
		/// true even when no dialog is found, and false only on an exception.
		/// </summary>
		private static bool SaveAs(string saveFile, ref string fileName)
		{
			try
			{
				Thread.Sleep(1000);
				var hwnd = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "另存为");

				if (hwnd != IntPtr.Zero)
				{
					Thread.Sleep(200);
					var focus = UiCommon.UIAAutomation.FromHandle(hwnd);
					var automationElement = GetSaveAsElement(focus, "文件名:", "AppControlHost");
					if (string.IsNullOrEmpty(fileName))
					{
						fileName = automationElement.AsComboBox().EditableText;
					}
					automationElement.AsComboBox().EditableText = Path.Combine(saveFile, fileName);
					Thread.Sleep(200);
					var rect = GetSaveAsElement(focus, "保存(S)", "Button").BoundingRectangle;
					Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
					// A second click on Save follows 200 ms later whenever the box no longer holds
					// exactly saveFile.
					if (automationElement.AsComboBox().EditableText != saveFile)
					{
						Thread.Sleep(200);
						Mouse.LeftClick(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
					}

				}
				return true;
			}
			catch (Exception ex)
			{
				NLogger.Default.Trace(ex);
				return false;
			}
		}

		/// <summary>
		/// Clicks the centre of the current element to start a download, waits for the tab's
		/// download list to report it, then either drives the Save As dialog or copies the
		/// downloaded file into place. The returned path has each backslash doubled.
		/// </summary>
		public static string ElementDownload(string saveFile = "", string fileName = "", int timeout = 10000)
		{
			// SogouTab is used before the ID check, so it must already be set by a lookup.
			SogouTab.IsActive();
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}

			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.ScrollIntoViewIfNeeded();
			SogouTab.GetMousePosition(getTitle);
			var rectangl = SogouTab.BuildElementBounding(userDefinedID);
			Mouse.LeftClick(new Point(rectangl.X + rectangl.Width / 2, rectangl.Y + rectangl.Height / 2));
			JToken jresult = null;
			var jarray = new JArray();
			Stopwatch watch = new Stopwatch();

			watch.Start();
			// Polls every 100 ms until Downloading yields a non-empty array; parse errors are
			// logged and retried, and passing timeout milliseconds throws DownloadTimeout.
			do
			{
				Thread.Sleep(100);
				if (watch.ElapsedMilliseconds <= timeout)
				{
					try
					{
						jresult = SogouTab.Downloading();
						jarray = JArray.Parse(jresult.ToString());
					}
					catch (Exception ex)
					{
						NLogger.Default.Trace($"获取Trace失败{ex.Message}");
					}
				}
				else
				{
					watch.Stop();
					throw new SogouException(eErrorMessageType.DownloadTimeout);
				}
			}
			while (jarray.Count == 0);
			watch.Stop();
			//jArray 返回json 
			//判断是否需要修改名称
			string name = string.Empty;
			// Target name: the reported file's own name under saveFile when fileName is empty,
			// else fileName under saveFile. Example: saveFile out, empty fileName and a reported
			// filename ending in a.zip give out\a.zip.
			if (string.IsNullOrEmpty(fileName))
			{
				name = Path.Combine(saveFile, Path.GetFileName(jresult[0].Value<string>("filename")));
			}
			else
			{
				name = Path.Combine(saveFile, fileName);
			}

			//另存为
			if (FindSaveAsFrom("另存为"))
			{
				if (!SaveAs(saveFile, ref fileName))
				{
					Thread.Sleep(200);
					SaveAs(saveFile, ref fileName);
				}
				if (FindSaveAsFrom("确认另存为"))
				{
					NotarizeSaveAs();
					// The returned path uses fileName as SaveAs left it, which may be the name the
					// dialog suggested.
					return Path.Combine(saveFile, fileName).Replace("\\", "\\\\");
				}
				return Path.Combine(saveFile, fileName).Replace("\\", "\\\\");
			}
			else
			{
				if (jresult[0] == null)
				{
					throw new SogouException(eErrorMessageType.DownloadFailure);
				}
				var copywatch = new Stopwatch();
				copywatch.Start();
				try
				{
					// Without a dialog, the download list is searched by the numeric id of the
					// first reported entry (0 if it does not parse) until the entry with the same
					// id names an existing file, which is copied over name unless it already is
					// name.
					while (copywatch.ElapsedMilliseconds <= timeout)
					{
						int id = 0;
						int.TryParse(jresult[0].Value<string>("id"), out id);
						var jsonobj = SogouTab.DownLoadSearch(id);
						foreach (var js in jsonobj)
						{
							if (jresult[0].Value<string>("id") == js.Value<string>("id").ToString() && name != null)
							{
								// Before each existence check the Keep button is clicked when the
								// browser window shows one.
								SelectedReserver();
								if (File.Exists(js.Value<string>("filename").ToString()))
								{
									if (name != js.Value<string>("filename").ToString())
									{
										File.Copy(js.Value<string>("filename").ToString(), name, true);
									}
									copywatch.Stop();
									return name.Replace("\\", "\\\\");
								}
							}
						}
					}
					copywatch.Stop();
				}
				catch (Exception ex)
				{
					// Any error during the search, click or copy becomes DownloadFailure wrapping
					// the cause.
					throw new SogouException(eErrorMessageType.DownloadFailure, ex);
				}
				// This timeout is measured separately from the first wait, so the whole call can
				// last about twice timeout plus the dialog checks.
				throw new SogouException(eErrorMessageType.DownloadTimeout);
			}
		}
		#endregion

		#region 链接下载
		/// <summary>
		/// Asks a fresh connection's current tab to download the URL, then polls the download list
		/// for the returned id until that entry's file exists, copies it to saveFile as a full file
		/// path, overwriting it, and returns the id.
		/// </summary>
		public static string DownloadUrl(string downloadurl, string saveFile = "", int timeout = 10000)
		{
			Sogou = new Sogou(10000);
			SogouTab = Sogou.SogouTab;
			var id = SogouTab.DownLoadUrl(downloadurl);

			Stopwatch watch = new Stopwatch();

			watch.Start();
			try
			{
				while (watch.ElapsedMilliseconds <= timeout)
				{
					int slecid = 0;
					int.TryParse(id, out slecid);
					var jsonobj = SogouTab.DownLoadSearch(slecid);
					foreach (var js in jsonobj)
					{
						if (id == js.Value<string>("id").ToString() && js.Value<string>("filename") != null)
						{
							var name_1 = js.Value<string>("filename").ToString();
							if (File.Exists(js.Value<string>("filename").ToString()))
							{
								File.Copy(js.Value<string>("filename").ToString(), saveFile, true);
								watch.Stop();
								return js.Value<string>("id");
							}
						}
					}
				}
				// Thrown inside the try, so the caller receives DownloadFailure wrapping
				// DownloadTimeout; other exceptions, such as copy errors, pass through unwrapped.
				throw new SogouException(eErrorMessageType.DownloadTimeout);
			}
			catch (SogouException ex)
			{
				throw new SogouException(eErrorMessageType.DownloadFailure, ex);
			}
		}
		#endregion

		/// <summary>
		/// Replaces the shared connection with a fresh one before reading the tab's URL.
		/// </summary>
		public static string Url(int tabId)
		{
			Sogou = new Sogou(10000);
			if (Sogou != null)
			{
				return Sogou.Url(tabId);
			}
			return null;
		}

		/// <summary>
		/// Reuses the shared connection, creating one only when none exists yet.
		/// </summary>
		public static string Title(int tabId)
		{
			if (Sogou == null)
			{
				Sogou = new Sogou(10000);
			}
			if (Sogou != null)
			{
				return Sogou.Title(tabId);
			}
			return null;
		}
		/// <summary>
		/// With onlyCurrentUser, keeps processes whose WMI owner name equals the current user name;
		/// each process costs one WMI query.
		/// </summary>
		public static Process[] GetProcessesByName(string processName, bool onlyCurrentUser)
		{
			if (!onlyCurrentUser)
				return Process.GetProcessesByName(processName);
			return Process.GetProcessesByName(processName).Where(m => GetProcessOwner(m.Id) == Environment.UserName).ToArray();
		}

		/// <summary>
		/// Queries Win32_Process for the id and calls GetOwner, whose zero return means success
		/// with the user name in the first out argument; the domain is ignored. Returns NO OWNER
		/// when no process matches or GetOwner fails.
		/// </summary>
		public static string GetProcessOwner(int processId)
		{
			var query = "Select * From Win32_Process Where ProcessID = " + processId;
			var searcher = new ManagementObjectSearcher(query);
			var processList = searcher.Get();

			foreach (ManagementObject obj in processList)
			{
				var argList = new string[] { string.Empty, string.Empty };
				var returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
				if (returnVal == 0) return argList[0];
			}

			return "NO OWNER";
		}

		#region SogouNode接口的没实现方法
		/// <summary>
		/// Returns null; FindRelativeNode and GetChildByIdx below also return null.
		/// </summary>
		public List<IGuiNode> FindAll(IGuiNode fromElement = null, int maxResult = 1, int milliseconds = 10000)
		{
			return null;

		}



		public IGuiNode FindRelativeNode(int position, int offsetX, int offsetY)
		{
			return null;
		}

		/// <summary>
		/// Focuses the current element through a freshly built wrapper.
		/// </summary>
		public void Focus()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.Focus();
		}

		public IGuiNode GetChildByIdx(int idx)
		{
			return null;
		}

		/// <summary>
		/// Centre of the desktop bounds with integer division; for example bounds (100, 200, 81,
		/// 41) give (140, 220).
		/// </summary>
		public Point GetClickablePoint()
		{
			var rect = GetRegion(3);
			var point = new Point
			{
				X = (int)(rect.X + rect.Width / 2),
				Y = (int)(rect.Y + rect.Height / 2),
			};
			return point;
		}

		/// <summary>
		/// 获取元素是否已选中
		/// </summary>
		/// <returns>True 表示已选中->CheckBox True/Switch On , False 表示未选中-> CheckBox False/Switch Off</returns>
		public string GetElementCheck()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			return SogouElement.GetCheckStatus();
		}
		/// <summary>
		/// Returns the selected option's text or value as a string, rebuilding the wrapper first.
		/// </summary>
		public string GetElementSelect(int selectType = 2)
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			//selectType: 1 表示text，其余表示value
			var type = selectType == 1 ? "text" : "value";
			return SogouElement.GetSelectOption(type).ToString();
		}

		public string GetElementSelectEx(string strParamJson)
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			return SogouElement.GetSelectOptionEx(strParamJson).ToString();
		}

		/// <summary>
		/// Refreshes the cached rectangle: type 2 gives bounds relative to the browser view, type 3
		/// desktop bounds, type 1 throws, and any other value returns the previously cached
		/// rectangle unchanged.
		/// </summary>
		public Rectangle GetRegion(int positionType)
		{
			//获取自动化元素的矩形信息
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			// GetMousePosition with the tab title runs first on every call; its return value is
			// not kept.
			SogouTab.GetMousePosition(getTitle);
			//1代表浏览器视图内绝对坐标
			if (positionType == 1)
			{
				throw new SogouException(eErrorMessageType.FunctionNotSupported);
			}
			//2代表浏览器视图相对于整个窗口桌面的坐标
			else if (positionType == 2)
			{
				rectangle = SogouTab.BuildRelativeElementBounding(userDefinedID);
			}
			//3代表控件元素相对于整个窗口桌面坐标
			else if (positionType == 3)
			{
				rectangle = SogouTab.BuildElementBounding(userDefinedID);
			}
			return rectangle;
		}

		public string GetText()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			return SogouElement.GetText();
		}

		/// <summary>
		/// A plain default click (operateType 0, no offsets, centre position) goes through the
		/// element wrapper; anything else activates the tab, brings the window forward, waits 500
		/// ms and clicks with the real mouse, without scrolling the element into view first.
		/// </summary>
		public void MouseClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
			{
				SogouElement = new SogouElement(SogouTab, userDefinedID);
				SogouElement.Click();
				return;
			}
			SogouTab.IsActive();
			SetForeground();
			Thread.Sleep(500);
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.LeftClick();
		}

		/// <summary>
		/// The wrapper shortcut here does not test cursorPos, so a default double click with a
		/// corner position still goes through the wrapper; the mouse path scrolls the element into
		/// view before moving.
		/// </summary>
		public void MouseDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
			{
				SogouElement.DoubleClick();
				return;
			}
			SogouTab.IsActive();
			SetForeground();
			SogouElement.ScrollIntoViewIfNeeded();
			Thread.Sleep(500);
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.DoubleClick();
		}

		/// <summary>
		/// No ID check; a missing element is reported by GetRegion inside MouseMove.
		/// </summary>
		public void MouseHover(UiElementHoverParams hoverParams = null)
		{
			if (hoverParams == null)
			{
				hoverParams = new UiElementHoverParams();
			}
			MouseMove(hoverParams.cursorPos, hoverParams.offsetX, hoverParams.offsetY);
		}

		/// <summary>
		/// Same shape as MouseDoubleClick: the wrapper shortcut ignores cursorPos, and the mouse
		/// path activates, foregrounds and scrolls into view before clicking.
		/// </summary>
		public void MouseRightClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
			{
				SogouElement.RightClick();
				return;
			}
			SogouTab.IsActive();
			SetForeground();
			SogouElement.ScrollIntoViewIfNeeded();
			Thread.Sleep(500);
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.RightClick();
		}

		public void MouseRightDoubleClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouTab.IsActive();
			SetForeground();
			Thread.Sleep(500);
		}

		/// <summary>
		/// 设置元素的选中状态
		/// </summary>
		/// <param name="check">0 表示取消选中-> CheckBox False/Switch Off , 其他表示选中->CheckBox True/Switch On</param>
		public void SetElementCheck(int check)
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.Focus();

			if (check == 0)
			{
				SogouElement.SetCheckStatus(false);
			}
			else
			{
				SogouElement.SetCheckStatus(true);
			}
		}
		/// <summary>
		/// Validates the requested indices or text fragments against the options read from the
		/// element, then applies them in a single SetSelectOptions call.
		/// </summary>
		public void SetElementMultipleSelect(int selectType, string setValue)
		{
			// selectType 0 表示value，1表示text
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.Focus();


			//options 获取的实际数据range从0 开始
			var type = selectType == 1 ? "text" : "value";

			var options = JArray.Parse(SogouElement.GetSelectOptions(type).ToString());
			var _setValue = new JArray();
			try
			{
				_setValue = JArray.Parse(setValue);
			}
			catch (Exception ex)
			{
				throw new SogouException(eErrorMessageType.OptionIndexNotFound, ex);
			}

			//传入按索引选值
			if (selectType == 0)
			{
				var res = new JArray();
				for (int i = 0; i < _setValue.Count; i++)
				{
					var value = 0;
					if (int.TryParse(_setValue[i].ToString(), out value))
					{
						if (options.Count >= value && value >= 0)
						{
							res.Add(value);
						}
						else
						{
							throw new SogouException(eErrorMessageType.IndexOutOfRange);
						}
					}
					else
					{
						throw new SogouException(eErrorMessageType.OptionIndexNotFound);
					}

				}
				SogouElement.SetSelectOptions(res);
			}
			else
			{

				// Each option whose text contains any requested fragment adds its index once per
				// fragment, and the scan stops when the distinct indices equal the number of
				// requested values. Example: options ["ab","ac"] with values ["a","b"] collect 0,
				// 0, then 1; the distinct set {0,1} has two members, so the scan stops and [0,0,1]
				// is applied.
				var jarray = new JArray();
				IEnumerable<JToken> res = new JArray();
				for (var i = 0; i < options.Count; ++i)
				{
					for (var j = 0; j < _setValue.Count; ++j)
					{
						if (options[i].ToString().Contains(_setValue[j].ToString()))
						{
							jarray.Add(i);
						}
					}
					// The early exit is checked once at least one index has been collected.
					// At least one distinct match per requested value is required.
					if (jarray.Count > 0)
					{
						res = jarray.Distinct();
						if (res.Count() == _setValue.Count)
						{
							break;
						}
					}
				}
				// Fewer or more distinct indices than requested values, including none, throw
				// ExtensionScriptError.
				if (res.Count() == 0 || res.Count() != _setValue.Count)
				{
					throw new SogouException(eErrorMessageType.ExtensionScriptError);
				}

				SogouElement.SetSelectOptions(jarray);
			}
		}

		/// <summary>
		/// Selects one option, by index when selectType is 0 or by substring match otherwise, after
		/// focusing the element.
		/// </summary>
		public void SetElementSelect(int selectType, string setValue)
		{
			// selectType 0 表示value，1表示text
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.Focus();
			var type = selectType == 1 ? "text" : "value";
			//options 获取的实际数据range从0 开始
			var options = JArray.Parse(SogouElement.GetSelectOptions(type).ToString());

			if (selectType == 0)
			{
				var jarray = new JArray();
				// The loop body runs at most once: a parseable setValue from 0 to options.Count is
				// added and applied, and with no options at all nothing is checked and an empty
				// selection is passed.
				for (var i = 0; i < options.Count; ++i)
				{
					var value = 0;
					if (int.TryParse(setValue, out value))
					{
						if (options.Count >= value && value >= 0)
						{
							jarray.Add(value);
							break;
						}
						else
						{
							throw new SogouException(eErrorMessageType.IndexOutOfRange);
						}
					}
					else
					{
						throw new SogouException(eErrorMessageType.OptionIndexNotFound);
					}
				}
				SogouElement.SetSelectOptions(jarray);
			}
			else
			{
				var jArray = new JArray();
				// Picks the first option containing setValue; matching is case-sensitive, so
				// options ["Red","Dark red"] with red select index 1.
				for (var i = 0; i < options.Count; ++i)
				{
					if (options[i].ToString().Contains(setValue))
					{
						jArray.Add(i);
						SogouElement.SetSelectOptions(jArray);
						return;
					}
				}

				if (jArray.Count == 0)
				{
					throw new SogouException(eErrorMessageType.ExtensionScriptError);
				}
			}
		}

		/// <summary>
		/// Uses the title of the browser's active tab, not necessarily SogouTab, to find the
		/// window, and updates getTitle as a side effect.
		/// </summary>
		public void SetForeground()
		{
			getTitle = Sogou.Title(Sogou.ActiveTabID());
			var hwnd = NativeMethods.FindWindow(null, getTitle + " - Google Sogou");
			UiCommon.ForceShow(hwnd);
		}

		/// <summary>
		/// Simulated input clears existing text with Ctrl+A and Delete, then types either the new
		/// text (isReplace 0) or the old text followed by the new, so appending retypes the whole
		/// value; for example old abc with new de types abcde. Non-simulated input passes the text
		/// and replace flag to the element.
		/// </summary>
		public void SetText(string text, int isReplace, bool isSimulate)
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.Focus();
			if (SogouElement.IsEditable())
			{
				if (isSimulate)
				{
					SogouTab.IsActive();
					SetForeground();
					SogouElement.ScrollIntoViewIfNeeded();
					var flag = isReplace == 0 ? true : false;

					var _text = SogouElement.GetText();
					if (!string.IsNullOrEmpty(_text))
					{
						Keyboard.Press(VirtualKeyShort.CONTROL);
						Keyboard.Press(VirtualKeyShort.KEY_A);
						Keyboard.Press(VirtualKeyShort.DELETE);
						Keyboard.Release(VirtualKeyShort.DELETE);
						Keyboard.Release(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.CONTROL);
						Thread.Sleep(200);
					}
					if (flag)
					{
						KeyboardSimulate.KeyboardSimulateInput(text);
					}
					else
					{
						KeyboardSimulate.KeyboardSimulateInput(string.Concat(_text, text));
					}
				}
				else
				{
					var flag = isReplace == 0 ? true : false;
					SogouElement.Input(text, flag);
				}
			}
			else
			{
				throw new SogouException(eErrorMessageType.ElementIsNotOperateAble);
			}
		}

		/// <summary>
		/// Returns True when the disabled property is false, so an enabled control gives True and a
		/// disabled one False.
		/// </summary>
		public string GetEnableClick()
		{
			if ((string.IsNullOrEmpty(userDefinedID)))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}

			SogouElement = new SogouElement(SogouTab, userDefinedID);
			return (!(SogouElement.GetProperty("disabled"))).ToString();
		}

		/// <summary>
		/// Sets the attribute on the current element through a freshly built wrapper.
		/// </summary>
		public void SetElementAttribute(string name, string value)
		{
			if ((string.IsNullOrEmpty(userDefinedID)))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}

			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.SetAttribute(name, value);
		}

		public string GetElementAttribute(string name)
		{
			if ((string.IsNullOrEmpty(userDefinedID)))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}

			SogouElement = new SogouElement(SogouTab, userDefinedID);
			return SogouElement.GetAttribute(name);
		}

		public string FindElementWithPicPath(string strPicPath)
		{
			return "true";

		}

		public string GetHTML()
		{
			return "";
		}

		public string FindRelativeElementsInfo(string strRelativeSelector, ref JArray context)
		{
			return "";
		}

		public Bitmap ElementToBitmap()
		{
			return null;
		}

		/// <summary>
		/// Relies on SogouElement as set by the last lookup or member, without an ID check.
		/// </summary>
		public string GetTableData(string input)
		{
			return SogouElement.GetTableData();
		}

		public string ClickTableCell(string input)
		{
			throw new SogouException(eErrorMessageType.FunctionNotSupported);
		}



		public void IntoView()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.ScrollIntoViewIfNeeded();

		}

		public string GetHtml()
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}

			SogouElement = new SogouElement(SogouTab, userDefinedID);
			return SogouElement.GetHtml();
		}

		/// <summary>
		/// Sends a right double click followed by a right click, either through the wrapper or,
		/// with offsets or a non-default operateType, with the real mouse after activating,
		/// foregrounding and scrolling.
		/// </summary>
		public void MouseRightThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0)
			{
				SogouElement.RightDoubleClick();
				SogouElement.RightClick();
				return;
			}
			SogouTab.IsActive();
			SetForeground();
			SogouElement.ScrollIntoViewIfNeeded();
			Thread.Sleep(500);
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.RightDoubleClick();
			Mouse.RightClick();
		}

		/// <summary>
		/// Middle double click followed by a middle click at the chosen position; no ID check or
		/// window activation beforehand.
		/// </summary>
		public void MouseConterThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.DoubleClick(MouseButton.Middle);
			Mouse.Click(MouseButton.Middle);
			return;

		}

		/// <summary>
		/// A triple click is a double click followed by a single click, through the wrapper in the
		/// default case or with the real mouse otherwise.
		/// </summary>
		public void MouseThreeClick(int offsetX, int offsetY, UiElementClickParams clickParams = null)
		{
			if (clickParams == null)
				clickParams = new UiElementClickParams();
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			if (clickParams.operateType == 0 && offsetX == 0 && offsetY == 0 && clickParams.cursorPos == 0)
			{
				SogouElement = new SogouElement(SogouTab, userDefinedID);
				SogouElement.DoubleClick();
				SogouElement.Click();
				return;
			}
			SogouTab.IsActive();
			SetForeground();
			Thread.Sleep(500);
			MouseMove(clickParams.cursorPos, offsetX, offsetY);
			Mouse.LeftDoubleClick();
			Mouse.LeftClick();
		}

		/// <summary>
		/// inputType 1 types with real keystrokes, 0 sets text through the element, 2 pastes
		/// through the clipboard, and any other value does nothing; a non-editable element throws
		/// ElementIsNotOperateAble.
		/// </summary>
		public void SetText(string text, int isReplace, int inputType, int interval = 0)
		{
			if (string.IsNullOrEmpty(userDefinedID))
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
			SogouElement = new SogouElement(SogouTab, userDefinedID);
			SogouElement.Focus();
			if (SogouElement.IsEditable())
			{
				if (inputType == 1)
				{
					SogouTab.IsActive();
					SetForeground();
					SogouElement.ScrollIntoViewIfNeeded();
					// Replace mode deletes everything with Ctrl+A and Delete; append mode selects
					// all and presses Right to put the caret at the end.
					var flag = isReplace == 0 ? true : false;
					if (flag)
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
						//输入光标
						Keyboard.Press(VirtualKeyShort.CONTROL);
						Keyboard.Press(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.KEY_A);
						Keyboard.Release(VirtualKeyShort.CONTROL);
						Thread.Sleep(200);
						Keyboard.Press(VirtualKeyShort.RIGHT);
						Keyboard.Release(VirtualKeyShort.RIGHT);
						Thread.Sleep(200);
					}
					// With interval above 0 each character is typed separately with interval
					// milliseconds between; for example abc with 50 types a, waits, b, waits, c,
					// waits.
					if (interval > 0)
					{
						foreach (var st in BreakString(text))
						{
							KeyboardSimulate.KeyboardSimulateInput(st);
							Thread.Sleep((int)interval);
						}
						return;
					}
					else
					{
						KeyboardSimulate.KeyboardSimulateInput(text);
					}
				}
				else if (inputType == 0)
				{
					var flag = isReplace == 0 ? true : false;
					SogouElement.Input(text, flag);
				}
				else if (inputType == 2)
				{
					UiCommon.ClipboardPaste(text, isReplace);
				}
			}
			else
			{
				throw new SogouException(eErrorMessageType.ElementIsNotOperateAble);
			}
		}

		/// <summary>
		/// Returns one string per UTF-16 code unit, so ab gives [a, b]; a null string throws.
		/// </summary>
		public List<string> BreakString(string _str)
		{
			var _split_char = new List<string>();
			foreach (char ch in _str.ToCharArray())
			{
				_split_char.Add(ch.ToString());
			}
			return _split_char;
		}
		#endregion
		/// <summary>
		/// Selector saved by InspectNode and consumed by the next NodeSelector read.
		/// </summary>
		internal static string _selector = string.Empty;
		/// <summary>
		/// Title of the tab most recently looked up; passed to GetMousePosition and combined with a
		/// suffix to find the browser window.
		/// </summary>
		internal static string getTitle = string.Empty;

		private static bool _isTable = false;
		/// <summary>
		/// Each read asks the browser again and also stores the table element's ID for
		/// TableNodeSelector.
		/// </summary>
		public bool IsTable
		{
			get
			{
				_isTable = Sogou.GetIsTableName(userDefinedID, out table_userDefinedID);
				return _isTable;
			}
		}

		private string tableNodeSelector;
		/// <summary>
		/// Built from the table ID once per instance and cached; process details and the CSS
		/// selector are recomputed on every read.
		/// </summary>
		public string TableNodeSelector
		{
			get
			{
				if (string.IsNullOrEmpty(tableNodeSelector))
				{
					tableNodeSelector = SogouTab.BuildSelector(table_userDefinedID);
				}
				// A node found by selector alone has no automation element, so no process details.
				string mainModeFilePath, appName = null;
				mainModeFilePath = automationElement == null ? null : ExtractViewData.GetMainModuleFilepath(automationElement.Properties.ProcessId.Value, out appName);
				var cssSelector = SogouTab.BuildCssSelector(table_userDefinedID);
				return tableNodeSelector.AddCommonProps(eGuiType.Sogou, mainModeFilePath, null, cssSelector, null, appName);
			}
		}

		public List<SelectorProps> MatchNextButtonSelector(ParamDoElementEditorModel paramModel)
		{
			throw new SogouException(eErrorMessageType.FunctionNotSupported);
		}

		/// <summary>
		/// Finds all elements matching the tags-only selector, builds a selector for each one
		/// except this node's element, and lets BuilidCollectDataSelector choose the closest as the
		/// model; a single match returns the original selector unchanged.
		/// </summary>
		public List<SelectorProps> AutoBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel)
		{
			string resultJson = GetElementFromSelectorAll(JsonHelper.ToJson(paramModel.OnlyContainsTagsSelector));
			List<string> structureSimilarSelectors = new List<string>();
			var jarr = JArray.Parse(resultJson);
			//如果返回的allSelector无效[只存在当前元素一个元素]，因此无法取到xpath索引信息，则只取当前元素的selector
			if (jarr.Count == 1)
			{
				return paramModel.OriginalSelector;
			}
			foreach (var jstr in jarr)
			{
				//忽略当前元素
				if (jstr.ToString() == this.UserDefinedID)
				{
					continue;
				}
				var jobj = JArray.Parse(SogouTab.BuildSelector(jstr.ToString()));
				// The first entry of each built selector is dropped, and lists whose length then
				// differs from the original's are discarded later, so this removal decides which
				// siblings can be compared.
				jobj.Remove(jobj[0]);
				string removeCommonPropSelector = jobj.ToString(Formatting.None);
				structureSimilarSelectors.Add(removeCommonPropSelector);
			}
			return BuilidCollectDataSelector(paramModel.OriginalSelector, structureSimilarSelectors);
		}

		/// <summary>
		/// Trims both selectors to the shorter length, so 5 and 3 entries both become 3, then
		/// requires each position to agree in Type and Name; any mismatch returns an empty list,
		/// otherwise the tab builds the similar selector from the two.
		/// </summary>
		public List<SelectorProps> CompareBulidCollectDataSelector(ParamBulidCollectDataSelectorModel paramModel)
		{
			List<SelectorProps> originalSelectorProps = paramModel.OriginalSelector.ToObject<List<SelectorProps>>();
			List<SelectorProps> compareOriginalSelectorProps = paramModel.CompareOriginalSelector.ToObject<List<SelectorProps>>();
			if (originalSelectorProps.Count > compareOriginalSelectorProps.Count)
			{
				originalSelectorProps.RemoveRange(compareOriginalSelectorProps.Count, originalSelectorProps.Count - compareOriginalSelectorProps.Count);
			}
			if (originalSelectorProps.Count < compareOriginalSelectorProps.Count)
			{
				compareOriginalSelectorProps.RemoveRange(originalSelectorProps.Count, compareOriginalSelectorProps.Count - originalSelectorProps.Count);

			}

			for (var index = 0; index < originalSelectorProps.Count; index++)
			{
				if (originalSelectorProps[index].Type != compareOriginalSelectorProps[index].Type ||
					originalSelectorProps[index].Name != compareOriginalSelectorProps[index].Name)
				{
					return new List<SelectorProps>();
				}
			}
			return SogouTab.CompareBulidSimileSelector(originalSelectorProps, compareOriginalSelectorProps);
		}

		/// <summary>
		/// 比较选择器，删除选择器中的不同属性
		/// </summary>
		/// <param name="originalSelectorPropsList"></param>
		/// <param name="similarSelectorPropsList"></param>
		/// <returns></returns>
		private List<SelectorProps> CompareSelectorAndRemoveDiffProps(List<SelectorProps> originalSelectorPropsList, List<SelectorProps> similarSelectorPropsList)
		{

			for (var i = 0; i < originalSelectorPropsList.Count; i++)
			{
				originalSelectorPropsList[i].Props = originalSelectorPropsList[i].Props.Where(osp => similarSelectorPropsList[i].Props.Any(ssp => ssp.Name == osp.Name && ssp.Value == osp.Value)).ToList();
			}
			return originalSelectorPropsList;
		}

		/// <summary>
		///根据传入的原始元素和相似元素组的选择器对原始元素构建采集数据选择器
		/// </summary>
		/// <param name="originalSelector"></param>
		/// <param name="structureSimilarSelectors">结构相似的同级元素选择器</param>
		/// <returns></returns>
		private List<SelectorProps> BuilidCollectDataSelector(List<SelectorProps> originalSelector, List<string> structureSimilarSelectors)
		{
			var nearSelectiveCollections = -1;     //最接近相似选择器
			/**
		 * 采集数据选择器以原始选择器为模板，搜索最相似的选择器作为返回选择器
		 * */
			var originalSelectorPropsList = originalSelector.ToObject<List<SelectorProps>>();

			var similarSelectorPropsLists = structureSimilarSelectors.Select(sss => sss.ToObject<List<SelectorProps>>()).ToList();
			//先过滤不一样的元素个数的选择器组
			similarSelectorPropsLists.RemoveAll(sps => sps.Count() != originalSelectorPropsList.Count());

			//key是比较的元素组索引,value是各级元素的差异个数
			var diffPropertyCountInfos = new Dictionary<int, List<int>>();
			var efectivePropNameArr = new string[] { "class", "id", "@index" };
			//比较原选择器 和 类似选择起点，过滤内容属性
			for (var i = 0; i < originalSelectorPropsList.Count; i++)
			{
				//过滤不用于比较的属性
				originalSelectorPropsList[i].Props.RemoveAll(osp => !efectivePropNameArr.Contains(osp.Name));
				for (var j = 0; j < similarSelectorPropsLists.Count; j++)
				{
					if (!diffPropertyCountInfos.ContainsKey(j))
					{
						diffPropertyCountInfos[j] = new List<int>();
					}
					// Counts the original's remaining props at this position that the sibling also
					// has with an equal value; the rest count as differences for that sibling.
					var samePropCountInTwoSelector = originalSelectorPropsList[i].Props.Count(osp => similarSelectorPropsLists[j][i].Props.Any(ssp => ssp.Name == osp.Name && ssp.Value == osp.Value));

					var diffPropCountInTwoSelector = originalSelectorPropsList[i].Props.Count - samePropCountInTwoSelector;
					diffPropertyCountInfos[j].Add(diffPropCountInTwoSelector);

				}
			}

			var diffPropertyCountInfosList = diffPropertyCountInfos.Select(diffCountList =>
			{
				return new
				{
					Index = diffCountList.Key,
					DiffSum = diffCountList.Value.Sum(),
					FirstDiffIndex = diffCountList.Value.FindIndex(v => v > 0),
					LastDiffIndex = diffCountList.Value.FindLastIndex(v => v > 0),
				};
			}).ToList();

			//过滤掉没有差异的选择器组
			diffPropertyCountInfosList = diffPropertyCountInfosList.Where(data => data.DiffSum > 0).ToList();
			var mindiffSum = diffPropertyCountInfosList.Count > 0 ? diffPropertyCountInfosList.Min(data => data.DiffSum) : 0;
			//最小差异个数的集合
			var minDiffCountItems = diffPropertyCountInfosList.Where(data => data.DiffSum == mindiffSum);
			if (minDiffCountItems.Count() > 0)
			{
				//最小差异个数有多个时按差异发生的最晚索引优先匹配
				nearSelectiveCollections = minDiffCountItems.OrderBy(data => data.LastDiffIndex).Last().Index;
			}
			// Still -1 when no sibling differs or none has the same length; the returned list then
			// carries only the class, id and @index props left by the filtering above.
			if (nearSelectiveCollections == -1)
			{
				//找不到最接近的选择器则按照原选择器构建采集选择器
				return originalSelectorPropsList;
			}

			var nearSelectorPropsList = similarSelectorPropsLists[nearSelectiveCollections];




			return SogouTab.CompareBulidSimileSelector(originalSelector, nearSelectorPropsList);
		}

		/// <summary>
		/// Tries each CSS selector in order on the tab that Acquire returns for empty arguments and
		/// returns the first non-empty result. An empty list gets one empty entry added, changing
		/// the caller's list. When a tab is found but no selector gives a result, the attempt
		/// repeats, up to 10 times in all, before null is returned.
		/// </summary>
		public string GetNextElementBuildSelector(List<string> cssSelectorList)
		{
			try
			{
				Sogou = Sogou ?? new Sogou(10000);

				for (var i = 0; i < 10; i++)
				{
					SogouTab = Sogou.Acquire("", "", "", "");

					if (SogouTab != null)
					{
						if (cssSelectorList.Count == 0)
						{
							cssSelectorList.Add("");
						}
						foreach (var cssSelector in cssSelectorList)
						{
							var selector = SogouTab.GetNextElementBuildSelector(cssSelector);
							if (!String.IsNullOrEmpty(selector))
							{
								return selector;
							}
						}
					}
					else
					{
						Thread.Sleep(100);
						NLogger.Default.Info("未获取到SogouTab信息");
					}
				}

				return null;
			}
			catch (Exception)
			{
				throw new SogouException(eErrorMessageType.ElementNotFound);
			}
		}

		/// <summary>
		/// Scrolls down toward scrollTop from the JSON argument, an empty value meaning 0: it reads
		/// the current top offset, stops when that reaches the target or stops changing, and
		/// otherwise requests the target and waits 200 ms. A target above the current position
		/// returns at once without scrolling up, and if no tab is acquired in 10 attempts the
		/// method returns silently.
		/// </summary>
		public static void ScrollIntoView(string srcoll)
		{
			JObject param = JsonConvert.DeserializeObject<JObject>(srcoll);
			int scrollTop = param["scrollTop"].ToString() == "" ? 0 : System.Convert.ToInt32(param["scrollTop"].ToString());

			int oldScrollTop = -1;
			Sogou = Sogou ?? new Sogou(10000);
			for (var i = 0; i < 10; i++)
			{
				SogouTab = Sogou.Acquire("", "", "", "");

				if (SogouTab != null)
				{
					while (true)
					{
						float newScrollTopfloat;
						// An unparseable offset counts as 0 and any fraction is truncated.
						// Example: target 1500 on a page that only scrolls to 1200 reads 0,
						// scrolls, reads 1200, scrolls, reads 1200 again and returns.
						float.TryParse(SogouTab.GetScroll("top"), out newScrollTopfloat);
						int newScrollTop = (int)newScrollTopfloat;
						if (oldScrollTop != newScrollTop)
						{
							oldScrollTop = newScrollTop;
						}
						else
						{
							//如果设定的量比最大能滚动距离还大，则会无下限控制；做多一层判断
							return;
						}
						if (newScrollTop >= scrollTop)
						{
							return;
						}
						SogouTab.Scroll("top", scrollTop);
						Thread.Sleep(200);
					}
				}
				else
				{
					Thread.Sleep(100);
					NLogger.Default.Info("未获取到SogouTab信息");
				}
			}
		}
	}
}
