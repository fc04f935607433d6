/*
 * Pairs an accessible context node with an integer slot; both are fixed by the constructor and
 * only read back through the two getters.
 */
#region

using WindowsAccessBridgeInterop;

#endregion

namespace AccessibilityBridge
{
    class AccessibleContextHolder
    {
        int slot;
        AccessibleContextNode contextNode;

        public AccessibleContextHolder(AccessibleContextNode node,int index)
        {
            contextNode = node;
            slot = index;
        }

        public AccessibleContextNode GetContextNode()
        {
            return contextNode;
        }

        public int GetSlot()
        {
            return slot;
        }
    }
}
