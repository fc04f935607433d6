// Stand-in for WindowsAccessBridgeInterop.dll's node classes (AccessibleNode, AccessibleJvm,
// AccessibleContextNode, AccessibleWindow) and their property lists: views of the bridge's tree
// (JavaTree.cs) by vmid and context handle. A JVM's children are its top-level windows; a top-level window
// has no parent (Java gives it none); every answer is read from the tree when asked, so nothing is cached.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WindowsAccessBridgeInterop
{
    public abstract class AccessibleNode
    {
        protected AccessibleNode(AccessBridge accessBridge, int jvmId)
        {
            AccessBridge = accessBridge;
            JvmId = jvmId;
        }

        public AccessBridge AccessBridge { get; }

        public int JvmId { get; }

        public abstract AccessibleNode GetParent();

        public abstract IEnumerable<AccessibleNode> GetChildren();

        public abstract PropertyList GetProperties(PropertyOptions options);

        public abstract string GetTitle();

        public virtual int GetIndexInParent() => -1;

        public virtual Rectangle? GetScreenRectangle() => null;

        /// <summary>Drops what the node read before; the stand-in reads the tree on each call.</summary>
        public virtual void Refresh()
        {
        }

        /// <summary>The path from this node down to the deepest node whose bounds hold the point, else null.</summary>
        public Path<AccessibleNode> GetNodePathAt(Point screenPoint)
        {
            var rectangle = GetScreenRectangle();
            if (rectangle != null && !rectangle.Value.Contains(screenPoint))
                return null;
            foreach (var child in GetChildren())
            {
                var path = child.GetNodePathAt(screenPoint);
                if (path != null)
                {
                    path.Nodes.Insert(0, this);
                    return path;
                }
            }
            return rectangle == null ? null : new Path<AccessibleNode>(this);
        }
    }

    public class AccessibleJvm : AccessibleNode
    {
        private readonly List<AccessibleWindow> windows;

        public AccessibleJvm(AccessBridge accessBridge, int jvmId, List<AccessibleWindow> windows) : base(accessBridge, jvmId)
        {
            this.windows = windows;
        }

        public override AccessibleNode GetParent() => null;

        public override IEnumerable<AccessibleNode> GetChildren() => windows;

        public override PropertyList GetProperties(PropertyOptions options) => new PropertyList { new PropertyNode("JVM Id", JvmId) };

        public override string GetTitle() => "JVM " + JvmId;
    }

    public class AccessibleContextNode : AccessibleNode
    {
        public AccessibleContextNode(AccessBridge accessBridge, JavaObjectHandle ac) : base(accessBridge, ac.JvmId)
        {
            AccessibleContextHandle = ac;
        }

        public JavaObjectHandle AccessibleContextHandle { get; }

        private JavaContext Context => AccessBridge.Context(JvmId, AccessibleContextHandle);

        public AccessibleContextInfo GetInfo()
        {
            var c = Context;
            // Only these fields are filled here, and the rest keep their defaults. The Java Access
            // Bridge fills every field of AccessibleContextInfo, such as description, states,
            // index in parent and child count.
            return new AccessibleContextInfo
            {
                name = c.name,
                role = c.role,
                x = c.x,
                y = c.y,
                width = c.width,
                height = c.height,
                accessibleSelection = c.selected == null ? 0 : 1,
                accessibleText = c.text == null ? 0 : 1,
            };
        }

        public override AccessibleNode GetParent()
        {
            var parent = Context.Parent;
            return parent == null ? null : Node(parent);
        }

        public override IEnumerable<AccessibleNode> GetChildren() => Context.children.Select(Node).ToList();

        private AccessibleNode Node(JavaContext context) => context.Parent == null
            ? new AccessibleWindow(AccessBridge, new IntPtr(context.hwnd), AccessBridge.Handle(context))
            : new AccessibleContextNode(AccessBridge, AccessBridge.Handle(context));

        public override PropertyList GetProperties(PropertyOptions options)
        {
            var c = Context;
            var list = new PropertyList
            {
                new PropertyNode("Name", c.name),
                new PropertyNode("Description", c.description),
                new PropertyNode("Role", c.role),
                new PropertyNode("States", c.states),
                new PropertyGroup("Bounds", () => new PropertyList
                {
                    new PropertyNode("X", c.x), new PropertyNode("Y", c.y),
                    new PropertyNode("Width", c.width), new PropertyNode("Height", c.height),
                }),
                new PropertyNode("Index in parent", c.IndexInParent),
                new PropertyNode("Children count", c.children.Count),
            };
            if (c.Parent == null)
                list.Add(new PropertyNode("Hwnd", c.hwnd));
            return list;
        }

        public override string GetTitle()
        {
            var c = Context;
            return string.IsNullOrEmpty(c.name) ? c.role : c.role + ": " + c.name;
        }

        public override int GetIndexInParent() => Context.IndexInParent;

        public override Rectangle? GetScreenRectangle() => Context.Bounds;
    }

    public class AccessibleWindow : AccessibleContextNode
    {
        public AccessibleWindow(AccessBridge accessBridge, IntPtr hwnd, JavaObjectHandle ac) : base(accessBridge, ac)
        {
            Hwnd = hwnd;
        }

        public IntPtr Hwnd { get; }
    }

    public class Path<T>
    {
        internal readonly List<T> Nodes;

        internal Path(T leaf)
        {
            Nodes = new List<T> { leaf };
        }

        public T Leaf => Nodes[Nodes.Count - 1];
    }

    /// <summary>Which properties GetProperties gives; the stand-in gives them all.</summary>
    [Flags]
    public enum PropertyOptions
    {
    }

    public class PropertyList : List<PropertyNode>
    {
    }

    public class PropertyNode
    {
        public PropertyNode(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>A property made of others, read when LoadChildren is called.</summary>
    public class PropertyGroup : PropertyNode
    {
        private readonly Func<PropertyList> load;

        public PropertyGroup(string name, Func<PropertyList> load) : base(name, null)
        {
            this.load = load;
        }

        public PropertyList Children { get; private set; } = new PropertyList();

        public void LoadChildren()
        {
            Children = load();
        }
    }
}
