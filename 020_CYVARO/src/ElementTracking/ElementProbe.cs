/*
 * Builds a JSON description of one MSHTML element for locating it again: its id, the nearest
 * ancestor id, its tag name, its index among same-tag elements, and one attribute value with any
 * query part removed. The index is found by stamping the element and its ancestors with a
 * millisecond timestamp attribute, then scanning same-tag elements for that exact value.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using MSHTML;
using Newtonsoft.Json.Linq;
using Resources2;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElementTracking
{
	internal class ElementProbe
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ElementProbe(IHTMLDocument2 document, IHTMLElement element)
		{
			this.Element = element;
			this.Document = document;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StampAncestors(IHTMLElement element, long stamp)
		{
			IHTMLElement ihtmlelement = element;
			do
			{
				ihtmlelement.setAttribute(StringTable.twngEIxItv(6332), stamp, 1);
				ihtmlelement = ihtmlelement.parentElement;
			}
			while (ihtmlelement != null && !(((ihtmlelement.tagName.ToLower() == StringTable.twngEIxItv(6346))) != (false)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string FindAncestorId(IHTMLElement element)
		{
			string text = "";
			IHTMLElement ihtmlelement = element.parentElement;
			while (!(text != "") && ihtmlelement != null && !(((ihtmlelement.tagName.ToLower() == StringTable.twngEIxItv(6346))) != (false)))
			{
				if (ihtmlelement.id != null)
				{
					text = ihtmlelement.id;
					break;
				}

				ihtmlelement = ihtmlelement.parentElement;
			}

			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public JObject CollectInfo()
		{
			TimeSpan timeSpan = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
			// Milliseconds since the Unix epoch in UTC; this number is stamped and its text form
			// is matched during the scan.
			long stamp = Convert.ToInt64(timeSpan.TotalMilliseconds);
			string stampText = Convert.ToInt64(timeSpan.TotalMilliseconds).ToString();
			this.StampAncestors(this.Element, stamp);
			string text = "";
			if (this.Element.id != null)
			{
				text = this.Element.id;
			}

			string text2 = this.FindAncestorId(this.Element);
			JObject jobject = new JObject();
			jobject[StringTable.twngEIxItv(6442)] = text;
			jobject[StringTable.twngEIxItv(20750)] = text2;
			jobject[StringTable.twngEIxItv(6424)] = this.Element.tagName.ToLower();
			// Starts at -1 so it ends as a zero-based index: three counted elements before the
			// match give 3. With no match it is the count minus one.
			int num = -1;
			string text3 = string.Format("", new object[0]);
			IHTMLDocument3 ihtmldocument = this.Document as IHTMLDocument3;
			if (ihtmldocument != null)
			{
				IHTMLElementCollection ihtmlelementCollection = null;
				ihtmlelementCollection = ihtmldocument.getElementsByTagName(this.Element.tagName.ToLower());
				if (ihtmlelementCollection != null)
				{
					for (int i = 0; i < ihtmlelementCollection.length; i++)
					{
						IHTMLElement ihtmlelement2 = ihtmlelementCollection.item(i, Type.Missing) as IHTMLElement;
						// Frames judged blank by IsBlankFrame are not counted.
						if (ihtmlelement2 != null && !this.IsBlankFrame(ihtmlelement2))
						{
							IHTMLRect ihtmlrect = (ihtmlelement2 as IHTMLElement2).getBoundingClientRect();
							// Counts an element with a positive left or top edge, or a positive
							// width or height; a zero-size box at the origin is skipped.
							if (ihtmlrect.left > 0 || ihtmlrect.top > 0 || ihtmlrect.right - ihtmlrect.left > 0 || ihtmlrect.bottom - ihtmlrect.top > 0)
							{
								num++;
								dynamic attribute = ihtmlelement2.getAttribute(StringTable.twngEIxItv(6332), 2);
								if (!(attribute is DBNull) && attribute != null && stampText == attribute)
								{
									text3 = ihtmlelement2.getAttribute(StringTable.twngEIxItv(20024), 2);
									if (text3 == null)
									{
										text3 = string.Format("", new object[0]);
									}

									// Cuts at the first '?', so "a/b.png?v=2" becomes "a/b.png";
									// the scan stops at the match either way.
									int num2 = text3.IndexOf('?');
									if (num2 >= 0)
									{
										text3 = text3.Substring(0, num2);
										break;
									}

									break;
								}
							}
						}
					}
				}
			}

			jobject[StringTable.twngEIxItv(6506)] = this.Element.tagName.ToLower();
			jobject[StringTable.twngEIxItv(19768)] = num;
			jobject[StringTable.twngEIxItv(20024)] = text3;
			return jobject;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsBlankFrame(IHTMLElement element)
		{
			try
			{
				IHTMLFrameBase2 ihtmlframeBase = element as IHTMLFrameBase2;
				IHTMLDocument3 ihtmldocument = null;
				if (ihtmlframeBase != null)
				{
					IHTMLWindow2 htmlWindow = ihtmlframeBase.contentWindow;
					Guid guid = typeof(IHTMLWindow2).GUID;
					IServiceProvider2 serviceProvider = htmlWindow as IServiceProvider2;
					object obj = null;
					Guid guidService;
					Guid riid;
					// The IHTMLWindow2 IID is passed as both service and interface id to obtain
					// the frame's window.
					guidService = (riid = guid);
					serviceProvider.QueryService(ref guidService, ref riid, out obj);
					IHTMLWindow2 ihtmlwindow = obj as IHTMLWindow2;
					if (ihtmlwindow != null)
					{
						ihtmldocument = (ihtmlwindow.document as IHTMLDocument3);
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}

				string tagName = string.Format(StringTable.twngEIxItv(20210), new object[0]);
				IHTMLElementCollection collection = ihtmldocument.getElementsByTagName(tagName);
				if (collection == null)
				{
					return false;
				}

				IHTMLElement first = collection.item(0, Type.Missing) as IHTMLElement;
				if (first == null)
				{
					return false;
				}

				IHTMLElementCollection children = first.children;
				if (children != null && children.length > 0)
				{
					return false;
				}

				return true;
			}
			catch (Exception)
			{
				// A frame that cannot be inspected counts as blank, so CollectInfo skips it.
				NLogger.Default.Trace(StringTable.twngEIxItv(20222));
				return true;
			}
		}

		public IHTMLElement Element;

		public IHTMLDocument2 Document;

		/// <summary>
		/// Managed declaration of the COM IServiceProvider interface, used by IsBlankFrame.
		/// </summary>
		[ComImport]
		[Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IServiceProvider2
		{
			void QueryService(ref Guid p0, ref Guid p1, [MarshalAs(UnmanagedType.Interface)] out object p2);
		}
	}
}
