/*
 * Pairs an accessibility context node with an integer depth, both fixed at construction; the class
 * has only getters, so each entry is read-only after creation.
 */
using WindowsAccessBridgeInterop;
using System.Runtime.CompilerServices;

namespace Accessibility.Bridge
{
    class AccessibleContextEntry
    {
        private AccessibleContextNode _internalAccessibleContextNode;
        private int _internalAccessibilityDepth;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AccessibleContextEntry(AccessibleContextNode inspect, int depth)
        {
            this._internalAccessibleContextNode = inspect;
            this._internalAccessibilityDepth = depth;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetIndex()
        {
            // Returns the depth passed to the constructor, not a position in any list.
            return this._internalAccessibilityDepth;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AccessibleContextNode GetContextNode()
        {
            return this._internalAccessibleContextNode;
        }
    }
}
