// Stand-in for the declarations of Interop.MSHTML.dll (IE's HTML type library, mshtml.tlb) that the IE
// code uses besides 012's own interfaces: documents, elements, collections, frames, screen and DOM
// events. They are dispatch interfaces: each call goes to the page through IDispatch by its DispId (the
// values of mshtmdid.h), so only the members used are declared. As with embedded interop types,
// VARIANT results are dynamic.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace MSHTML
{
    [ComImport, Guid("626FC520-A41E-11CF-A731-00A0C9082637"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument
    {
    }

    [ComImport, Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument3
    {
        [DispId(-2147417063)] dynamic childNodes { get; }
        [DispId(1087)] IHTMLElementCollection getElementsByTagName([MarshalAs(UnmanagedType.BStr)] string v);
        [DispId(1088)] IHTMLElement getElementById([MarshalAs(UnmanagedType.BStr)] string v);
    }

    [ComImport, Guid("305104B8-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument7
    {
        [DispId(1120)] IHTMLElementCollection getElementsByClassName([MarshalAs(UnmanagedType.BStr)] string v);
    }

    [ComImport, Guid("30510462-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDocumentSelector
    {
        [DispId(1106)] IHTMLDOMChildrenCollection querySelectorAll([MarshalAs(UnmanagedType.BStr)] string v);
    }

    [ComImport, Guid("30510463-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IElementSelector
    {
        [DispId(-2147416997)] IHTMLDOMChildrenCollection querySelectorAll([MarshalAs(UnmanagedType.BStr)] string v);
    }

    [ComImport, Guid("305104BC-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDocumentEvent
    {
        [DispId(1108)] IDOMEvent createEvent([MarshalAs(UnmanagedType.BStr)] string eventType);
    }

    [ComImport, Guid("305104B9-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEventTarget
    {
        [DispId(-2147417602)] void addEventListener([MarshalAs(UnmanagedType.BStr)] string type, [MarshalAs(UnmanagedType.IDispatch)] object listener, bool useCapture);
        [DispId(-2147417601)] void removeEventListener([MarshalAs(UnmanagedType.BStr)] string type, [MarshalAs(UnmanagedType.IDispatch)] object listener, bool useCapture);
        [DispId(-2147417600)] bool dispatchEvent(IDOMEvent evt);
    }

    /// <summary>
    /// Unlike HTMLDocument in Interop.MSHTML, this carries no CoClass attribute, so new
    /// HTMLDocument() does not compile here; a document has to come from an existing page.
    /// </summary>
    [ComImport, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument : IHTMLDocument2, IHTMLDocument3, IHTMLDocument7, IDocumentSelector, IDocumentEvent, IEventTarget
    {
    }

    [ComImport, Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement2
    {
        [DispId(-2147417105)] IHTMLCurrentStyle currentStyle { get; }
        [DispId(-2147417067)] IHTMLRect getBoundingClientRect();
    }

    [ComImport, Guid("3050F3DB-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLCurrentStyle
    {
        [DispId(-2147413097)] dynamic paddingLeft { get; }
        [DispId(-2147413100)] dynamic paddingTop { get; }
    }

    [ComImport, Guid("3050F4A3-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLRect
    {
        [DispId(1001)] int left { get; }
        [DispId(1002)] int top { get; }
        [DispId(1003)] int right { get; }
        [DispId(1004)] int bottom { get; }
    }

    [ComImport, Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElementCollection : IEnumerable
    {
        [DispId(1500)] int length { get; }
        [DispId(-4)] new IEnumerator GetEnumerator();
        [DispId(0)] dynamic item([Optional, MarshalAs(UnmanagedType.Struct)] object name, [Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }

    [ComImport, Guid("3050F5AB-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDOMChildrenCollection
    {
        [DispId(1500)] int length { get; }
        [DispId(0)] dynamic item(int index);
    }

    [ComImport, Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDOMNode
    {
        [DispId(-2147417039)] IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
        [DispId(-2147417034)] IHTMLDOMNode previousSibling { get; }
        [DispId(-2147417033)] IHTMLDOMNode nextSibling { get; }
    }

    [ComImport, Guid("3050F4D0-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLUniqueName
    {
        [DispId(-2147417057)] string uniqueID { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("3050F6DB-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLFrameBase2
    {
        [DispId(-2147415103)] IHTMLWindow2 contentWindow { get; }
    }

    [ComImport, Guid("3050F4AE-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLWindow3
    {
        [DispId(1170)] int screenLeft { get; }
        [DispId(1171)] int screenTop { get; }
    }

    [ComImport, Guid("3050F35C-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLScreen
    {
    }

    [ComImport, Guid("3050F84A-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLScreen2
    {
        [DispId(1009)] int logicalXDPI { get; }
        [DispId(1010)] int logicalYDPI { get; }
        [DispId(1011)] int deviceXDPI { get; }
        [DispId(1012)] int deviceYDPI { get; }
    }

    [ComImport, Guid("332C4426-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FramesCollection : IHTMLFramesCollection2
    {
    }

    [ComImport, Guid("3050F513-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLFrameElement : IHTMLElement, IHTMLElement2, IHTMLFrameBase2
    {
    }

    [ComImport, Guid("3050F561-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLHeadElement : IHTMLElement, IHTMLDOMNode
    {
    }

    [ComImport, Guid("3050F530-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLScriptElement : IHTMLScriptElement, IHTMLDOMNode
    {
    }
}
