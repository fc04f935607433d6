// Stand-in for WindowsAccessBridgeInterop.dll's handle and info types: the fields the bridge's functions
// fill (only those the callers read).
namespace WindowsAccessBridgeInterop
{
    public struct JOBJECT64
    {
        public JOBJECT64(long value)
        {
            Value = value;
        }

        public long Value { get; }
    }

    /// <summary>An object of one JVM: the JVM's id and the object's handle there.</summary>
    public class JavaObjectHandle
    {
        public JavaObjectHandle(int jvmId, JOBJECT64 handle)
        {
            JvmId = jvmId;
            Handle = handle;
        }

        public int JvmId { get; }

        public JOBJECT64 Handle { get; }
    }

    public class AccessibleContextInfo
    {
        public string name;
        public string role;
        public int x;
        public int y;
        public int width;
        public int height;
        public int accessibleSelection;
        public int accessibleText;
    }

    public class AccessibleTextItemsInfo
    {
        public string sentence;
    }

    public class AccessibleTextInfo
    {
        public int charCount;
    }

    public class AccessibleTextSelectionInfo
    {
        public string selectedText;
    }

    public class AccessibleTableInfo
    {
        public int rowCount;
        public int columnCount;
    }

    public class AccessibleActions
    {
        public int actionsCount;
        public AccessibleActionInfo[] actionInfo = new AccessibleActionInfo[0];
    }

    public class AccessibleActionInfo
    {
        public string name;
    }
}
