// Stand-in for WindowsAccessBridgeInterop.dll's AccessBridge and AccessBridgeFunctions: the bridge that the
// Java Access Bridge DLL (WindowsAccessBridge-32/64.dll) and the running JVMs make. Initialize reads the
// Java programs of the tree file (JavaTree.cs); each function answers from, or changes, that tree, by the
// same vmid and context handles the nodes carry. A handle the bridge does not know throws, as a call with
// a stale handle fails in the real bridge; without Initialize there are no JVMs and every lookup throws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WindowsAccessBridgeInterop
{
    public class AccessBridge : IDisposable
    {
        internal JavaTree Tree;

        public AccessBridge()
        {
            Functions = new AccessBridgeFunctions(this);
        }

        /// <summary>Raised once the bridge has started (the real one spells it so).</summary>
        public event EventHandler Initilized;

        public AccessBridgeFunctions Functions { get; }

        /// <summary>The size of the text buffers the bridge fills.</summary>
        public int TextBufferLengthLimit => 1024;

        /// <summary>Starts the bridge: reads the tree file; a missing file throws, as a missing bridge DLL does.</summary>
        public void Initialize()
        {
            Tree = JavaTree.Load(JavaTree.DefaultPath);
            Initilized?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Tree = null;
        }

        /// <summary>The JVMs with their top-level windows, each made by windowFunc from its handle.</summary>
        public List<AccessibleJvm> EnumJvms(Func<IntPtr, AccessibleWindow> windowFunc)
        {
            var jvms = new List<AccessibleJvm>();
            foreach (var jvm in Tree?.jvms ?? new List<JavaJvm>())
            {
                var windows = jvm.windows.Select(w => windowFunc(new IntPtr(w.hwnd))).Where(w => w != null).ToList();
                jvms.Add(new AccessibleJvm(this, jvm.vmid, windows));
            }
            return jvms;
        }

        /// <summary>The Java top-level window of hwnd, null if hwnd is no Java window.</summary>
        public AccessibleWindow CreateAccessibleWindow(IntPtr hwnd)
        {
            var window = Tree?.Window(hwnd);
            return window == null ? null : new AccessibleWindow(this, hwnd, new JavaObjectHandle(window.Jvm.vmid, new JOBJECT64(window.Handle)));
        }

        internal JavaContext Context(int vmid, JavaObjectHandle ac)
        {
            return Tree?.Find(vmid, ac.Handle.Value)
                ?? throw new ArgumentException("No accessible context " + ac.Handle.Value + " in JVM " + vmid);
        }

        internal JavaObjectHandle Handle(JavaContext context) => new JavaObjectHandle(context.Jvm.vmid, new JOBJECT64(context.Handle));
    }

    public class AccessBridgeFunctions
    {
        private readonly AccessBridge bridge;

        internal AccessBridgeFunctions(AccessBridge bridge)
        {
            this.bridge = bridge;
        }

        public bool IsJavaWindow(IntPtr window) => bridge.Tree?.Window(window) != null;

        public IntPtr GetHWNDFromAccessibleContext(int vmid, JavaObjectHandle ac) => new IntPtr(bridge.Context(vmid, ac).Window.hwnd);

        /// <summary>The letter, word and sentence at index; the stand-in's texts are one sentence each.</summary>
        public bool GetAccessibleTextItems(int vmid, JavaObjectHandle ac, out AccessibleTextItemsInfo textItems, int index)
        {
            var context = bridge.Context(vmid, ac);
            textItems = new AccessibleTextItemsInfo();
            if (context.text == null)
                return false;
            textItems.sentence = context.text;
            return true;
        }

        /// <summary>The text's length; x, y ask for the index at a point, which no caller reads.</summary>
        public bool GetAccessibleTextInfo(int vmid, JavaObjectHandle ac, out AccessibleTextInfo textInfo, int x, int y)
        {
            var context = bridge.Context(vmid, ac);
            textInfo = new AccessibleTextInfo();
            if (context.text == null)
                return false;
            textInfo.charCount = context.text.Length;
            return true;
        }

        /// <summary>The characters from start to end, both included, into text, at most len of them.</summary>
        public bool GetAccessibleTextRange(int vmid, JavaObjectHandle ac, int start, int end, char[] text, short len)
        {
            var context = bridge.Context(vmid, ac);
            if (context.text == null || start < 0 || end < start || end >= context.text.Length)
                return false;
            context.text.CopyTo(start, text, 0, Math.Min(Math.Min(end - start + 1, len), text.Length));
            return true;
        }

        /// <summary>Sets the text of an editable text context.</summary>
        public bool SetTextContents(int vmid, JavaObjectHandle ac, string text)
        {
            var context = bridge.Context(vmid, ac);
            if (context.text == null || !context.HasState("editable"))
                return false;
            context.text = text;
            return true;
        }

        public bool GetAccessibleTextSelectionInfo(int vmid, JavaObjectHandle ac, out AccessibleTextSelectionInfo textSelectionInfo)
        {
            var context = bridge.Context(vmid, ac);
            textSelectionInfo = new AccessibleTextSelectionInfo();
            if (context.text == null)
                return false;
            textSelectionInfo.selectedText = context.text.Substring(context.selectionStart, context.selectionEnd - context.selectionStart);
            return true;
        }

        /// <summary>The i-th selected child (in child order); a null handle when there is none.</summary>
        public JavaObjectHandle GetAccessibleSelectionFromContext(int vmid, JavaObjectHandle ac, int i)
        {
            var context = bridge.Context(vmid, ac);
            if (context.selected == null || i < 0 || i >= context.selected.Count)
                return new JavaObjectHandle(vmid, new JOBJECT64(0));
            return bridge.Handle(context.children[context.selected[i]]);
        }

        public void AddAccessibleSelectionFromContext(int vmid, JavaObjectHandle ac, int i)
        {
            bridge.Context(vmid, ac).AddSelection(i);
        }

        public bool GetCurrentAccessibleValueFromContext(int vmid, JavaObjectHandle ac, StringBuilder value, short len)
        {
            var context = bridge.Context(vmid, ac);
            if (context.value == null)
                return false;
            value.Append(context.value.Length > len ? context.value.Substring(0, len) : context.value);
            return true;
        }

        public bool GetAccessibleTableInfo(int vmid, JavaObjectHandle ac, out AccessibleTableInfo tableInfo)
        {
            var context = bridge.Context(vmid, ac);
            tableInfo = new AccessibleTableInfo();
            if (context.columns <= 0)
                return false;
            tableInfo.columnCount = context.columns;
            tableInfo.rowCount = (context.children.Count + context.columns - 1) / context.columns;
            return true;
        }

        public bool GetAccessibleActions(int vmid, JavaObjectHandle ac, out AccessibleActions accessibleActions)
        {
            var context = bridge.Context(vmid, ac);
            accessibleActions = new AccessibleActions
            {
                actionsCount = context.actions.Count,
                actionInfo = context.actions.Select(a => new AccessibleActionInfo { name = a }).ToArray(),
            };
            return true;
        }
    }
}
