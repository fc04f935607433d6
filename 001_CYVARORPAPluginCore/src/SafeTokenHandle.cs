/*
 * Owns a Windows token handle and closes it with NativeMethods.CloseHandle when the handle is
 * released; zero and -1 count as invalid and are never closed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// 安全的令牌句柄
    /// </summary>
    public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeTokenHandle() : base(true)
        {
        }

        public SafeTokenHandle(IntPtr handle) : base(true)
        {
            // Takes ownership of a raw handle that already exists.
            this.SetHandle(handle);
        }

        /// <summary>
        /// 在派生类中重写时，执行释放非托管资源所需的代码。
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(this.handle);
        }
    }
}
