/*
 * Locates an Internet Explorer window whose page title, and optionally its URL, matches the
 * criteria in a JSON object, then brings that window to the foreground. DoSwitchWebBrowser first
 * checks the browser found under screen points through WM_HTML_GETOBJECT, using
 * DoFindCurrentWebBrowser and DoFindWebBrowser. If that browser does not match, it enumerates
 * top-level IEFRAME windows with EnumWindowCallback, switches to each candidate with
 * DoSwitchWindow and probes again. The enumeration passes its data through the static fields
 * sTitle, sHwnd and sArrayWnd, which all instances share. Titles and expected URLs are first
 * compared exactly and then used as regular expression patterns.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;
using HtmlAgilityPack;
using System.Threading;
using SHDocVw;
using System.Web;
using System.Xml.XPath;
using System.Linq;

namespace CYVARO.RPA.IE
{
	/// <summary>
	/// An instance holds the JSON criteria and the COM interface and service identifiers used by
	/// the probe; the Win32 imports and the enumeration state are static.
	/// </summary>
	public class SwitchIEWebbrowser
	{
		#region Variable, Const

		/// <summary>
		/// Handles of IEFRAME windows already switched to and rejected during the current
		/// DoSwitchWebBrowser call; EnumWindowCallback skips them, so each pass yields a new
		/// candidate.
		/// </summary>
		public static List<IntPtr> sArrayWnd = new List<IntPtr>();

		/// <summary>
		/// Signature for EnumWindows callbacks; returning false stops the enumeration, which is how
		/// EnumWindowCallback reports a hit.
		/// </summary>
		public delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

		/// <summary>
		/// Local declaration of the COM IServiceProvider, distinct from System.IServiceProvider;
		/// QueryService asks the object for service guidService and returns its interface riid,
		/// which is how the browser and shell objects behind an HTML document are reached.
		/// </summary>
		[ComImportAttribute(), GuidAttribute("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IServiceProvider
		{
			void QueryService(
				ref Guid guidService,
				ref Guid riid,
				[MarshalAs(UnmanagedType.Interface)] out Object ppvObject);
		}

		/// <summary>
		/// COM IOleWindow; only GetWindow is called, to get the shell browser's window handle whose
		/// rectangle is reported.
		/// </summary>
		[ComImportAttribute(), GuidAttribute("00000114-0000-0000-C000-000000000046"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IOleWindow
		{
			void GetWindow(out IntPtr phwnd);
			void ContextSensitiveHelp([InAttribute] bool fEnterMode);
		}

		[DllImport("user32.dll")]
		private static extern int SendMessageA(IntPtr hwnd, int wMsg, int wParam, StringBuilder lParam);

		[DllImport("user32.dll")]
		private static extern int EnumWindows(EnumWindowsProc ewp, int lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetClassName(IntPtr hWnd, StringBuilder strText, int maxCount);

		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(int hWnd);

		[DllImport("user32.dll")]
		private static extern int GetWindowTextLength(int hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindow(string sClass, string sWindow);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool ShowWindow(IntPtr hwnd, uint nCmdShow);

		[DllImport("user32.dll")]
		private static extern int GetSystemMetrics(int nIndex);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool SetCursorPos(int X, int Y);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int procId);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern int GetCurrentThreadId();

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool AttachThreadInput(int idAttach, int idAttachTo, int fAttach);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern int LoadLibrary(string lpLibFileName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int RegisterWindowMessage(string message);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessageTimeout(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, out UIntPtr lpdwResult);

		/// <summary>
		/// The PreserveSig = false overload throws on a failing HRESULT and returns the object; the
		/// int-returning overloads below return the HRESULT and deliver the object through the out
		/// or ref parameter.
		/// </summary>
		[DllImport("oleacc.dll", CharSet = CharSet.Auto, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public static extern Object ObjectFromLresult(
			UIntPtr lResult,
			[MarshalAs(UnmanagedType.LPStruct)] Guid refiid,
			IntPtr wParam);
		[DllImport("oleacc.dll", ExactSpelling = true, SetLastError = true)]
		public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, out IServiceProvider ppvObject);

		[DllImport("oleacc.dll", ExactSpelling = true, SetLastError = true)]
		public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, out MSHTML.IHTMLDocument2 ppvObject);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, int lParam);

		[DllImport("oleacc.dll")]
		public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, [In, Out, MarshalAs(UnmanagedType.Interface)] ref object ppvObject);

		[DllImport("user32.dll")]
		public static extern int GetWindowRect(IntPtr hWnd, out HTMLRectEX lpRect);

		[DllImport("user32.dll")]
		public static extern IntPtr GetTopWindow(IntPtr hWnd);

		#endregion

		#region SwitchIEWebbrowser 생성자

		/// <summary>
		/// Both constructors fill the same identifier fields from the GUID attributes of the
		/// interop interfaces; these fields are not set anywhere else, so an instance must come
		/// from one of the constructors before probing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SwitchIEWebbrowser()
		{
			IID_IWebBrowser2 = typeof(IWebBrowser2).GUID;
			IID_IServiceProvider = typeof(IServiceProvider).GUID;
			IID_IHTMLDocument2 = typeof(MSHTML.IHTMLDocument2).GUID;
			IID_IHTMLWindow2 = typeof(MSHTML.IHTMLWindow2).GUID;
			IID_IOleWindow = typeof(IOleWindow).GUID;
			SID_SWebBrowserApp = typeof(IWebBrowserApp).GUID;
			// Service identifier for the shell browser, built from numeric parts; DoFindWebBrowser
			// uses it as the service id for the IOleWindow query.
			SID_SShellBrowser = new Guid(2895412402, 45555, 4562, 128, 160, 0, 192, 79, 217, 81, 225);
		}

		/// <summary>
		/// Use this constructor before calling DoSwitchWebBrowser, which reads _jsonWnd without a
		/// null check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SwitchIEWebbrowser(JObject jsonWnd)
		{
			IID_IWebBrowser2 = typeof(IWebBrowser2).GUID;
			IID_IServiceProvider = typeof(IServiceProvider).GUID;
			IID_IHTMLDocument2 = typeof(MSHTML.IHTMLDocument2).GUID;
			IID_IHTMLWindow2 = typeof(MSHTML.IHTMLWindow2).GUID;
			IID_IOleWindow = typeof(IOleWindow).GUID;
			SID_SWebBrowserApp = typeof(IWebBrowserApp).GUID;
			SID_SShellBrowser = new Guid(2895412402, 45555, 4562, 128, 160, 0, 192, 79, 217, 81, 225);
			_jsonWnd = jsonWnd;
		}

		#endregion

		/// <summary>
		/// Window criteria with optional string keys title and url; a missing or empty title makes
		/// DoSwitchWebBrowser return true at once.
		/// </summary>
		public JObject _jsonWnd { get; set; }

		#region WebBrowser Switch

		//*******************************************************************
		// WebBrowser Find and Switcher
		//*******************************************************************
		public Guid IID_IWebBrowser2;
		public Guid IID_IServiceProvider;
		public Guid IID_IHTMLDocument2;
		public Guid IID_IHTMLWindow2;
		public Guid IID_IOleWindow;
		public Guid SID_SWebBrowserApp;
		public Guid SID_SShellBrowser;

		public const int WM_GETTEXT = 13;
		public const int SMTO_ABORTIFHUNG = 2;
		public const int SW_SHOWMAXIMIZED = 3;

		/// <summary>
		/// Result slot of EnumWindowCallback: reset to zero before each EnumWindows call and set to
		/// the first accepted handle that is not in sArrayWnd.
		/// </summary>
		public static IntPtr sHwnd = new IntPtr();
		public static string sTitle; //예) About WatchGuard - Windows Internet Explorer

		/// <summary>
		/// Called by EnumWindows for each top-level window. Reads up to 256 characters of title and
		/// class, accepts an IEFRAME window whose title equals sTitle or matches it as a regular
		/// expression, and returns false to stop the enumeration once one is accepted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool EnumWindowCallback(IntPtr hWnd, int lParam)
		{
			StringBuilder sbTitle = new StringBuilder(256);
			StringBuilder sbClass = new StringBuilder(256);
			GetWindowText(hWnd, sbTitle, 256);
			GetClassName(hWnd, sbClass, 256);

			// sTitle is run through DoChangeTitleIE again on every callback, and the window title
			// through DoChangeBuildStringTitleIE, before either one is compared.
			RegMatchTextChange.DoChangeTitleIE(ref sTitle);
			RegMatchTextChange.DoChangeBuildStringTitleIE(ref sbTitle);

			bool bBlank = false;
			if (sbTitle.ToString() == "")
			{
				bBlank = true;
			}

			// Windows of class #32770 are maximised whenever the enumeration reaches them,
			// whatever their title, as long as it has not yet stopped at a match.
			if (sbClass.ToString().ToUpper() == "#32770")
			{
				ShowWindow(hWnd, SW_SHOWMAXIMIZED);
			}

			if (sbClass.ToString().ToUpper() == "IEFRAME" && sbTitle.ToString() != "" && !bBlank)
			{
				string strTitle = string.Format("{0}", sbTitle.ToString());
				// An equality test is tried first; otherwise sTitle serves as a regex pattern, so
				// a value such as Order.* accepts any title that contains Order.
				if (strTitle.CompareTo(sTitle) == 0)
				{
					var index1 = 0;
					for (; index1 < sArrayWnd.Count; index1++)
					{
						if (hWnd == sArrayWnd[index1])
							break;
					}
					// index1 reaching Count means the handle is not in sArrayWnd; a match that was
					// already rejected is passed over and the enumeration continues.
					if (index1 == sArrayWnd.Count)
					{
						sHwnd = hWnd;
						return false;
					}
				}
				else
				{
					try
					{
						// An invalid pattern throws inside IsMatch; the empty catch skips this
						// window and the enumeration goes on.
						string szRegex = string.Format("{0}", sTitle);
						if (System.Text.RegularExpressions.Regex.IsMatch(strTitle, szRegex))
						{
							var index2 = 0;
							for (; index2 < sArrayWnd.Count; index2++)
							{
								if (hWnd == sArrayWnd[index2])
									break;
							}
							if (index2 == sArrayWnd.Count)
							{
								sHwnd = hWnd;
								return false;
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true when the target window ends up in front or when no title is given. It
		/// probes the browser under the screen first; if that fails, it enumerates IEFRAME
		/// candidates, switches to each one and probes again, for up to 11 rounds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool DoSwitchWebBrowser()
		{
			string strTitle = string.Format("");
			if (_jsonWnd.ContainsKey("title"))
			{
				strTitle = _jsonWnd["title"].ToString();
			}
			string strUrl = string.Format("");
			if (_jsonWnd.ContainsKey("url"))
			{
				strUrl = _jsonWnd["url"].ToString();
			}

			if(strTitle.Length > 0)
			{
				RegMatchTextChange.DoChangeTitleIE(ref strTitle);

				// Fast path: if the browser found by screen probing already matches, only
				// ptrTarget, the window found under the probe point, is brought forward.
				MSHTML.IHTMLDocument2 currentDoc = null;
				IntPtr ptrTarget = new IntPtr();
				//현재 띄워진 WebBrowser 와 매치되면 이 함수는 넘어간다
				if (DoFindCurrentWebBrowser(strTitle, strUrl, ref currentDoc, ref ptrTarget))
				{
					DoSwitchWindow(ptrTarget);
					return true;
				}

				int nSwitch = 0;

				// Rejected handles left over from an earlier call are discarded here.
				sArrayWnd.Clear();
				do
				{
					bool bCoded = false;
					sTitle = string.Format("{0}", strTitle);
					sHwnd = IntPtr.Zero; //초기화

					//IE8 이전 버전 Switch 구현 코드
					EnumWindows(new EnumWindowsProc(EnumWindowCallback), 0);
					// Nothing matched and nothing was tried before, so no window with this title
					// exists and the method fails.
					if (sHwnd == (IntPtr)0 && sArrayWnd.Count == 0)
					{
						return false;
					}
					else if (sHwnd == (IntPtr)0 && sArrayWnd.Count > 0)
					{
						// No new candidate was found, but earlier ones were rejected; the first
						// one tried is switched to and accepted without another check. Example: A
						// fails the probe and is added, the next pass finds nothing, so A is
						// brought forward and true is returned.
						sHwnd = sArrayWnd[0];
						bCoded = true;
					}
					DoSwitchWindow(sHwnd);
					NLogger.Default.Trace(string.Format("Attention: {0}, {1}: 지정한 타이틀을 가진 창이 없어서 오류! \n", strTitle, strUrl));

					MSHTML.IHTMLDocument2 htmlDoc2 = null;
					IntPtr ptrTarget2 = new IntPtr();
					// After the switch, the screen is probed again; the page now in front must
					// match the title and URL unless bCoded forces success.
					if (DoFindCurrentWebBrowser(strTitle, strUrl, ref htmlDoc2, ref ptrTarget2) || bCoded)
					{
						NLogger.Default.Trace(string.Format("{0}:{1}--DoFindCurrentWebBrowser  PASS!\n", strUrl, nSwitch));
						return true;
					}

					NLogger.Default.Trace(string.Format("{0}:{1}--DoFindCurrentWebBrowser  FAIL!\n", strUrl, nSwitch));

					// Adding the handle makes the next EnumWindows pass skip it. nSwitch runs from
					// 0 to 10, so at most 11 candidates are tried before the method returns false.
					sArrayWnd.Add(sHwnd);
					nSwitch++;

				} while (nSwitch <= 10);
			}
			else
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes the browser or document found by DoFindWebBrowser and checks its title, and also
		/// its URL when strUrl is non-empty; htmlDoc2 and ptrTarget are written for the caller. An
		/// exact title match with a wrong URL returns false at once, without the regex test.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool DoFindCurrentWebBrowser(string strTitle, string strUrl, ref MSHTML.IHTMLDocument2 htmlDoc2, ref IntPtr ptrTarget)
		{
			// nLoopCount starts at 1 and is incremented before the test, so the body runs a single
			// time.
			int nLoopCount = 1;
			while (true)
			{
				double screenX = 1;
				double screenY = 1;
				HTMLRectEX rect;

				IWebBrowser2 webBrowser = DoFindWebBrowser(ref screenX, ref screenY, out rect, ref htmlDoc2, ref ptrTarget);

				if (webBrowser != null || htmlDoc2 != null)
				{
					string strCurrentTitle = "";
					string strWebTitle = "";

					if (webBrowser != null)
					{
						try
						{
							htmlDoc2 = webBrowser.Document as MSHTML.IHTMLDocument2;
							StringBuilder sbTitle = new StringBuilder(255);
							// Window text read through WM_GETTEXT, up to 255 characters, becomes
							// the title when the document title is empty.
							SendMessageA(new IntPtr((int)webBrowser.HWND), WM_GETTEXT, 255, sbTitle);
							RegMatchTextChange.DoChangeBuildStringTitleIE(ref sbTitle);

							if (htmlDoc2.title != "")
							{
								strCurrentTitle = htmlDoc2.title;
							}
							else
							{
								strCurrentTitle = sbTitle.ToString();
							}
							RegMatchTextChange.DoChangeTitleIE(ref strCurrentTitle);

							strWebTitle = string.Format("{0}", strTitle);
						}
						catch (Exception)
						{
							// If reading the title or the window text throws, only the document
							// title is used; if there is no document, the result is no match.
							htmlDoc2 = webBrowser.Document as MSHTML.IHTMLDocument2;
							if (htmlDoc2 == null)
								return false;

							strCurrentTitle = htmlDoc2.title;
							RegMatchTextChange.DoChangeTitleIE(ref strCurrentTitle);

							strWebTitle = string.Format("{0}", strTitle);
						}
					}
					else
					{
						// Document-only result from the fallback path of DoFindWebBrowser, where
						// no IWebBrowser2 was obtained.
						strCurrentTitle = htmlDoc2.title;
						RegMatchTextChange.DoChangeTitleIE(ref strCurrentTitle);

						strWebTitle = string.Format("{0}", strTitle);
					}

					string strCurrentUrl = htmlDoc2.url;
					//			strCurrentTitle: 페이지 타이틀

					NLogger.Default.Trace(string.Format("({0})--({1})", strWebTitle, strCurrentTitle));
					// Exact comparison comes first; an empty strUrl skips the URL test.
					if (strWebTitle.CompareTo(strCurrentTitle) == 0)
					{
						if (strUrl == "" || DoCheckURL(strUrl, strCurrentUrl))
						{
							return true;
						}
						else return false;
					}
					else
					{
						try
						{
							// The expected title is the pattern and the page title is the input; a
							// malformed pattern is logged and counts as no match.
							if (Regex.IsMatch(strCurrentTitle, strWebTitle))
							{
								if (strUrl == "" || DoCheckURL(strUrl, strCurrentUrl))
								{
									return true;
								}
								else return false;
							}
						}
						catch (Exception)
						{
							NLogger.Default.Trace(string.Format("DoFindCurrentWebBrowser Exception msg: 정규식 오류!"));
						}
					}
				}
				else if(webBrowser == null)
				{
					NLogger.Default.Trace(string.Format("DoFindCurrentWebBrowser Exception msg: IW2 == null"));
				}
				nLoopCount++;
				if (nLoopCount > 1)
					break;

				Thread.Sleep(50); //창 전환 0.05초 대기
			}

			return false;
		}

		/// <summary>
		/// Searches for an HTML document under points of the primary screen, starting at its centre
		/// and sweeping outwards in a cross. On success it returns the IWebBrowser2, or null with
		/// htmlDoc2 set from the fallback path, sets ptrTarget to the window under the point, and
		/// may fill rect and the device-to-logical DPI ratios. After one full sweep without a hit
		/// it returns null with htmlDoc2 null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IWebBrowser2 DoFindWebBrowser(ref double dx_lx, ref double dy_ly, out HTMLRectEX rect, ref MSHTML.IHTMLDocument2 htmlDoc2, ref IntPtr ptrTarget)
		{
			// Indices 0 and 1 are the primary screen width and height in pixels (SM_CXSCREEN,
			// SM_CYSCREEN).
			int nWidth = GetSystemMetrics(0);
			int nHeight = GetSystemMetrics(1);

			int width = nWidth / 2;
			int height = nHeight / 2;

			rect = default(HTMLRectEX);
			rect.Top = 0;
			rect.Bottom = 0;
			rect.Left = 0;
			rect.Right = 0;

			int nLoop = 0;
			int sx = width;
			int sy = height;

			int nWay = 1;

			IWebBrowser2 ie = null;
			htmlDoc2 = null;

			while (true)
			{
				if (nLoop >= 1)
					break;

				if (ie == null && htmlDoc2 == null)
				{
					try
					{
						// The window under the probe point receives the registered
						// WM_HTML_GETOBJECT message; a non-zero result refers to its HTML
						// document, which ObjectFromLresult turns into an interface.
						IntPtr ptrMouse = WindowFromPoint(sx, sy);
						int WM_HTML_GETOBJECT = 0;

						WM_HTML_GETOBJECT = RegisterWindowMessage("WM_HTML_GETOBJECT");

						UIntPtr obj = UIntPtr.Zero;
						// SMTO_ABORTIFHUNG with a 500 ms timeout keeps a hung window from blocking
						// the sweep; a timeout leaves obj at zero and the point is skipped.
						SendMessageTimeout(ptrMouse, WM_HTML_GETOBJECT, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 500, out obj);

						if (obj.ToUInt32() != 0)
						{
							IServiceProvider ptrSP = null;

							ObjectFromLresult((int)obj.ToUInt32(), ref IID_IServiceProvider, 0, out ptrSP);
							if (ptrSP != null)
							{
								object tmpWnd;
								// If the service yields no IWebBrowser2, reading ie.HWND throws
								// and the catch branch below handles this point.
								ptrSP.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out tmpWnd);
								ie = tmpWnd as IWebBrowser2;
								int hWnd = ie.HWND;

								Guid IID_IOleWindow = this.IID_IOleWindow;
								object ppvObject;
								// The shell browser's own window supplies the rectangle reported
								// in rect; without it rect stays zeroed.
								ptrSP.QueryService(ref SID_SShellBrowser, ref IID_IOleWindow, out ppvObject);
								IOleWindow wnd = ppvObject as IOleWindow;
								if (wnd != null)
								{
									IntPtr shellWindow = (IntPtr)0;
									wnd.GetWindow(out shellWindow);
									if (shellWindow != (IntPtr)0)
									{
										GetWindowRect(shellWindow, out rect);
									}
								}

								object tmpHtmlWnd = null;

								Guid guidService = IID_IHTMLWindow2;

								// The same GUID serves as both service id and interface id to get
								// the page's IHTMLWindow2, whose screen object supplies the DPI
								// values.
								ptrSP.QueryService(ref guidService, ref guidService, out tmpHtmlWnd);

								MSHTML.IHTMLWindow2 wheel = tmpHtmlWnd as MSHTML.IHTMLWindow2;

								if (wheel != null)
								{
									MSHTML.IHTMLScreen2 tmpScreen = wheel.screen as MSHTML.IHTMLScreen2;
									if (tmpScreen != null)
									{
										Int64 nDeviceX = 0;
										Int64 nDeviceY = 0;
										Int64 nLogicalX = 0;
										Int64 nLogicalY = 0;

										nDeviceX = (Int64)tmpScreen.deviceXDPI;
										nDeviceY = (Int64)tmpScreen.deviceYDPI;
										nLogicalX = (Int64)tmpScreen.logicalXDPI;
										nLogicalY = (Int64)tmpScreen.logicalYDPI;

										// Ratio of device DPI to logical DPI: device 144 and
										// logical 96 give 1.5. The caller's value of 1 stays when
										// no screen object is available.
										dy_ly = (double)nDeviceY / (double)nLogicalY;
										dx_lx = (double)nDeviceX / (double)nLogicalX;
									}
								}

								ptrTarget = ptrMouse;
								return ie;
							}
						}
					}
					catch (Exception)
					{
						//모니터 해상도 변경에 따른 처리 실패 시 대비
						ie = null;

						// Fallback: probes the same point again, records that window's rectangle,
						// and asks only for IHTMLDocument2.
						IntPtr sPtr = WindowFromPoint(sx, sy);
						GetWindowRect(sPtr, out rect);

						int WM_HTML_GETOBJECT = 0;
						WM_HTML_GETOBJECT = RegisterWindowMessage("WM_HTML_GETOBJECT");

						UIntPtr obj = UIntPtr.Zero;
						SendMessageTimeout(sPtr, WM_HTML_GETOBJECT, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 500, out obj);

						if (obj.ToUInt32() != 0)
						{

							ObjectFromLresult((int)obj.ToUInt32(), ref IID_IHTMLDocument2, 0, out htmlDoc2);
							if (htmlDoc2 != null)
							{
								MSHTML.IHTMLWindow2 wnd = htmlDoc2.parentWindow;

								if (wnd != null)
								{
									IServiceProvider ptrSP = wnd as IServiceProvider;

									try
									{
										object tmpHtmlWnd = null;

										Guid guidService = IID_IHTMLWindow2;
										ptrSP.QueryService(ref guidService, ref guidService, out tmpHtmlWnd);

										MSHTML.IHTMLWindow2 wheel = tmpHtmlWnd as MSHTML.IHTMLWindow2;
										if (wheel != null)
										{
											// htmlDoc2 is replaced by the document of the window
											// returned by the service query.
											htmlDoc2 = wheel.document;

											MSHTML.IHTMLScreen2 tmpScreen = wheel.screen as MSHTML.IHTMLScreen2;
											if (tmpScreen != null)
											{
												Int64 nDeviceX = 0;
												Int64 nDeviceY = 0;
												Int64 nLogicalX = 0;
												Int64 nLogicalY = 0;

												nDeviceX = (Int64)tmpScreen.deviceXDPI;
												nDeviceY = (Int64)tmpScreen.deviceYDPI;
												nLogicalX = (Int64)tmpScreen.logicalXDPI;
												nLogicalY = (Int64)tmpScreen.logicalYDPI;

												dy_ly = (double)nDeviceY / (double)nLogicalY;
												dx_lx = (double)nDeviceX / (double)nLogicalX;
											}
										}
										ptrTarget = sPtr;
										// ie is null here, so the caller gets its result only
										// through htmlDoc2 and ptrTarget; if the service query
										// throws, the point is dropped and the sweep continues.
										return ie;
									}
									catch
									{

									}
								}
							}
						}
					}
				}

				// A document that did not lead to a return is dropped here, so the probe point
				// keeps moving and nLoop keeps counting.
				htmlDoc2 = null;
				if (ie == null)
				{
					if (htmlDoc2 == null)
					{
						// Sweep on a 1920 x 1080 screen: arm 1 probes upwards from (960, 540) in
						// 25-pixel steps until y reaches 0 or less, arm 2 goes left, arm 3 goes
						// right until x >= 1920, arm 4 goes down until y >= 1080, and each arm
						// restarts at the centre.
						if (nWay == 1)
						{
							sy = sy - 25;
							if (sy <= 0)
							{
								nWay = 2;
								sx = width;
								sy = height;
							}
							Thread.Sleep(1);
						}
						else if (nWay == 2)
						{
							sx = sx - 25;
							if (sx <= 0)
							{
								nWay = 3;
								sx = width;
								sy = height;
							}
							Thread.Sleep(1);
						}
						else if (nWay == 3)
						{
							sx = sx + 25;
							if (sx >= nWidth)
							{
								nWay = 4;
								sx = width;
								sy = height;
							}
							Thread.Sleep(1);
						}
						else if (nWay == 4)
						{
							sy = sy + 25;
							if (sy >= nHeight)
							{
								nWay = 5;
								sx = width;
								sy = height;
							}
							Thread.Sleep(1);
						}
						else
						{
							// After the fourth arm nLoop becomes 1 and the loop ends at the next
							// test, so each call probes one full cross.
							nWay = 1;
							sx = width;
							sy = height;
							nLoop++;
							Thread.Sleep(1);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Brings hWnd to the foreground unless it is already first in the Z-order, then waits 250
		/// ms.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DoSwitchWindow(IntPtr hWnd)
		{
			IntPtr wndMain = GetTopWindow(IntPtr.Zero); //Z-Order 기준

			int xProcID;
			GetWindowThreadProcessId(hWnd, out xProcID);

			int wndProcId;
			GetWindowThreadProcessId(wndMain, out wndProcId);

			// Only the first window in the Z-order is compared: if it is the target itself, the
			// target is in front and nothing is done; another window of the same process is not.
			if (hWnd != wndMain)
			{
				const int SWP_NOSIZE = 0x0001; //cx, cy가 무시되고 기존 윈도우의 크기가 사용된다.
				const int SWP_NOMOVE = 0x0002; //X, Y가 무시되고 기존 윈도우의 위치가 사용된다.
				const int HWND_TOPMOST = -1;
				const int HWND_NOTOPMOST = -2;

				IntPtr hWndInsertAfter = new IntPtr(); //Z-Order의 handle

				IntPtr ptrTarget = hWnd;

				int appThread = 0;
				int curThread = 0;

				IntPtr hForegroundWindow = GetForegroundWindow();

				appThread = GetCurrentThreadId();
				curThread = GetWindowThreadProcessId(hForegroundWindow, out wndProcId);

				// The input of the thread that owns the current foreground window is attached to
				// this thread during the switch, so that SetForegroundWindow can act from this
				// process; it is detached again afterwards.
				AttachThreadInput(curThread, appThread, 1);
				hWndInsertAfter = (IntPtr)HWND_TOPMOST;
				uint uFlags = SWP_NOMOVE | SWP_NOSIZE;
				// Setting the window topmost and then clearing topmost raises it above other
				// windows without leaving it always on top; SWP_NOMOVE and SWP_NOSIZE make the
				// zero coordinates ignored.
				SetWindowPos(ptrTarget, hWndInsertAfter, 0, 0, 0, 0, uFlags);

				hWndInsertAfter = (IntPtr)HWND_NOTOPMOST;
				SetWindowPos(ptrTarget, hWndInsertAfter, 0, 0, 0, 0, uFlags);
				SetForegroundWindow(ptrTarget);
				AttachThreadInput(curThread, appThread, 0);

				Thread.Sleep(250); //0.25초동안 창 정지 및 에러방지

				NLogger.Default.Trace(string.Format("DoSwitchWindow: {0}, handle: {1}", "CMD_WARN", hWnd));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool DoCheckURL(string strUrl1, string strUrl2)
		{
			NLogger.Default.Trace(strUrl1 + "--" + strUrl2);

			string strUrl4Compare1 = string.Format("{0}", strUrl1.ToLower());
			strUrl4Compare1 = string.Format("{0}", strUrl4Compare1);

			string strUrl4Compare2 = string.Format("{0}", strUrl2.ToLower());
			strUrl4Compare2 = string.Format("{0}", strUrl4Compare2);

			// The first 8 or 7 characters are cut whenever the scheme text occurs anywhere in the
			// string, so the scheme is expected at the start.
			if (strUrl4Compare1.IndexOf("https://") >= 0)
			{
				strUrl4Compare1 = strUrl4Compare1.Substring(8, strUrl4Compare1.Length - 8).Replace("~", "/");
			}
			else if (strUrl4Compare1.IndexOf("http://") >= 0)
			{
				strUrl4Compare1 = strUrl4Compare1.Substring(7, strUrl4Compare1.Length - 7).Replace("~", "/");
			}

			if (strUrl4Compare2.IndexOf("https://") >= 0)
			{
				strUrl4Compare2 = strUrl4Compare2.Substring(8, strUrl4Compare2.Length - 8).Replace("~", "/");
			}
			else if (strUrl4Compare2.IndexOf("http://") >= 0)
			{
				strUrl4Compare2 = strUrl4Compare2.Substring(7, strUrl4Compare2.Length - 7).Replace("~", "/");
			}

			// Each string must be non-empty at this point, because its last character is read at
			// Length - 1.
			if (strUrl4Compare1.Substring(strUrl4Compare1.Length - 1, 1) != "/")
				strUrl4Compare1 = strUrl4Compare1 + "/";

			if (strUrl4Compare2.Substring(strUrl4Compare2.Length - 1, 1) != "/")
				strUrl4Compare2 = strUrl4Compare2 + "/";

			NLogger.Default.Trace(strUrl4Compare1 + "--" + strUrl4Compare2);

			if (strUrl4Compare1 == strUrl4Compare2)
			{
				return true;
			}
			else
			{
				// Characters such as . and ? in the expected URL act as regex syntax; a malformed
				// pattern throws out of this method.
				if (Regex.IsMatch(strUrl4Compare2, strUrl4Compare1))
				{
					return true;
				}
				else return false;
			}
		}

		#endregion
	}
}
