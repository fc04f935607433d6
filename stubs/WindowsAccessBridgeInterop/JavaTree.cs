// Part of the stand-in for WindowsAccessBridgeInterop.dll, also compiled into the Java pipe host stand-in
// (stubs/JavaPipeHost): the Java programs both play, read from one JSON file. The file names JVMs
// ({"vmid", "windows"}), each with its top-level windows, and under each window a tree of accessible
// contexts: {"role", "name", "description", "states" (comma list, e.g. "enabled,editable"), "hwnd" (top-level
// windows), "x", "y", "width", "height", "text" (the text interface, absent = none; "selectionStart", "selectionEnd" its selected part), "value" (the current
// value, e.g. "1" for a checked box), "selected" (indexes of the selected children, absent = no selection
// interface), "multiple" (several children may be selected), "columns" (a table: cells are the children,
// row by row), "actions", "children"}. The file is $JAVA_ACCESS_BRIDGE_TREE, else java-tree.json beside
// this assembly. Changes (text set, selection, values) live in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace WindowsAccessBridgeInterop
{
    internal class JavaTree
    {
        public List<JavaJvm> jvms = new List<JavaJvm>();

        private readonly Dictionary<long, JavaContext> contexts = new Dictionary<long, JavaContext>();

        public static string DefaultPath =>
            Environment.GetEnvironmentVariable("JAVA_ACCESS_BRIDGE_TREE")
            ?? Path.Combine(Path.GetDirectoryName(typeof(JavaTree).Assembly.Location), "java-tree.json");

        public static JavaTree Load(string path)
        {
            var tree = JsonConvert.DeserializeObject<JavaTree>(File.ReadAllText(path));
            long handle = 0;
            foreach (var jvm in tree.jvms)
                foreach (var window in jvm.windows)
                    tree.Register(jvm, window, null, ref handle);
            return tree;
        }

        private void Register(JavaJvm jvm, JavaContext context, JavaContext parent, ref long handle)
        {
            context.Jvm = jvm;
            context.Parent = parent;
            context.Handle = ++handle;
            contexts[context.Handle] = context;
            foreach (var child in context.children)
                Register(jvm, child, context, ref handle);
        }

        /// <summary>The context behind a handle of the JVM vmid, null if there is none.</summary>
        public JavaContext Find(int vmid, long handle) =>
            contexts.TryGetValue(handle, out var context) && context.Jvm.vmid == vmid ? context : null;

        public JavaContext Window(IntPtr hwnd) =>
            jvms.SelectMany(j => j.windows).FirstOrDefault(w => w.hwnd != 0 && w.hwnd == hwnd.ToInt64());
    }

    internal class JavaJvm
    {
        public int vmid;
        public List<JavaContext> windows = new List<JavaContext>();
    }

    internal class JavaContext
    {
        public string role = "";
        public string name = "";
        public string description = "";
        public string states = "";
        public long hwnd;
        public int x, y, width, height;
        public string text;
        public int selectionStart, selectionEnd;
        public string value;
        public List<int> selected;
        public bool multiple;
        public int columns;
        public List<string> actions = new List<string>();
        public List<JavaContext> children = new List<JavaContext>();

        [JsonIgnore] public JavaJvm Jvm;
        [JsonIgnore] public JavaContext Parent;
        [JsonIgnore] public long Handle;

        public Rectangle Bounds => new Rectangle(x, y, width, height);

        /// <summary>A top-level window has no accessible parent (-1), as in Java.</summary>
        public int IndexInParent => Parent == null ? -1 : Parent.children.IndexOf(this);

        public JavaContext Window => Parent == null ? this : Parent.Window;

        public bool HasState(string state) => states.Split(',').Any(s => s.Trim() == state);

        /// <summary>
        /// Java's addAccessibleSelection: a list that allows one selection replaces it, one that allows
        /// several adds to it; an index outside the children changes nothing.
        /// </summary>
        public void AddSelection(int index)
        {
            if (selected == null || index < 0 || index >= children.Count)
                return;
            if (!multiple)
                selected.Clear();
            if (!selected.Contains(index))
                selected.Add(index);
            selected.Sort();
        }
    }
}
