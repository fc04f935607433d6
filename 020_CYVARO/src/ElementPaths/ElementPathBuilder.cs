/*
 * Builds a path string for an MSHTML element and rewrites selector strings. GetElementPath walks
 * from the element up through parentElement and asks GetElementSegment for one segment per
 * element. It stops at the first segment that is anchored by an attribute or id, then reverses the
 * list and joins it. GetElementSegment prefers attribute and id anchors, and otherwise falls back
 * to the tag name plus a sibling position. NormalizeSelector is independent and changes an
 * existing selector through table string replacements and a regex.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;
using MSHTML;
using Resources2;


namespace ElementPaths
{
  internal class ElementPathBuilder
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetElementPath(IHTMLElement element)
    {
      // A null element gives an empty string rather than an exception.
      if (element == null)
        return "";
      IHTMLElement current = element;
      ArrayList segments = new ArrayList();
      for (; current != null; current = current.parentElement)
      {
        string segment = GetElementSegment(current);
        if (segment != null)
        {
          segments.Add(segment);
          // Only the attribute and id branches of GetElementSegment return a segment that begins
          // with the separator. Such an anchor identifies the element by itself, so the walk stops
          // and ancestors above it are left out.
          if (segment.StartsWith(StringTable.twngEIxItv(22452)))
            break;
        }
      }
      // Segments were collected from the child upward, so reversing them puts the outermost
      // ancestor first.
      segments.Reverse();
      return JoinSegments(segments, StringTable.twngEIxItv(22452));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string JoinSegments(ArrayList segments, string separator)
    {
      StringBuilder builder = new StringBuilder();
      foreach (object segment in segments)
      {
        if (segment != null)
        {
          // The separator is placed before every segment, including the first, so the result
          // always begins with it. For an anchored segment, which already starts with the
          // separator, it appears twice in a row. For example, segments [A, B] give sep+A+sep+B.
          builder.Append(separator);
          builder.Append(segment);
        }
      }
      return builder.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetElementSegment(IHTMLElement element)
    {
      // Only the local copy is lowercased; the sibling comparisons below compare the raw
      // element.tagName on both sides.
      string tagName = element.tagName.ToLower();
      // The checks run in a fixed priority: the first table-named attribute, then the element id,
      // then a second table-named attribute, and finally the sibling position. The first match
      // wins and returns an anchored segment. Both attribute branches apply only when the tag
      // equals the same table string.
      string primaryAttribute = element.getAttribute(StringTable.twngEIxItv(22476), 0) as string;
      if (!string.IsNullOrEmpty(primaryAttribute) && tagName == StringTable.twngEIxItv(20896))
      {
        tagName = tagName + StringTable.twngEIxItv(22510) + primaryAttribute + StringTable.twngEIxItv(22552);
        return StringTable.twngEIxItv(22452) + tagName;
      }
      if (!string.IsNullOrEmpty(element.id))
      {
        tagName = tagName + StringTable.twngEIxItv(22560) + element.id + StringTable.twngEIxItv(22552);
        return StringTable.twngEIxItv(22452) + tagName;
      }
      string fallbackAttribute = element.getAttribute(StringTable.twngEIxItv(9908), 0) as string;
      if (!string.IsNullOrEmpty(fallbackAttribute) && tagName == StringTable.twngEIxItv(20896))
      {
        tagName = tagName + StringTable.twngEIxItv(22576) + fallbackAttribute + StringTable.twngEIxItv(22552);
        return StringTable.twngEIxItv(22452) + tagName;
      }
      // The index starts at 1 and goes up once for each earlier sibling with the same tagName;
      // text and comment nodes fail the IHTMLElement cast and are skipped. For example, the third
      // such sibling gets index 3, which is wrapped in the table bracket strings.
      int index = 1;
      IHTMLDOMNode node = element as IHTMLDOMNode;
      IHTMLDOMNode sibling = node.previousSibling;
      IHTMLElement siblingElement = sibling as IHTMLElement;
      while (sibling != null)
      {
        if (siblingElement != null && siblingElement.tagName == element.tagName)
          ++index;
        sibling = sibling.previousSibling;
        siblingElement = sibling as IHTMLElement;
      }
      if (index > 1)
      {
        tagName = tagName + StringTable.twngEIxItv(12294) + index.ToString() + StringTable.twngEIxItv(12472);
      }
      else
      {
        // The element is the first of its tag, so the following siblings are scanned. If any later
        // sibling shares the tag, a table marker is appended to set this element apart from a lone
        // element. If none does, the bare tag name is returned.
        IHTMLDOMNode nextNode = node.nextSibling;
        IHTMLElement nextElement = nextNode as IHTMLElement;
        while (nextNode != null)
        {
          if (nextElement != null && nextElement.tagName == element.tagName)
          {
            tagName += StringTable.twngEIxItv(20772);
            break;
          }
          nextNode = nextNode.nextSibling;
          nextElement = nextNode as IHTMLElement;
        }
      }
      return tagName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string NormalizeSelector(string selector, bool trimPrefix)
    {
      // When trimPrefix is set and the marker is present, the text is kept from one character past
      // the start of the first occurrence of the marker.
      if (selector.Contains(StringTable.twngEIxItv(22596)) & trimPrefix)
        selector = selector.Substring(selector.IndexOf(StringTable.twngEIxItv(22596)) + 1);
      // The order of these two calls matters. The first turns one table string into the separator,
      // and the second then converts every separator, including the ones just produced, into
      // another table string.
      selector = selector.Replace(StringTable.twngEIxItv(22610), StringTable.twngEIxItv(22452));
      selector = selector.Replace(StringTable.twngEIxItv(22452), StringTable.twngEIxItv(8126));
      System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(StringTable.twngEIxItv(22618), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
      System.Text.RegularExpressions.MatchCollection matches = pattern.Matches(selector);
      // Every regex match that appears wrapped in the same bracket strings used for sibling
      // indexes is rewrapped in a different pair. The matches are collected before any replacement
      // is made.
      for (int i = 0; i < matches.Count; ++i)
        selector = selector.Replace(StringTable.twngEIxItv(12294) + matches[i].Value + StringTable.twngEIxItv(12472), StringTable.twngEIxItv(22658) + matches[i].Value + StringTable.twngEIxItv(2412));
      return selector;
    }
  }
}
