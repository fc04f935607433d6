using System.Collections.Generic;
using System.Linq;
using WindowsAccessBridgeInterop;

namespace CYVARO.RPA.Java
{
    /// <summary>
    /// One step of a Java selector: the role and name of a node on the path from its top-level window
    /// down, and where the name does not tell it from its siblings, its index in the parent (in a table,
    /// its row and column). A node matches when every enabled property equals the node's.
    /// </summary>
    public class SelectorStep : SelectorItem
    {
        public SelectorStep(SelectorItem item)
        {
            this.SetBackingFieldValues(item._backingFieldValues);
            this.Properties = item.Properties;
        }

        /// <summary>isTop: the top-level window's step, whose properties cannot be switched off.</summary>
        public SelectorStep(JavaNode node, bool isTop)
        {
            this.Properties = new List<SelectorItemProperty>();
            AddProperty("role", node.Role);
            AddProperty("name", node.Name);
            foreach (var property in Properties)
                property.CanDisable = !isTop;
        }

        public void BuildBySpec(JavaNode node, JavaNode parent)
        {
            if (parent != null && parent.Role == "table")
            {
                AddProperty("row", node.row);
                AddProperty("column", node.column);
            }
            else if (string.IsNullOrEmpty(node.Name))
            {
                AddProperty("idx", node.Idx);
            }
        }

        /// <summary>The descendants of node that match, depth first.</summary>
        public JavaNode[] Filter(JavaNode node)
        {
            var found = new List<JavaNode>();
            foreach (JavaNode child in node.Children)
            {
                if (Match(child))
                    found.Add(child);
                found.AddRange(Filter(child));
            }
            return found.ToArray();
        }

        public bool Match(JavaNode node)
        {
            return Properties.Where(p => p.Enabled).All(p => NodeValue(node, p.Name) == p.Value);
        }

        private void AddProperty(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                Properties.Add(new SelectorItemProperty(name, value));
        }

        private static string NodeValue(JavaNode node, string name)
        {
            switch (name)
            {
                case "role":
                    return node.Role;
                case "name":
                    return node.Name;
                case "idx":
                    return node.Idx;
                case "row":
                case "column":
                    // As BuildJavaNodeSelector numbers a table's cells: row by row.
                    var parent = node.Parent as JavaNode;
                    var table = parent?.RootNode as AccessibleContextNode;
                    if (table == null || parent.Role != "table"
                        || !table.AccessBridge.Functions.GetAccessibleTableInfo(table.JvmId, table.AccessibleContextHandle, out AccessibleTableInfo tableInfo)
                        || tableInfo.rowCount == 0)
                        return "-1";
                    var index = node.RootNode.GetIndexInParent();
                    return (name == "row" ? index / tableInfo.columnCount : index % tableInfo.columnCount).ToString();
                default:
                    return null;
            }
        }
    }
}
