using HTMLayout;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using TelleBex;
using static HTMLayout.HTMLayoutApi;

namespace ZalnozaErp
{
  /// <summary>
  /// The service behind IHtmlayout: runs inside the HTMLayout application and calls its engine
  /// (htmlayout.dll) on the application's main window. Selectors are CSS, searched under the window's root
  /// element; an element is answered, and given, by its handle number.
  /// </summary>
  public class Htmlayout : IHtmlayout
  {
    private const uint MENU_ITEM_CLICK = 0xB;
    private readonly IntPtr hwnd = Process.GetCurrentProcess().MainWindowHandle;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string lpModuleName);

    [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
    private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

    public string DateTimeNow() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>The address of the engine's export func in the application.</summary>
    public IntPtr GetFunctionPtr(string func) => GetProcAddress(GetModuleHandle("htmlayout.dll"), func);

    /// <summary>The HTML of the first element the selector finds (no selector: the root element); root 1
    /// includes the element itself.</summary>
    public HLResult HTMLayoutGetSource(string selector, int root)
    {
      return First(selector, he => Result(HTMLayoutApi.HTMLayoutGetElementHtml(he, out var html, root != 0), Utf8(html)));
    }

    /// <summary>The request body's "selector" (read by JsonHandler): every element it finds, as a JSON array.</summary>
    public HLResult HTMLayoutFindElement()
    {
      var param = new Dictionary<string, object> { { "selector", null } };
      try
      {
        var body = new MemoryStream();
        using (var reader = OperationContext.Current.RequestContext.RequestMessage.GetReaderAtBodyContents())
        using (var writer = JsonReaderWriterFactory.CreateJsonWriter(body))
          writer.WriteNode(reader, false);
        if (!new JsonHandler().HandleJson(param, Encoding.UTF8.GetString(body.ToArray())))
          return Failed(HLDOM_INVALID_PARAMETER, "Invalid Param:selector");
      }
      catch (Exception ex)
      {
        return Failed(HLDOM_INVALID_PARAMETER, ex.Message);
      }
      var r = Select(param["selector"].ToString(), out var found);
      return Result(r, found.Select(h => (long)h).ToJson());
    }

    public HLResult HTMLayoutGetAttributeByName(IntPtr element, string name) => Result(HTMLayoutApi.HTMLayoutGetAttributeByName(element, name, out var value), value);

    public HLResult HTMLayoutGetAttributeCount(IntPtr element) => Result(HTMLayoutApi.HTMLayoutGetAttributeCount(element, out var count), count);

    public HLResult HTMLayoutGetChildrenCount(IntPtr element) => Result(HTMLayoutApi.HTMLayoutGetChildrenCount(element, out var count), count);

    public HLResult HTMLayoutGetElementByUID(IntPtr hwnd, int uid) => Result(HTMLayoutApi.HTMLayoutGetElementByUID(hwnd, (uint)uid, out var he), (long)he);

    public HLResult HTMLayoutGetElementHtml(IntPtr element, bool outer) => Result(HTMLayoutApi.HTMLayoutGetElementHtml(element, out var html, outer), Utf8(html));

    public HLResult HTMLayoutGetElementInnerText(IntPtr element) => Result(HTMLayoutApi.HTMLayoutGetElementInnerText(element, out var text), Utf8(text));

    public HLResult HTMLayoutGetElementLocation(IntPtr element, int areas) => Result(HTMLayoutApi.HTMLayoutGetElementLocation(element, out var rc, (uint)areas), new { rc.left, rc.top, rc.right, rc.bottom }.ToJson());

    public HLResult HTMLayoutGetElementState(IntPtr element) => Result(HTMLayoutApi.HTMLayoutGetElementState(element, out var state), state);

    public HLResult HTMLayoutGetElementText(IntPtr element) => Result(HTMLayoutGetElementInnerText16(element, out var text), text);

    public HLResult HTMLayoutGetElementType(IntPtr element) => Result(HTMLayoutApi.HTMLayoutGetElementType(element, out var type), type);

    public HLResult HTMLayoutGetElementUID(IntPtr element) => Result(HTMLayoutApi.HTMLayoutGetElementUID(element, out var uid), uid);

    /// <summary>Data: {"name","value"}.</summary>
    public HLResult HTMLayoutGetNthAttribute(IntPtr element, int n) => Result(HTMLayoutApi.HTMLayoutGetNthAttribute(element, (uint)n, out var name, out var value), new { name, value }.ToJson());

    public HLResult HTMLayoutGetNthChild(IntPtr element, int n) => Result(HTMLayoutApi.HTMLayoutGetNthChild(element, (uint)n, out var child), (long)child);

    /// <summary>hwnd is the element whose parent is asked for; the root's parent is 0.</summary>
    public HLResult HTMLayoutGetParentElement(IntPtr hwnd) => Result(HTMLayoutApi.HTMLayoutGetParentElement(hwnd, out var parent), (long)parent);

    public HLResult HTMLayoutGetRootElement(IntPtr hwnd) => Result(HTMLayoutApi.HTMLayoutGetRootElement(hwnd, out var root), (long)root);

    public HLResult HTMLayoutHidePopup(IntPtr element) => Result(HTMLayoutApi.HTMLayoutHidePopup(element));

    public HLResult HTMLayoutPostEvent(IntPtr element, int code, IntPtr source, int reason) => Result(HTMLayoutApi.HTMLayoutPostEvent(element, (uint)code, source, (uint)reason));

    /// <summary>Data: whether the element's behaviours handled the event.</summary>
    public HLResult HTMLayoutSendEvent(IntPtr element, int code, IntPtr source, int reason) => Result(HTMLayoutApi.HTMLayoutSendEvent(element, (uint)code, source, (uint)reason, out var handled), handled);

    public HLResult HTMLayoutSetAttributeByName(IntPtr element, string name, string value) => Result(HTMLayoutApi.HTMLayoutSetAttributeByName(element, name, value));

    public HLResult HTMLayoutSetElementInnerText(IntPtr element, string text) => Result(HTMLayoutApi.HTMLayoutSetElementInnerText(element, Encoding.UTF8.GetBytes(text ?? "")));

    public HLResult HTMLayoutShowPopup(IntPtr hePopup, IntPtr element, int placement) => Result(HTMLayoutApi.HTMLayoutShowPopup(hePopup, element, (uint)placement));

    public HLResult HTMLayoutControlGetValue(IntPtr element) => Result(HTMLayoutApi.HTMLayoutControlGetValue(element, out var value), value);

    /// <summary>The elements under the first one the selector element finds, down to depth levels, whose
    /// attribute field is value, numbers dataBegin to dataEnd (not included), as a JSON array of handles.</summary>
    public HLResult HTMLayoutVisitElements(string element, string field, string value, int depth, int dataBegin, int dataEnd, string template)
    {
      return First(element, he =>
      {
        var found = new List<IntPtr>();
        var r = HTMLayoutApi.HTMLayoutVisitElements(he, null, field, value, h => { found.Add(h); return false; }, (uint)depth);
        return Result(r, found.Skip(dataBegin).Take(dataEnd - dataBegin).Select(h => (long)h).ToJson());
      });
    }

    /// <summary>The element's CSS path from the window's root, e.g. "html &gt; body:nth-child(2) &gt; div:nth-child(1)".</summary>
    public HLResult HTMLayoutGetPath(IntPtr hwnd, IntPtr element)
    {
      var r = HTMLayoutApi.HTMLayoutGetRootElement(hwnd, out var root);
      var steps = new List<string>();
      for (var he = element; r == HLDOM_OK && he != root;)
      {
        r = HTMLayoutApi.HTMLayoutGetParentElement(he, out var parent);
        if (r == HLDOM_OK && parent == IntPtr.Zero) r = HLDOM_INVALID_PARAMETER;
        if (r != HLDOM_OK) break;
        HTMLayoutApi.HTMLayoutGetElementType(he, out var type);
        var n = 0u;
        while (HTMLayoutApi.HTMLayoutGetNthChild(parent, n, out var child) == HLDOM_OK && child != he) n++;
        steps.Insert(0, $"{type}:nth-child({n + 1})");
        he = parent;
      }
      HTMLayoutApi.HTMLayoutGetElementType(root, out var rootType);
      steps.Insert(0, rootType);
      return Result(r, string.Join(" > ", steps));
    }

    public HLResult HTMLayoutGetElementBySelector(string selector) => First(selector, he => Result(HLDOM_OK, (long)he));

    /// <summary>As GetTableData: the table's element tree holds every row, so no scrolling (securityIndex,
    /// moveTime, clickTime, position) is needed.</summary>
    public HLResult GetTable(string selector, int dataIndex, int count, int securityIndex, string template, int moveTime, int clickTime, int position)
    {
      return GetTableData(selector, dataIndex, count, template);
    }

    /// <summary>count rows (tr) of the table from number dataIndex, each as a JSON array of its cells' texts.</summary>
    public HLResult GetTableData(string selector, int dataIndex, int count, string template)
    {
      return First(selector, table =>
      {
        var rows = new List<IntPtr>();
        var r = HTMLayoutApi.HTMLayoutVisitElements(table, "tr", null, null, h => { rows.Add(h); return false; }, 0);
        var data = rows.Skip(dataIndex).Take(count).Select(Cells).ToList();
        return Result(r, data.ToJson());
      });
    }

    /// <summary>The text of cell column of row row (tr, from 0) of the table.</summary>
    public HLResult GetTableTD(string table, int row, int column)
    {
      return First(table, he =>
      {
        var rows = new List<IntPtr>();
        HTMLayoutApi.HTMLayoutVisitElements(he, "tr", null, null, h => { rows.Add(h); return false; }, 0);
        var cells = row >= 0 && row < rows.Count ? Cells(rows[row]) : new List<string>();
        return column >= 0 && column < cells.Count ? Result(HLDOM_OK, cells[column]) : Failed(HLDOM_INVALID_PARAMETER, $"no cell {row},{column}");
      });
    }

    /// <summary>The text of the element with id popupId while it is shown as a popup.</summary>
    public HLResult GetPopupInfo(string format, string popupId)
    {
      return First("#" + popupId, he =>
      {
        HTMLayoutApi.HTMLayoutGetElementState(he, out var state);
        if ((state & STATE_POPUP) == 0) return Failed(HLDOM_OPERATION_FAILED, $"popup {popupId} is not shown");
        return Result(HTMLayoutGetElementInnerText16(he, out var text), text);
      });
    }

    /// <summary>Sends MENU_ITEM_CLICK to the item (li) named name of the menu the selector finds; Data: handled.</summary>
    public HLResult ClickMenu(string selector, string name)
    {
      return First(selector, menu =>
      {
        var item = IntPtr.Zero;
        HTMLayoutApi.HTMLayoutVisitElements(menu, "li", null, null, h =>
        {
          HTMLayoutGetElementInnerText16(h, out var text);
          if (text.Trim() == name) item = h;
          return item != IntPtr.Zero;
        }, 0);
        if (item == IntPtr.Zero) return Failed(HLDOM_INVALID_PARAMETER, $"no menu item {name}");
        return Result(HTMLayoutApi.HTMLayoutSendEvent(item, MENU_ITEM_CLICK, item, 0, out var handled), handled);
      });
    }

    private int Select(string selector, out List<IntPtr> found)
    {
      var list = new List<IntPtr>();
      var r = HTMLayoutApi.HTMLayoutGetRootElement(hwnd, out var root);
      if (r == HLDOM_OK && !string.IsNullOrEmpty(selector))
        r = HTMLayoutSelectElements(root, selector, he => { list.Add(he); return false; });
      else if (r == HLDOM_OK)
        list.Add(root);
      found = list;
      return r;
    }

    /// <summary>Runs then on the first element the selector finds under the root (no selector: the root).</summary>
    private HLResult First(string selector, Func<IntPtr, HLResult> then)
    {
      var r = Select(selector, out var found);
      if (r != HLDOM_OK) return Result(r);
      return found.Count == 0 ? Failed(HLDOM_OPERATION_FAILED, $"no element {selector}") : then(found[0]);
    }

    private List<string> Cells(IntPtr row)
    {
      var cells = new List<string>();
      HTMLayoutApi.HTMLayoutGetChildrenCount(row, out var count);
      for (var n = 0u; n < count; n++)
      {
        HTMLayoutApi.HTMLayoutGetNthChild(row, n, out var cell);
        HTMLayoutGetElementInnerText16(cell, out var text);
        cells.Add(text);
      }
      return cells;
    }

    private static string Utf8(byte[] bytes) => bytes == null ? null : Encoding.UTF8.GetString(bytes);

    private static HLResult Result(int code, object data = null)
    {
      if (code != HLDOM_OK) return Failed(code, null);
      return new HLResult { Code = code, Message = "", Data = data is bool b ? b.ToString().ToLower() : data?.ToString() };
    }

    private static HLResult Failed(int code, string message)
    {
      var name = code == HLDOM_INVALID_HWND ? "HLDOM_INVALID_HWND" : code == HLDOM_INVALID_HANDLE ? "HLDOM_INVALID_HANDLE"
        : code == HLDOM_INVALID_PARAMETER ? "HLDOM_INVALID_PARAMETER" : "HLDOM_OPERATION_FAILED";
      return new HLResult { Code = code, Message = message == null ? name : $"{name}: {message}" };
    }
  }
}
