/*
 * Drives a Chrome browser extension over a named-pipe connection by finding a running chrome
 * process and opening or reusing the connection held in GlobleConfigurations.ChromeConnection. It
 * then sends JSON commands such as getTabList and getTabInfo, each with a 5000 timeout. The
 * constructor and AttachToBrowser set up in the same order: locate the process, replace a missing
 * or disconnected connection, start it, run the license exchange, request the version, then pick a
 * tab whose id becomes the static currentElement session. Tab lookups list tab ids, fetch per-tab
 * info and match by URL or title; FindTabId also records a collectionID that ResolveActiveTabId
 * later sends. Element queries go through currentElement, so they return null or an empty
 * rectangle until a tab is chosen.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using CYVARO.RPA;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Errors;
using BrowserPlugin;
using ResourceLoading;
using UiAutomation.Nodes;

namespace BrowserBridge
{
    internal class BrowserAutomationClient
    {
        /// <summary>
        /// Collection id sent with getTabList by ResolveActiveTabId; the constructor sets it to -1,
        /// and FindTabId overwrites it with the collectionID of each tab it inspects, so after a
        /// search it holds the last inspected tab's value.
        /// </summary>
        private int collectionId;

        /// <summary>
        /// Static, so one session is shared by every instance; set by the constructor,
        /// AttachToBrowser, SelectPage and FindNthTab, and read by GetElementText and
        /// GetElementBounds.
        /// </summary>
        public static BrowserSession currentElement;

        /// <summary>
        /// The connection accessors go through a static property, so every instance and the static
        /// Start/Stop methods act on one shared connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IBrowserConnection GetConnection()
		{
            return GlobleConfigurations.ChromeConnection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetConnection(IBrowserConnection connection)
		{
            GlobleConfigurations.ChromeConnection = connection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserAutomationClient(int timeoutMs = 10)
		{
            collectionId = -1;
            int processId = 0;
            // timeoutMs bounds the busy scan for a chrome process; with the default of 10 the scan
            // gets only about 10 ms.
            if (TryFindChromeProcess(timeoutMs, out processId))
			{
                // A new pipe connection is built only when none exists or the existing one reports
                // it is not connected; otherwise the live connection is reused and the license
                // exchange is not repeated.
                if (GetConnection() == null)
				{
                    NLogger.Default.Info("Plugin Ins created CTORtring with New PID:");
                    SetConnection(new NamedPipeBrowserConnection(processId));
                    // Start must come before ActivateExtensionLicense, because the license
                    // exchange sends over this connection.
                    StartConnection();
                    ActivateExtensionLicense();
                }
				else if (!GetConnection().IsConnected)
				{
                    NLogger.Default.Info("Plugin Ins created CTORtring with IsConnected failed PID:");
                    SetConnection(new NamedPipeBrowserConnection(processId));
                    StartConnection();
                    ActivateExtensionLicense();
                }
                try
				{
                    RequestVersion();
                    int tabId = 0;
                    // A remembered selector is passed to FindTabId as the url, so a tab matches
                    // when the selector string contains its URL; without a selector, the first tab
                    // id listed for collectionId (-1 at this point) is used.
                    if (!string.IsNullOrEmpty(AutomationGuiNode.LastPointSelector))
					{
                        tabId = FindTabId(AutomationGuiNode.LastPointSelector, null);
					}
					else
					{
                        tabId = ResolveActiveTabId();
                    }
                    // FindTabId and ResolveActiveTabId both return 0 when nothing is found, so 0
                    // means no tab and clears currentElement.
                    if (tabId != 0)
					{
                        currentElement = new BrowserSession(tabId, GetConnection());
					}
					else
					{
                        currentElement = null;
                        NLogger.Default.Trace("No tab found.");
                    }
				}
				catch (Exception exception)
				{
                    // Failures in the version request or the tab lookup are wrapped as
                    // ChromeConnectionError; failures during connection setup above propagate
                    // unwrapped.
                    throw new CommandException(eErrorMessageType.ChromeConnectionError, eComponentType.Browser, exception);
				}
			}
			else
			{
                // With no chrome process, nothing is connected and currentElement keeps its
                // previous value.
                NLogger.Default.Info("Chrome Intance do not exist.");
            }
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttachToBrowser(int timeoutMs = 10)
		{
            int processId = 0;
            // Same setup as the constructor, except the tab always comes from ResolveActiveTabId
            // and exceptions propagate unwrapped.
            if (TryFindChromeProcess(timeoutMs, out processId))
			{
                if (GetConnection() == null)
				{
                    NLogger.Default.Info("Plugin Ins created FindNewPIDwithCTOR with New PID:");
                    SetConnection(new NamedPipeBrowserConnection(processId));
                    StartConnection();
                    ActivateExtensionLicense();
                }
				else if (!GetConnection().IsConnected)
				{
                    NLogger.Default.Info("Plugin Ins created FindNewPIDwithCTORIsConnected failed with New PID:");
                    SetConnection(new NamedPipeBrowserConnection(processId));
                    StartConnection();
                    ActivateExtensionLicense();
                }
                RequestVersion();
                int tabId = ResolveActiveTabId();
                // Only a positive tab id is accepted; 0 or a negative value clears currentElement.
                if (tabId > 0)
				{
                    currentElement = new BrowserSession(tabId, GetConnection());
					return;
				}
                currentElement = null;
				return;
			}
            NLogger.Default.Info("Chrome Intance do not exist.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserSession SelectPage(string url = null, string title = null)
		{
            // When FindTabId finds nothing, the session is created with tab id 0 and still
            // replaces currentElement.
            currentElement = new BrowserSession(FindTabId(url, title), GetConnection());
            return currentElement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public JToken GetTabList()
		{
            // Blocks on the send and returns the raw content token of the detailed tab list for
            // collectionID -1.
            return GetConnection().Send("getTabList", new JObject
			{
				{
					"withDetails",
					true
				},
				{
					"collectionID",
					-1
				}
			}, 5000).Result.Content;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTabUrl(int tabId)
		{
            return GetTabProperty(tabId, "Url");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTabTitle(int tabId)
		{
            return GetTabProperty(tabId, "Title");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PipeResponse GetAllTabs()
		{
            // Lists tabs without withDetails or collectionID; FindTab and FindNthTab use this as a
            // second listing.
            return GetConnection().Send("getTabList", new JObject(), 5000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public JToken GetTabInfo(int tabId)
		{
            return GetConnection().Send("getTabInfo", new JObject
			{
				{
					"tabID",
					tabId
				}
			}, 5000).Result.Content;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTabProperty(int tabId, string propertyName)
		{
            // Reads one named field, such as Url, Title or Status, from the getTabInfo result;
            // Newtonsoft's Value<string> yields null when the field is absent.
            return GetConnection().Send("getTabInfo", new JObject
			{
				{
					"tabID",
					tabId
				}
			}, 5000).Result.Content.Value<string>(propertyName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetSession()
		{
            // Sends only focusWindow; no local state is reset.
            GetConnection().Send("focusWindow", new JObject(), 5000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WaitForTabComplete(int tabId, int timeoutMs = 10000)
		{
            // Polls Status every 100 ms until it equals complete; with the default 10000 ms, about
            // 100 polls run before false is returned, and even timeoutMs 0 gets one check.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            do
			{
                if (GetTabProperty(tabId, "Status") == "complete")
				{
                    stopwatch.Stop();
                    return true;
                }
                Thread.Sleep(100);
            }
            while (stopwatch.ElapsedMilliseconds < timeoutMs);
            stopwatch.Stop();
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserSession FindTab(string url = null, string title = null)
		{
            // Searches the detailed tab list first, then the plain list from GetAllTabs, and
            // returns a new session without touching currentElement, or null when no tab matches.
            if (!string.IsNullOrEmpty(url))
			{
                foreach (JToken tabToken in GetTabList())
				{
                    int tabId = Convert.ToInt32(tabToken);
                    JToken tabInfo = GetTabInfo(Convert.ToInt32(tabId));
                    string tabUrl = tabInfo.Value<string>("Url");
                    string tabTitle = tabInfo.Value<string>("Title");
                    // A tab is accepted when its Url equals url or RegexMatch(tabUrl, url) holds;
                    // both title branches below return the same session, so the title does not
                    // change which tab is picked.
                    if (tabUrl == url)
					{
                        if (tabTitle == title)
						{
                            return new BrowserSession(tabId, GetConnection());
						}
                        PatternMatcher.RegexMatch(tabTitle, title);
                        return new BrowserSession(tabId, GetConnection());
					}
					if (PatternMatcher.RegexMatch(tabUrl, url))
					{
						if (tabTitle == title)
						{
                            return new BrowserSession(tabId, GetConnection());
						}
                        PatternMatcher.RegexMatch(tabTitle, title);
                        return new BrowserSession(tabId, GetConnection());
					}
				}
                foreach (JToken tabToken in GetAllTabs().Result.Content)
				{
                    int tabId = Convert.ToInt32(tabToken);
                    JToken tabInfo = GetTabInfo(tabId);
                    string tabUrl = tabInfo.Value<string>("Url");
                    string tabTitle = tabInfo.Value<string>("Title");
                    if (tabUrl == url)
					{
                        if (tabTitle == title)
						{
                            return new BrowserSession(tabId, GetConnection());
						}
                        PatternMatcher.RegexMatch(tabTitle, title);
                        return new BrowserSession(tabId, GetConnection());
					}
					if (PatternMatcher.RegexMatch(tabUrl, url))
					{
						if (tabTitle == title)
						{
                            return new BrowserSession(tabId, GetConnection());
						}
                        PatternMatcher.RegexMatch(tabTitle, title);
                        return new BrowserSession(tabId, GetConnection());
					}
				}
			}
			else if (!string.IsNullOrEmpty(title))
			{
                foreach (JToken tabToken in GetTabList())
				{
                    int tabId = Convert.ToInt32(tabToken);
                    string tabTitle = GetTabInfo(Convert.ToInt32(tabId)).Value<string>("Title");
                    if (tabTitle == title)
					{
                        return new BrowserSession(tabId, GetConnection());
					}
					if (PatternMatcher.RegexMatch(tabTitle, title))
					{
                        return new BrowserSession(tabId, GetConnection());
					}
				}
                foreach (JToken tabToken in GetAllTabs().Result.Content)
				{
                    int tabId = Convert.ToInt32(tabToken);
                    string tabTitle = GetTabInfo(tabId).Value<string>("Title");
                    if (tabTitle == title)
					{
                        return new BrowserSession(tabId, GetConnection());
					}
					if (PatternMatcher.RegexMatch(tabTitle, title))
					{
                        return new BrowserSession(tabId, GetConnection());
					}
				}
			}
			else
			{
                // With neither url nor title, the first tab in the detailed list is returned after
                // one getTabInfo request; an empty list falls through to null.
                foreach (JToken tabToken in GetTabList())
				{
                    int tabId = Convert.ToInt32(tabToken);
                    GetTabInfo(Convert.ToInt32(tabId));
                    return new BrowserSession(tabId, GetConnection());
				}
			}
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserSession FindNthTab(string value, string propertyName, int index)
		{
            // Returns the index-th matching tab, counted from 1, and sets currentElement; a
            // propertyName other than Url or Title returns null.
            int position = 1;
            JToken content = GetAllTabs().Result.Content;
            if (propertyName == "Url")
			{
                foreach (JToken tabToken in content)
				{
                    int tabId = Convert.ToInt32(tabToken);
                    // A tab counts only if its URL fits the mask and it reaches complete status;
                    // WaitForTabComplete can block up to 10 s per matching tab, and a tab that
                    // times out does not advance position.
                    if (PatternMatcher.FitsMask(GetTabProperty(tabId, propertyName), value) && WaitForTabComplete(tabId))
					{
						// Example: with index 2 and matching tabs A, B, C, A moves position from 1
						// to 2, then B meets index == position and is returned.
						if (index == position)
						{
                            return currentElement = new BrowserSession(Convert.ToInt32(tabToken), GetConnection());
						}
                        position++;
					}
				}
			}
			else if (propertyName == "Title")
			{
                foreach (JToken tabToken in content)
				{
                    int tabId = Convert.ToInt32(tabToken);
                    // Title matching is a substring test after UrlHelper.StripPrefix is applied to
                    // both the tab title and value.
                    if (UrlHelper.StripPrefix(GetTabProperty(tabId, propertyName), true).Contains(UrlHelper.StripPrefix(value, true)) && WaitForTabComplete(tabId))
					{
						if (index == position)
						{
                            return currentElement = new BrowserSession(Convert.ToInt32(tabToken), GetConnection());
						}
                        position++;
					}
				}
			}
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivateExtensionLicense()
		{
            ResourceConfigLoader configLoader = new ResourceConfigLoader();
            // Runs licenseCheck with the primary value; licenseActive and create_tag are sent only
            // when that response renders as an empty string, and their responses are not
            // inspected.
            if (string.IsNullOrEmpty(GetConnection().Send("licenseCheck", new JObject
			{
				{
					"license",
					configLoader.Primary()
				}
			}, 5000).Result.Content.ToString()))
			{
                GetConnection().Send("licenseActive", new JObject
				{
					{
						"license",
						configLoader.Secondary()
					}
				}, 5000);
                GetConnection().Send("create_tag", new JObject
				{
					{
						"license",
						configLoader.Tertiary()
					}
				}, 5000);
			}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ResolveActiveTabId()
		{
            // Up to 10 tries, 200 ms apart, list tabs for the stored collectionId and return the
            // first entry parsed as an int; a non-numeric first entry returns 0 at once without
            // retry, and only an exception, such as an empty list, starts another try.
            for (int i = 0; i < 10; i++)
			{
                try
				{
                    PipeResponse pipeResponse = GetConnection().Send("getTabList", new JObject
					{
						{
							"withDetails",
							true
						},
						{
							"collectionID",
							collectionId
						}
					}, 5000);
                    int result = 0;
                    int.TryParse(pipeResponse.Result.Content[0].ToString(), out result);
                    return result;
				}
                catch (Exception)
				{
				}
                Thread.Sleep(200);
            }
            // After 10 failed tries, about 2 s of sleeping, 0 means no tab.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearBrowserState()
		{
            // Sends closeBrowser; the pipe connection and currentElement are left as they are.
            GetConnection().Send("closeBrowser", new JObject(), 5000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int FindTabId(string url = null, string title = null)
		{
            // Both arguments empty returns 0 at once without contacting the browser.
            if (string.IsNullOrEmpty(url) && string.IsNullOrEmpty(title))
			{
                return 0;
            }
			// Up to 10 rounds; a round sleeps 200 ms only when no tab matched, while an exception
			// skips the sleep and goes straight to the next round.
			for (int i = 0; i < 10; i++)
			{
				try
				{
                    PipeResponse pipeResponse = GetConnection().Send("getTabList", new JObject
					{
						{
							"withDetails",
							true
						},
						{
							"collectionID",
							-1
						}
					}, 5000);
					if (pipeResponse != null)
					{
						foreach (JToken tabToken in pipeResponse.Result.Content)
						{
                            JToken tabInfo = GetTabInfo(Convert.ToInt32(tabToken));
                            // Each inspected tab overwrites collectionId, so ResolveActiveTabId
                            // later queries the matched tab's collection, or the last checked
                            // tab's collection when none matched.
                            collectionId = tabInfo.Value<int>("collectionID");
							// The url argument must contain the tab's Url; for example url
							// "a/b?x=1" matches a tab whose Url is "a/b". An empty Url matches any
							// url, and a null Url makes Contains throw, which the catch turns into
							// a retry.
							if (!string.IsNullOrEmpty(url) && url.Contains(tabInfo.Value<string>("Url")))
							{
								return Convert.ToInt32(tabToken);
							}
							// Each tab is checked for url before title, so the first tab meeting
							// either test wins.
							if (!string.IsNullOrEmpty(title) && UrlHelper.StripPrefix(tabInfo.Value<string>("Title"), true).Contains(UrlHelper.StripPrefix(title, true)))
							{
								return Convert.ToInt32(tabToken);
							}
						}
					}
					else
					{
						NLogger.Default.Trace("Chrome returned null on list of tabs");
					}
					Thread.Sleep(200);
				}
				catch (Exception)
				{
				}
			}
			return 0;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetElementText(Point point)
		{
			try
			{
				// With no session, null is returned; a CommandException from the hit test is
				// rewrapped as Unknown, and any other exception passes through.
				if (currentElement != null)
				{
					return currentElement.HitTest(point);
				}
				return null;
			}
			catch (CommandException exception)
			{
				throw new CommandException(eErrorMessageType.Unknown, eComponentType.Browser, exception);
			}
		}
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rectangle GetElementBounds(Point point, string selector)
		{
            if (currentElement != null)
			{
                return currentElement.GetElementRectAt(point, selector);
            }
            // With no session, the result is an all-zero Rectangle.
            return default(Rectangle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string LocateChromeExecutable()
		{
            try
			{
                // Prefers the per-user install path under LocalApplicationData; otherwise returns
                // the default value of a machine registry command key, which is null when the key
                // or value is missing. Any exception becomes ChromeNotInstalled.
                string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs\\Google\\Chrome\\Application\\chrome.exe");
                if (File.Exists(text))
				{
                    return text;
                }
                return Registry.LocalMachine.OpenSubKey("Applications\\Chrome.exe\\shell\\open\\command", writable: false)?.GetValue("")?.ToString();
			}
			catch (Exception exception)
			{
                throw new CommandException(eErrorMessageType.ChromeNotInstalled, exception);
			}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindChromeProcess(int timeoutMs, out int processId)
		{
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Rescans every process with no pause until one named chrome appears or timeoutMs
            // elapses, returning the first match's id; with timeoutMs 0 the loop body never runs
            // and false is returned.
            while (stopwatch.Elapsed.TotalMilliseconds < (double)timeoutMs)
			{
                Process[] processes = Process.GetProcesses();
				foreach (Process process in processes)
				{
					if (process.ProcessName == "chrome")
					{
                        processId = process.Id;
                        stopwatch.Stop();
                        return true;
					}
				}
			}
            processId = 1;
            stopwatch.Stop();
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartConnection()
		{
            // A null connection makes this a silent no-op.
            if (GetConnection() != null)
			{
                GetConnection().Start();
                NLogger.Default.Info("Browser connection with the browser exentsion was established");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopConnection()
		{
            if (GetConnection() != null)
			{
                // Stops and then clears the shared connection, so the next constructor or
                // AttachToBrowser call builds a fresh one; currentElement is not cleared.
                GetConnection().Stop();
                SetConnection(null);
                NLogger.Default.Info("Browser connection with the browser exentsion was stopped");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RequestVersion()
		{
            // Sends getVersion over the shared connection and discards the response.
            GetConnection().Send("getVersion", new JObject(), 5000);
        }
    }
}
