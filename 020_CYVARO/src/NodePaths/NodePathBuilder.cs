/*
 * Builds a path string for an HtmlAgilityPack node. It walks up through ParentNode and keeps one
 * segment per named node. With useId, the first node that has an id becomes a segment that ends
 * the walk. The segments are then reversed and joined with a separator between them.
 */
using HtmlAgilityPack;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;
using CYVARO.RPA;
using Resources2;


namespace NodePaths
{
  internal class NodePathBuilder
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetNodePath(HtmlNode node, bool useId)
    {
      // A null node gives string.Empty.
      if (node == null)
        return string.Empty;
      HtmlNode current = node;
      ArrayList segments = new ArrayList();
      for (; current != null; current = current.ParentNode)
      {
        string segment = GetNodeSegment(current, useId);
        if (segment != null)
        {
          segments.Add(segment);
          // The walk stops at the first segment that contains the table marker, so ancestors above
          // that point are left out of the path.
          if (segment.Contains(StringTable.twngEIxItv(19826)))
            break;
        }
      }
      segments.Reverse();
      return JoinSegments(segments, StringTable.twngEIxItv(6418));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetNodeSegment(HtmlNode node, bool useId)
    {
      string name = node.Name.ToLower();
      // Nodes with no name, and nodes whose name equals the table string, give null. They are
      // skipped without ending the walk.
      if (string.IsNullOrEmpty(name))
        return (string) null;
      if (name == StringTable.twngEIxItv(22688))
        return (string) null;
      if (useId)
      {
        string id = node.Id;
        // With useId, a non-empty id replaces the tag name entirely through the table format
        // string, and no sibling index is added.
        if (!string.IsNullOrEmpty(id))
        {
          name = string.Format(StringTable.twngEIxItv(22710), (object) id);
          return name;
        }
      }
      // The index counts earlier siblings whose Name equals this node's Name, using the raw Name.
      // The first such node gets no suffix; for example, the second li gets the table format
      // filled with 2.
      int index = 1;
      for (HtmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
      {
        if (sibling.Name == node.Name)
          ++index;
      }
      if (index > 1)
        name += string.Format(StringTable.twngEIxItv(22722), (object) index);
      return name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string JoinSegments(ArrayList segments, string separator)
    {
      StringBuilder builder = new StringBuilder();
      foreach (object segment in segments)
      {
        if (segment != null)
        {
          // The separator goes only between segments, so the result neither starts nor ends with
          // it, unlike ElementPathBuilder.JoinSegments.
          if (builder.Length > 0)
            builder.Append(separator);
          builder.Append(segment);
        }
      }
      return builder.ToString();
    }
  }
}
