/*
 * Lets the automation framework's generic node interfaces act on one SAP GUI scripting control,
 * identified by its scripting id path (UserDefinedID) and paired with a UI Automation element.
 * Most operations first call AttachSession, which finds the SAP GUI application through the
 * running object table and stores the last session of its first connection in the static
 * SharedSession shared by all nodes. The control is then looked up again by id, and a handler from
 * SapNodeResolver reads or writes it through an ApplicationContext that holds the session and the
 * path. A node comes either from a screen point (FindByPosition2, then TryCreateNode) or from a
 * selector string (the string constructor, then FindAll). Mouse actions with operateType 0 drive
 * the control through scripting, and other values move the real cursor relative to the control's
 * screen bounds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.SAP;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Interop.SapROTWr;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ParamTables;
using Sap.Handlers.Button;
using sapfewse;
using wQQNukFM9K5YXjRvSaB;
using Sap.Handlers;
using SAPSelectorItem = CYVARO.RPA.SAP.SAPSelectorItem;

namespace SapGuiAutomation
{
	internal class SapGuiNode : Selector, IGuiNode_6_1_0, IGuiWebNode, IGuiNode, IGuiNode_MouseExtension, IGuiNode_InputExtension, IGuiNode_GetElementSelectExtension, IGuiSAPNode
	{
		/// <summary>
		/// One session for every node, replaced on each AttachSession call, so all nodes act on the
		/// session attached most recently.
		/// </summary>
		internal static GuiSession SharedSession;

		/// <summary>
		/// Supplies the process id for the process properties and the selector, and the native
		/// handle for WindowHandle; it is null for nodes made by the string constructor.
		/// </summary>
		internal AutomationElement UiaElement;

		/// <summary>
		/// Set by the first constructor and replaced by FindAll. SetElementCheck and
		/// SetElementSelect use this stored component, while most other operations look the control
		/// up again by UserDefinedID.
		/// </summary>
		private GuiComponent _component;

		/// <summary>
		/// Scripting id path passed to SharedSession.FindById and stored as the path of every
		/// ApplicationContext.
		/// </summary>
		private string _userDefinedId;

		private string _idx;

		private string _processName;

		private string _processFullPath;

		/// <summary>
		/// Screen bounds filled by TryCreateNode, or filled on first use by GetClickablePoint when
		/// still empty.
		/// </summary>
		private Rectangle _boundingRectangle;

		/// <summary>
		/// Cached selector text: the string constructor stores its input here, and NodeSelector or
		/// TableNodeSelector builds it when empty.
		/// </summary>
		private string _nodeSelector;

		public string UserDefinedID
		{
			get
			{
				return _userDefinedId;
			}
			set
			{
				_userDefinedId = value;
			}
		}

		public string Idx
		{
			get
			{
				return _idx;
			}
			set
			{
				_idx = value;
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
				return "";
			}
		}

		public string ControlType
		{
			get
			{
				return _component.Type;
			}
		}

		public string Name
		{
			get
			{
				return _component.Name;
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

		public string ProcessName
		{
			get
			{
				// Looked up once. A failure, including a null UiaElement, caches the empty string,
				// so later reads do not try again.
				if (_processName == null)
				{
					try
					{
						string processName = UiCommon.GetProcessName(UiaElement.Properties.ProcessId.Value);
						_processName = processName;
					}
					catch (Exception)
					{
						_processName = "";
					}
				}
				return _processName;
			}
		}

		public string ProcessFullPath
		{
			get
			{
				if (_processFullPath == null)
				{
					try
					{
						string processFullPath = UiCommon.GetProcessFullPath(UiaElement.Properties.ProcessId.Value);
						_processFullPath = processFullPath;
					}
					catch (Exception)
					{
						_processFullPath = "";
					}
				}
				return _processFullPath;
			}
		}

		public IntPtr WindowHandle
		{
			get
			{
				try
				{
					// Returns the handle only when UIA reports the property as supported, and
					// IntPtr.Zero in every other case, including exceptions.
					if (UiaElement.Properties.NativeWindowHandle.IsSupported)
					{
						return UiaElement.Properties.NativeWindowHandle.ValueOrDefault;
					}
					return IntPtr.Zero;
				}
				catch (Exception)
				{
					return IntPtr.Zero;
				}
			}
		}

		public IGuiNode Parent
		{
			get
			{
				// Builds a new node on each read around the scripting parent, sharing this node's
				// UIA element. The new node has no UserDefinedID or bounds set.
				return new SapGuiNode((GuiComponent)_component.Parent, UiaElement);
			}
		}

		public IGuiNode AutomationElementParent
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public Rectangle BoundingRectangle
		{
			get
			{
				return _boundingRectangle;
			}
			set
			{
				_boundingRectangle = value;
			}
		}

		public List<IGuiNode> Children
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool IsTopLevelWindow
		{
			get
			{
				try
				{
					// True when the UIA parent is the root, whose own parent is null, so the
					// element is a direct child of the desktop.
					return UiaElement.Parent != null && UiaElement.Parent.Parent == null;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public string NodeSelector
		{
			get
			{
				string value;
				// Built only while the cache is empty. BuildSelector appends items to this
				// selector, so caching keeps later reads from adding the same two items again.
				if (string.IsNullOrEmpty(_nodeSelector))
				{
					_nodeSelector = BuildSelector();
					string modulePath = null;
					value = ExtractViewData.GetMainModuleFilepath(UiaElement.Properties.ProcessId.Value, out modulePath);
					_nodeSelector = ExtractViewData.AddCommonProps(_nodeSelector, eGuiType.SAP, value, null, null, null, modulePath);
				}
				return _nodeSelector;
			}
		}

		/// <summary>
		/// The parameter accepts any scripting component, not only a session. Bounds and id are
		/// left unset for the caller to fill.
		/// </summary>
		public SapGuiNode(GuiComponent session, AutomationElement element)
		{
			_component = session;
			UiaElement = element;
		}

		/// <summary>
		/// Used as a search template: FindAll and FindMainWindowElement read their filters from the
		/// selector items of an instance built this way.
		/// </summary>
		public SapGuiNode(string name)
			: base(name, null)
		{
			_nodeSelector = name;
		}

		public void MouseConterClick(int operateType, int offest, UiElementClickParams clickParams = null)
		{
			throw new NotSupportedException();
		}

		public void MouseConterDoubleClick(int operateType, int offest, UiElementClickParams clickParams = null)
		{
			throw new NotSupportedException();
		}

		public string GetSubElements()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Creates the ROT wrapper COM object from a CLSID and fetches a ROT entry. A method on
		/// that entry, called by name through reflection, yields the GuiApplication. Any failure
		/// along the way propagates to the caller.
		/// </summary>
		private static void AttachSession()
		{
			NLogger.Default.Info(MessageCatalog.O7OFVAraEW(560));
			CSapROTWrapper cSapROTWrapper = (CSapROTWrapper)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid(MessageCatalog.O7OFVAraEW(588))));
			NLogger.Default.Info((cSapROTWrapper == null) ? MessageCatalog.O7OFVAraEW(694) : MessageCatalog.O7OFVAraEW(664));
			object rOTEntry = cSapROTWrapper.GetROTEntry(MessageCatalog.O7OFVAraEW(734));
			NLogger.Default.Info((rOTEntry == null) ? MessageCatalog.O7OFVAraEW(774) : MessageCatalog.O7OFVAraEW(750));
			GuiConnection guiConnection = (GuiConnection)((GuiApplication)rOTEntry.GetType().InvokeMember(MessageCatalog.O7OFVAraEW(808), BindingFlags.InvokeMethod, null, rOTEntry, null)).Connections.ElementAt(0);
			// A connection disabled by the server is only logged, and the session is still taken
			// from it.
			if (guiConnection.DisabledByServer)
			{
				NLogger.Default.Warn(MessageCatalog.O7OFVAraEW(848));
			}
			// Takes the session with the highest index; with three sessions open, index 2 is used.
			SharedSession = (GuiSession)guiConnection.Sessions.Item(guiConnection.Sessions.Count - 1);
		}

		/// <summary>
		/// Asks the freshly attached session for the components at the screen point. Any failure is
		/// logged and null is returned.
		/// </summary>
		public static GuiCollection FindByPosition2(Point point)
		{
			GuiCollection guiCollection = null;
			try
			{
				AttachSession();
				guiCollection = SharedSession.FindByPosition(point.X, point.Y, false);
				return guiCollection;
			}
			catch (Exception ex)
			{
				NLogger.Default.Error(ex);
				return guiCollection;
			}
		}

		/// <summary>
		/// Turns a position hit into a node. The first collection entry is the component id, and it
		/// stays empty when the collection has no entries. Returns false with no node when the
		/// bounds are all zero or an exception is logged.
		/// </summary>
		public static bool TryCreateNode(AutomationElement element, GuiCollection collection, out IGuiNode node)
		{
			node = null;
			try
			{
				string text = string.Empty;
				NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(876), collection.Count));
				if (collection.Count > 0)
				{
					text = (string)collection.ElementAt(0);
				}
				GuiComponent guiComponent = SharedSession.FindById(text);
				Rectangle rectangle = SapNodeResolver.GetBounds(guiComponent);
				// A rectangle whose four values are all zero counts as no visible control, so no
				// node is made.
				if (rectangle.X != 0 || rectangle.Y != 0 || rectangle.Width != 0 || rectangle.Height != 0)
				{
					SapGuiNode sapGuiNode = new SapGuiNode(guiComponent, element);
					sapGuiNode.UserDefinedID = text;
					sapGuiNode.UiaElement = element;
					sapGuiNode._boundingRectangle.X = rectangle.X;
					sapGuiNode._boundingRectangle.Y = rectangle.Y;
					sapGuiNode._boundingRectangle.Width = rectangle.Width;
					sapGuiNode._boundingRectangle.Height = rectangle.Height;
					node = sapGuiNode;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				NLogger.Default.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Appends two enabled items to this selector, one built from the UIA element and one from
		/// the scripting id, and returns the selector's string form. Returns an empty string after
		/// logging any error.
		/// </summary>
		private string BuildSelector()
		{
			string result = string.Empty;
			try
			{
				SAPSelectorItem item = new SAPSelectorItem(UiaElement)
				{
					Enabled = true
				};
				Add(item);
				SAPSelectorItem item2 = new SAPSelectorItem(UserDefinedID)
				{
					Enabled = true
				};
				Add(item2);
				result = ToString();
				return result;
			}
			catch (Exception ex)
			{
				NLogger.Default.Error(ex);
				return result;
			}
		}

		/// <summary>
		/// Sets the global UIA mode to control view. Name and class filters come from the first
		/// selector item, each accepted under either of two property names compared in lower case.
		/// Returns the first direct desktop child whose Name and ClassName contain both filters as
		/// case-sensitive substrings, or null when none match. A missing filter property makes
		/// First throw, and the exception reaches the caller.
		/// </summary>
		private AutomationElement FindMainWindowElement()
		{
			AutomationElement result = null;
			try
			{
				UiCommon.UIAMode = UIAModeType.ControlView;
				string nameFilter = this.First().Properties.Where((SelectorItemProperty o) => o.Name.ToLower() == MessageCatalog.O7OFVAraEW(2544) || o.Name.ToLower() == MessageCatalog.O7OFVAraEW(7632))?.First().Value;
				string classNameFilter = this.First().Properties.Where((SelectorItemProperty o) => o.Name.ToLower() == MessageCatalog.O7OFVAraEW(2530) || o.Name.ToLower() == MessageCatalog.O7OFVAraEW(8140))?.First().Value;
				result = UiCommon.UIAAutomation.GetDesktop().FindAllChildren().Where((AutomationElement o) => o.Name.Contains(nameFilter) && o.ClassName.Contains(classNameFilter))
					.FirstOrDefault();
				return result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Repeats whole passes with no pause between them until one succeeds or the timeout
		/// elapses, so the list holds at most one node. A failing pass after the deadline rethrows
		/// its exception. With the default 3000 ms, failing passes keep running for about three
		/// seconds.
		/// </summary>
		public List<IGuiNode> FindAll(IGuiNode parentNode = null, int searchDepth = 1, int timeout = 3000)
		{
			List<IGuiNode> list = new List<IGuiNode>();
			TimeSpan t = TimeSpan.FromMilliseconds(timeout);
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			do
			{
				try
				{
					AttachSession();
					AutomationElement automationElement = FindMainWindowElement();
					// The scripting id comes from the first selector item that has the id
					// property, matched by lower-cased name.
					string text = this.Where((SelectorItem o) => o.Properties.Where((SelectorItemProperty p) => p.Name.ToLower() == MessageCatalog.O7OFVAraEW(8162)).Any()).ToList().First().Properties.Where((SelectorItemProperty o) => o.Name.ToLower() == MessageCatalog.O7OFVAraEW(8162))
						.First()
						.Value;
					// Overwrites this template node's component, so later SetElementCheck or
					// SetElementSelect calls on this instance act on the found control.
					_component = SharedSession.FindById(text);
					SapGuiNode sapGuiNode = new SapGuiNode(_component, automationElement);
					sapGuiNode.UserDefinedID = text;
					list.Add(sapGuiNode);
				}
				catch (Exception)
				{
					// A failed pass is retried until the timeout, after which the error is
					// rethrown.
					if (stopwatch.Elapsed >= t)
					{
						throw;
					}
				}
			}
			while (list.Count == 0 && stopwatch.Elapsed < t);
			return list;
		}

		public IGuiNode FindRelativeNode(int relativeDirection, int relativePosition, int relativeDepth)
		{
			throw new NotSupportedException();
		}

		public void Focus()
		{
		}

		public IGuiNode GetChildByIdx(int Idx)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Fills empty bounds from GetRegion, then takes the centre with integer division. Left 100
		/// and Width 51 give x = 125; Top 40 and Height 20 give y = 50.
		/// </summary>
		public Point GetClickablePoint()
		{
			if (_boundingRectangle == Rectangle.Empty)
			{
				_boundingRectangle = GetRegion(offset: 3);
			}
			return new Point(BoundingRectangle.Left + BoundingRectangle.Width / 2, BoundingRectangle.Top + BoundingRectangle.Height / 2);
		}

		/// <summary>
		/// Tries the handler as SapCheckable first, then as SapToggleTarget, and returns one of two
		/// catalog strings for selected and not selected. Every failure, including the type errors
		/// thrown inside, reaches the caller as ReadUiElementStateFailed.
		/// </summary>
		public string GetElementCheck()
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(938));
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				if (guiComponent == null)
				{
					throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
				}
				ControlHandlerBase handler = SapNodeResolver.GetHandler(guiComponent);
				SapCheckable obj = handler as SapCheckable;
				ApplicationContext nodeContext = new ApplicationContext
				{
					session = SharedSession,
					path = UserDefinedID
				};
				if (obj != null)
				{
					return obj.IsSelected(nodeContext) ? MessageCatalog.O7OFVAraEW(988) : MessageCatalog.O7OFVAraEW(974);
				}
				if (handler is SapToggleTarget sapToggleTarget)
				{
					return sapToggleTarget.IsSelected(nodeContext) ? MessageCatalog.O7OFVAraEW(988) : MessageCatalog.O7OFVAraEW(974);
				}
				throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementTypeIncorrect);
			}
			catch (Exception)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationReadUiElementStateFailed);
			}
		}

		/// <summary>
		/// Only combo boxes are accepted, and the displayed Text is returned. Any error, including
		/// the type check, is rethrown as ReadUiElementPropertyFailed.
		/// </summary>
		public string GetElementSelect(int selectMode = 1)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1000), selectMode));
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				if (guiComponent != null)
				{
					if (!(guiComponent is GuiComboBox))
					{
						throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementTypeIncorrect);
					}
					return (guiComponent as GuiComboBox).Text;
				}
				throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
			}
			catch (Exception)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationReadUiElementPropertyFailed);
			}
			return string.Empty;
		}

		public string GetElementSelectEx(string selectParams)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(1064) + selectParams);
			int num = 0;
			int num2 = 1;
			GetElementSelectExParamModel getElementSelectExParamModel = null;
			try
			{
				// A failed parse is logged here. The finally block then runs with a null model and
				// throws its own ParametersIncorrect, which replaces the one from the catch.
				getElementSelectExParamModel = JsonConvert.DeserializeObject<GetElementSelectExParamModel>(selectParams);
			}
			catch (Exception ex)
			{
				NLogger.Default.Error(MessageCatalog.O7OFVAraEW(1126) + selectParams + MessageCatalog.O7OFVAraEW(1208) + ex.ToString());
				throw new SapOperationException(eErrorMessageType.AutomationApplicationParametersIncorrect);
			}
			finally
			{
				// Runs whether or not parsing succeeded. A null model, or -1 in either selectMode
				// or selectType, is rejected.
				if (getElementSelectExParamModel == null || getElementSelectExParamModel.selectMode == -1 || getElementSelectExParamModel.selectType == -1)
				{
					NLogger.Default.Error(MessageCatalog.O7OFVAraEW(1126) + selectParams);
					throw new SapOperationException(eErrorMessageType.AutomationApplicationParametersIncorrect);
				}
				num = getElementSelectExParamModel.selectMode;
				num2 = getElementSelectExParamModel.selectType;
			}
			string result = string.Empty;
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1220), num, num2));
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				if (guiComponent != null)
				{
					if (!(guiComponent is GuiComboBox))
					{
						throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementTypeIncorrect);
					}
					GuiComboBox guiComboBox = guiComponent as GuiComboBox;
					// Mode 0 reads the current selection. Type 0 gives the index as Pos minus 1
					// (Pos 3 gives 2, and -1 when no entry is current), type 1 gives Text and type
					// 2 gives Value. Any other type returns an empty string.
					if (num == 0)
					{
						switch (num2)
						{
						case 0:
						{
							int num4 = -1;
							if (guiComboBox.CurListBoxEntry != null)
							{
								num4 = guiComboBox.CurListBoxEntry.Pos - 1;
							}
							result = JsonHelper.ToJson(new JsonArrayClass(num4));
							break;
						}
						case 1:
							result = JsonHelper.ToJson(new JsonArrayClass(guiComboBox.Text));
							break;
						case 2:
							result = JsonHelper.ToJson(new JsonArrayClass(guiComboBox.Value));
							break;
						}
						return result;
					}
					// Any mode other than 0 lists every entry. Type 0 gives the indices 0 to
					// Count-1, so four entries give [0,1,2,3].
					switch (num2)
					{
					case 0:
					{
						int num3 = guiComboBox.Entries.Count;
						result = JsonHelper.ToJson(new JsonArrayClass(Enumerable.Range(0, num3).ToList()));
						break;
					}
					case 1:
					{
						// Collects each entry's Value in list order.
						List<string> list = new List<string>();
						for (int j = 0; j < guiComboBox.Entries.Count; j++)
						{
							GuiComboBoxEntry guiComboBoxEntry = guiComboBox.Entries.ElementAt(j) as GuiComboBoxEntry;
							list.Add(guiComboBoxEntry.Value);
						}
						result = JsonHelper.ToJson(new JsonArrayClass(list));
						break;
					}
					case 2:
					{
						List<string> list = new List<string>();
						for (int i = 0; i < guiComboBox.Entries.Count; i++)
						{
							GuiComboBoxEntry guiComboBoxEntry = guiComboBox.Entries.ElementAt(i) as GuiComboBoxEntry;
							list.Add(guiComboBoxEntry.Value);
						}
						result = JsonHelper.ToJson(new JsonArrayClass(list));
						break;
					}
					}
					return result;
				}
				throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
			}
			catch (Exception ex2)
			{
				// Logs the full exception and wraps it as the inner exception of the property-read
				// error.
				NLogger.Default.Error(MessageCatalog.O7OFVAraEW(1320) + ex2.ToString());
				throw new SapOperationException(eErrorMessageType.AutomationApplicationReadUiElementPropertyFailed, ex2);
			}
			return result;
		}

		public Rectangle GetRegion(int offset)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1390), offset));
			Rectangle result = Rectangle.Empty;
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				// Bounds come from SapNodeResolver for the control found again by id. Failures are
				// wrapped as a display-info error.
				result = SapNodeResolver.GetBounds(guiComponent);
				return result;
			}
			catch (Exception ex)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationGetUiElementDisaplyInfoFailed, ex);
			}
		}

		public string GetText()
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(1444));
			string result = string.Empty;
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				// With no handler for the control, the empty string is returned.
				ControlHandlerBase controlHandler = SapNodeResolver.GetHandler(guiComponent);
				if (controlHandler != null)
				{
					ApplicationContext nodeContext = new ApplicationContext
					{
						session = SharedSession,
						path = UserDefinedID
					};
					result = controlHandler.GetText(nodeContext);
				}
				return result;
			}
			catch (Exception ex)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationAccessingUiElementPropertyFailed, ex);
			}
		}

		/// <summary>
		/// With operateType 0, a control that has a button handler is invoked. Labels and both text
		/// field types only receive focus, and any other control throws. The handler check comes
		/// first, so a control with a button handler is invoked even if it is also one of those
		/// types. Other operateTypes move the real cursor by cursorPos and x, y and left-click.
		/// </summary>
		public void MouseClick(int x, int y, UiElementClickParams clickParams = null)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1464), x, y));
			if (clickParams == null)
			{
				clickParams = new UiElementClickParams();
			}
			try
			{
				if (clickParams.operateType == 0)
				{
					AttachSession();
					GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
					if (SapNodeResolver.GetHandler(guiComponent) is ButtonHandler buttonHandler)
					{
						ApplicationContext context = new ApplicationContext
						{
							session = SharedSession,
							path = UserDefinedID
						};
						buttonHandler.Invoke(context);
						return;
					}
					if (guiComponent is GuiLabel iSapLabelTarget)
					{
						iSapLabelTarget.SetFocus();
						return;
					}
					if (guiComponent is GuiCTextField iSapCTextField)
					{
						iSapCTextField.SetFocus();
						return;
					}
					if (guiComponent is GuiTextField iSapTextFieldTarget)
					{
						iSapTextFieldTarget.SetFocus();
						return;
					}
					throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
				}
				MoveMouseToOffset(clickParams.cursorPos, x, y);
				Mouse.LeftClick();
			}
			catch (Exception innerException)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationClickUiElementFailed, innerException);
			}
		}

		/// <summary>
		/// Reads the region on every call and places the cursor by offestType: 0 is the centre, 1
		/// to 4 are the top-left, top-right, bottom-left and bottom-right corners, and 5 is a
		/// random point inside. Other values leave the cursor where it is. Region (100,200,80,30)
		/// with type 4 and offsets 5, -2 gives (185, 228).
		/// </summary>
		public void MoveMouseToOffset(int offestType, int offestX = 0, int offestY = 0)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1538), offestType, offestX, offestY));
			Rectangle region = GetRegion(3);
			switch (offestType)
			{
			case 0:
			{
				// Type 0 uses GetClickablePoint, which keeps any bounds already stored rather than
				// the region just read.
				Point clickablePoint = GetClickablePoint();
				Mouse.Position = new Point(clickablePoint.X + offestX, clickablePoint.Y + offestY);
				break;
			}
			case 1:
				Mouse.Position = new Point(region.X + offestX, region.Y + offestY);
				break;
			case 2:
				Mouse.Position = new Point(region.X + region.Width + offestX, region.Y + offestY);
				break;
			case 3:
				Mouse.Position = new Point(region.X + offestX, region.Y + region.Height + offestY);
				break;
			case 4:
				Mouse.Position = new Point(region.X + region.Width + offestX, region.Y + region.Height + offestY);
				break;
			case 5:
				Mouse.Position = region.GetRandomPoint();
				break;
			}
		}

		/// <summary>
		/// The scripting path invokes the button handler twice and supports only buttons. Other
		/// operateTypes move the cursor and double-click the real mouse.
		/// </summary>
		public void MouseDoubleClick(int x, int y, UiElementClickParams clickParams = null)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1636), x, y));
			if (clickParams == null)
			{
				clickParams = new UiElementClickParams();
			}
			try
			{
				if (clickParams.operateType == 0)
				{
					AttachSession();
					GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
					if (SapNodeResolver.GetHandler(guiComponent) is ButtonHandler buttonHandler)
					{
						ApplicationContext context = new ApplicationContext
						{
							session = SharedSession,
							path = UserDefinedID
						};
						buttonHandler.Invoke(context);
						buttonHandler.Invoke(context);
						return;
					}
					throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
				}
				MoveMouseToOffset(clickParams.cursorPos, x, y);
				Mouse.LeftDoubleClick();
			}
			catch (Exception innerException)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationDoubleClickUiElementFailed, innerException);
			}
		}

		/// <summary>
		/// Puts the cursor at the control's centre without clicking.
		/// </summary>
		public void MouseHover(UiElementHoverParams hoverParams = null)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(1718));
			if (hoverParams == null)
			{
				hoverParams = new UiElementHoverParams();
			}
			Point clickablePoint = GetClickablePoint();
			if (hoverParams.moveMouse)
			{
				Mouse.Position = clickablePoint;
			}
			else
			{
				Mouse.Position = clickablePoint;
			}
		}

		/// <summary>
		/// Always uses the real mouse whatever operateType is, and exceptions are not wrapped.
		/// </summary>
		public void MouseRightClick(int x, int y, UiElementClickParams clickParams = null)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(1744));
			if (clickParams == null)
			{
				clickParams = new UiElementClickParams();
			}
			MoveMouseToOffset(clickParams.cursorPos, x, y);
			Mouse.RightClick();
		}

		public void MouseRightDoubleClick(int x, int y, UiElementClickParams clickParams = null)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(1780));
			if (clickParams == null)
			{
				clickParams = new UiElementClickParams();
			}
			MoveMouseToOffset(clickParams.cursorPos, x, y);
			Mouse.RightDoubleClick();
		}

		/// <summary>
		/// Attaches only when no session exists yet, and works on the stored _component instead of
		/// a fresh lookup. A checkType above 0 selects, and 0 or below clears. A checkable handler
		/// is preferred over a toggle handler.
		/// </summary>
		public void SetElementCheck(int checkType)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1828), checkType));
			try
			{
				if (SharedSession == null)
				{
					AttachSession();
				}
				ControlHandlerBase handler = SapNodeResolver.GetHandler(_component);
				SapCheckable val = handler as SapCheckable;
				ApplicationContext nodeContext = new ApplicationContext
				{
					session = SharedSession,
					path = UserDefinedID
				};
				if (val == null)
				{
					if (handler is SapToggleTarget sapToggleTarget)
					{
						sapToggleTarget.SetSelected(nodeContext, checkType > 0);
						return;
					}
					throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementTypeIncorrect);
				}
				val.SetSelected(nodeContext, checkType > 0);
			}
			catch (Exception)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationSetElementStateFailed);
			}
		}

		/// <summary>
		/// Works on the stored component, which must be a combo box. Every error reaches the caller
		/// as SetElementPropertyFailed, with the specific error kept as the inner exception.
		/// </summary>
		public void SetElementSelect(int selectMode, string value)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(1880), selectMode, value));
			try
			{
				if (SharedSession == null)
				{
					AttachSession();
				}
				GuiComboBox guiComboBox = _component as GuiComboBox;
				if (guiComboBox == null)
				{
					throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementTypeIncorrect);
				}
				// Mode 0 reads value as a zero-based index into Entries. "2" with five entries
				// sets the combo box to the third entry's Value, and an index of Count or more is
				// rejected.
				if (selectMode == 0)
				{
					if (!int.TryParse(value, out int result))
					{
						throw new SapOperationException(eErrorMessageType.AutomationApplicationParametersIncorrect);
					}
					if (result >= guiComboBox.Entries.Count)
					{
						throw new SapOperationException(eErrorMessageType.AutomationApplicationSetElementPropertyValueNoFound);
					}
					string value2 = null;
					for (int i = 0; i < guiComboBox.Entries.Count; i++)
					{
						if (i == result)
						{
							value2 = (guiComboBox.Entries.ElementAt(i) as GuiComboBoxEntry).Value;
							break;
						}
					}
					guiComboBox.Value = value2;
				}
				else
				{
					// Any other mode needs value to equal some entry's Value exactly before it is
					// assigned.
					bool flag = false;
					for (int j = 0; j < guiComboBox.Entries.Count; j++)
					{
						if ((guiComboBox.Entries.ElementAt(j) as GuiComboBoxEntry).Value == value)
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						throw new SapOperationException(eErrorMessageType.AutomationApplicationSetElementPropertyFailed);
					}
					guiComboBox.Value = value;
				}
			}
			catch (Exception innerException)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationSetElementPropertyFailed, innerException);
			}
		}

		/// <summary>
		/// Brings the window found by the selector filters to the front by its native handle.
		/// Nothing happens when no window matches or the handle is unsupported.
		/// </summary>
		public void SetForeground()
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(1970));
			AutomationElement automationElement = FindMainWindowElement();
			if (automationElement != null && automationElement.Properties.NativeWindowHandle.IsSupported)
			{
				UiCommon.ForceShow(automationElement.Properties.NativeWindowHandle);
			}
		}

		public void SetText(string text, int offest, bool operateWay)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(2002), text, offest, operateWay));
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				// The text is always written through the control handler. With no handler nothing
				// is written and no error is raised.
				ControlHandlerBase controlHandler = SapNodeResolver.GetHandler(guiComponent);
				if (controlHandler != null)
				{
					ApplicationContext nodeContext = new ApplicationContext
					{
						session = SharedSession,
						path = UserDefinedID
					};
					controlHandler.SetText(nodeContext, text);
				}
			}
			catch (Exception innerException)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationSetElementTextFailed, innerException);
			}
		}

		public string GetEnableClick()
		{
			throw new NotSupportedException();
		}

		public void SetElementAttribute(string attr, string value)
		{
		}

		public string GetElementAttribute(string attr)
		{
			return string.Empty;
		}

		/// <summary>
		/// Ignores path and returns the same catalog string that GetElementCheck returns for a
		/// selected control.
		/// </summary>
		public string FindElementWithPicPath(string path)
		{
			return MessageCatalog.O7OFVAraEW(988);
		}

		public string GetPlaceholderValue()
		{
			return "";
		}

		public string FindRelativeElementsInfo(string param, ref JArray resultList)
		{
			return "";
		}

		public void SetElementMultipleSelect(int selectMode, string values)
		{
		}

		public Bitmap ElementToBitmap()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Parses the request into a ParamTableModel, gets a table data provider for the control
		/// and serialises its result. No provider throws a plain Exception, and errors from
		/// attaching or reading are not wrapped.
		/// </summary>
		public string GetTableData(string param)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(2096) + param);
			ParamTableModel paramTableModel = null;
			try
			{
				paramTableModel = JsonHelper.JsonDesByNewtonJson<ParamTableModel>(param);
			}
			catch (Exception ex)
			{
				NLogger.Default.Error(MessageCatalog.O7OFVAraEW(2136) + param);
				throw new SapOperationException(eErrorMessageType.AutomationApplicationParametersIncorrect, ex);
			}
			AttachSession();
			ITableDataProvider tableDataProvider = SapNodeResolver.GetTableDataProvider(SharedSession.FindById(UserDefinedID));
			if (tableDataProvider != null)
			{
				return JsonHelper.JsonByNewtonJson(tableDataProvider.GetTableData(UserDefinedID, paramTableModel));
			}
			throw new Exception(MessageCatalog.O7OFVAraEW(2154));
		}

		/// <summary>
		/// Row and column arrive as one-based strings. Each must parse and lie from 1 to the count:
		/// with RowCount 10, "10" passes while "11" and "0" throw.
		/// </summary>
		public void ValidateCellPosition(SapClickModel paramModel, int row, int col)
		{
			if (!int.TryParse(paramModel.RowNo, out int result))
			{
				throw new Exception(MessageCatalog.O7OFVAraEW(2200));
			}
			if (result <= 0)
			{
				throw new Exception(MessageCatalog.O7OFVAraEW(2228));
			}
			if (result > row)
			{
				throw new Exception(MessageCatalog.O7OFVAraEW(2254));
			}
			if (!int.TryParse(paramModel.ColumnNo, out int result2))
			{
				throw new Exception(MessageCatalog.O7OFVAraEW(2266));
			}
			if (result2 <= 0)
			{
				throw new Exception(MessageCatalog.O7OFVAraEW(2294));
			}
			if (result2 > col)
			{
				throw new Exception(MessageCatalog.O7OFVAraEW(2320));
			}
		}

		/// <summary>
		/// Only GuiGridView controls are accepted. ClickType 0 clicks the cell and 1 double-clicks
		/// it, while other values validate and do nothing. Success returns the empty string, and
		/// failures are wrapped with the inner message copied into CustomMessage.
		/// </summary>
		public string ClickTableCell(string param)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(2332));
			SapClickModel sapClickModel = null;
			string result = string.Empty;
			try
			{
				sapClickModel = JsonHelper.JsonDesByNewtonJson<SapClickModel>(param);
			}
			catch (Exception ex)
			{
				NLogger.Default.Error(MessageCatalog.O7OFVAraEW(2136) + param);
				throw new SapOperationException(eErrorMessageType.AutomationApplicationParametersIncorrect, ex);
			}
			try
			{
				AttachSession();
				GuiGridView guiGridView = SharedSession.FindById(UserDefinedID) as GuiGridView;
				if (guiGridView != null)
				{
					ValidateCellPosition(sapClickModel, guiGridView.RowCount, guiGridView.ColumnCount);
					// Selecting everything lets SelectedColumns supply the column names in order.
					// The selection is then cleared so the click starts from nothing selected.
					guiGridView.SelectAll();
					List<string> list = new List<string>();
					foreach (dynamic selectedColumn in guiGridView.SelectedColumns)
					{
						list.Add(selectedColumn);
					}
					guiGridView.ClearSelection();
					if (sapClickModel.ClickType == 0)
					{
						// The row becomes zero-based and the column number picks a name: RowNo "3"
						// and ColumnNo "2" give Click(2, list[1]).
						guiGridView.Click(int.Parse(sapClickModel.RowNo) - 1, list[int.Parse(sapClickModel.ColumnNo) - 1]);
					}
					if (sapClickModel.ClickType == 1)
					{
						guiGridView.DoubleClick(int.Parse(sapClickModel.RowNo) - 1, list[int.Parse(sapClickModel.ColumnNo) - 1]);
					}
				}
				else
				{
					throw new Exception(MessageCatalog.O7OFVAraEW(2154));
				}
			}
			catch (Exception ex2)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationTableCellClickFailed, ex2)
				{
					CustomMessage = ex2.Message
				};
			}
			return result;
		}

		public void IntoView()
		{
		}

		/// <summary>
		/// The scripting path invokes the button handler three times. The mouse path sends a left
		/// double-click followed by one more click.
		/// </summary>
		public void MouseThreeClick(int x, int y, UiElementClickParams clickParams = null)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(2376), x, y));
			if (clickParams == null)
			{
				clickParams = new UiElementClickParams();
			}
			try
			{
				if (clickParams.operateType == 0)
				{
					AttachSession();
					GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
					if (SapNodeResolver.GetHandler(guiComponent) is ButtonHandler buttonHandler)
					{
						ApplicationContext context = new ApplicationContext
						{
							session = SharedSession,
							path = UserDefinedID
						};
						buttonHandler.Invoke(context);
						buttonHandler.Invoke(context);
						buttonHandler.Invoke(context);
						return;
					}
					throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
				}
				MoveMouseToOffset(clickParams.cursorPos, x, y);
				Mouse.LeftDoubleClick();
				Mouse.LeftClick();
			}
			catch (Exception innerException)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationClickUiElementFailed, innerException);
			}
		}

		/// <summary>
		/// Uses only the real mouse: a right double-click followed by one more right click.
		/// </summary>
		public void MouseRightThreeClick(int x, int y, UiElementClickParams clickParams = null)
		{
			NLogger.Default.Trace(MessageCatalog.O7OFVAraEW(2460));
			if (clickParams == null)
			{
				clickParams = new UiElementClickParams();
			}
			MoveMouseToOffset(clickParams.cursorPos, x, y);
			Mouse.RightDoubleClick();
			Mouse.RightClick();
		}

		public void MouseConterThreeClick(int operateType, int offest, UiElementClickParams clickParams = null)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// operateWay 2 clicks the control's centre and pastes the text from the clipboard, passing
		/// offest on. 1 types keystrokes, and anything else writes through the handler. All three
		/// paths run only when the control has a handler.
		/// </summary>
		public void SetText(string text, int offest, int operateWay, int beforeKeyInMSec = 0)
		{
			NLogger.Default.Trace(string.Format(MessageCatalog.O7OFVAraEW(2002), text, offest, operateWay));
			try
			{
				AttachSession();
				GuiComponent guiComponent = SharedSession.FindById(UserDefinedID);
				ControlHandlerBase controlHandler = SapNodeResolver.GetHandler(guiComponent);
				if (controlHandler != null)
				{
					ApplicationContext nodeContext = new ApplicationContext
					{
						session = SharedSession,
						path = UserDefinedID
					};
					if (operateWay == 2)
					{
						string extraValue = string.Empty;
						MoveMouseToOffset(0, 0, 0);
						Mouse.LeftClick();
						UiCommon.ClipboardPaste(text, offest, extraValue);
					}
					else if (operateWay == 1)
					{
						// offest 0 gives updateValue true, so existing text is replaced; any other
						// offest appends at the end.
						int num = ((offest != 0) ? 0 : 1);
						bool updateValue = num != 0;
						TypeTextWithKeystrokes(updateValue, beforeKeyInMSec, text);
					}
					else
					{
						controlHandler.SetText(nodeContext, text);
					}
				}
			}
			catch (Exception innerException)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationSetElementTextFailed, innerException);
			}
		}

		/// <summary>
		/// Keys go to whatever has focus, since this method does not click the control. Replace
		/// mode sends Ctrl+A then Delete with 500 ms pauses, and append mode sends Ctrl+A then
		/// Right arrow with 200 ms pauses.
		/// </summary>
		public void TypeTextWithKeystrokes(bool updateValue, int beforeKeyInMSec, string text)
		{
			if (updateValue)
			{
				Keyboard.Press(VirtualKeyShort.CONTROL);
				Keyboard.Press(VirtualKeyShort.KEY_A);
				Keyboard.Release(VirtualKeyShort.KEY_A);
				Keyboard.Release(VirtualKeyShort.CONTROL);
				Thread.Sleep(500);
				Keyboard.Press(VirtualKeyShort.DELETE);
				Keyboard.Release(VirtualKeyShort.DELETE);
				Thread.Sleep(500);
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
			// With a positive delay, each character is sent alone and followed by that pause;
			// "abc" at 100 ms gives three inputs and about 300 ms of waiting.
			if (beforeKeyInMSec > 0)
			{
				List<string> list = SplitIntoCharacters(text);
				foreach (string inputText in list)
				{
					KeyboardSimulate.KeyboardSimulateInput(inputText);
					Thread.Sleep(beforeKeyInMSec);
				}
			}
			else
			{
				KeyboardSimulate.KeyboardSimulateInput(text);
			}
		}

		/// <summary>
		/// Each UTF-16 code unit becomes its own entry, so a character outside the Basic
		/// Multilingual Plane gives two entries.
		/// </summary>
		public List<string> SplitIntoCharacters(string text)
		{
			List<string> list = new List<string>();
			char[] array = text.ToCharArray();
			foreach (char c in array)
			{
				list.Add(c.ToString());
			}
			return list;
		}

		/// <summary>
		/// Never returns false: a control with no table data provider throws RPAException. Reads
		/// SharedSession without attaching, so a session must have been set earlier.
		/// </summary>
		public bool IsTable
		{
			get
			{
				if (SapNodeResolver.GetTableDataProvider(SharedSession.FindById(UserDefinedID)) != null)
				{
					return true;
				}
				throw new RPAException(eErrorMessageType.AutomationApplicationUiElementNotTable);
			}
		}

		/// <summary>
		/// Shares the _nodeSelector cache with NodeSelector, so whichever property is read first
		/// builds the value for both.
		/// </summary>
		public string TableNodeSelector
		{
			get
			{
				string value;
				if (string.IsNullOrEmpty(_nodeSelector))
				{
					_nodeSelector = BuildSelector();
					string modulePath = null;
					value = ExtractViewData.GetMainModuleFilepath(UiaElement.Properties.ProcessId.Value, out modulePath);
					_nodeSelector = ExtractViewData.AddCommonProps(_nodeSelector, eGuiType.SAP, value, null, null, null, modulePath);
				}
				return _nodeSelector;
			}
		}

		public eGuiType GuiType
		{
			get
			{
				return eGuiType.SAP;
			}
		}

		public List<SelectorProps> MatchNextButtonSelector(ParamDoElementEditorModel param)
		{
			return new List<SelectorProps>();
		}

		public List<SelectorProps> AutoBulidCollectDataSelector(ParamBulidCollectDataSelectorModel param)
		{
			return new List<SelectorProps>();
		}

		public List<SelectorProps> CompareBulidCollectDataSelector(ParamBulidCollectDataSelectorModel param)
		{
			return new List<SelectorProps>();
		}

		public string GetNextElementBuildSelector(List<string> compareTags)
		{
			try
			{
				return null;
			}
			catch (Exception)
			{
				throw new SapOperationException(eErrorMessageType.AutomationApplicationUiElementOperationIncorrect);
			}
		}

		public static void TraceMessage(string text)
		{
		}

		public string GetHtml()
		{
			throw new NotSupportedException();
		}
	}
}
