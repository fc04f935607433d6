/*
 * Holds a Windows handle and closes it with CloseHandle when disposed or finalized; zero and -1
 * count as invalid, so ReleaseHandle runs only for other values.
 */
namespace CYVARO.RPA
{
    using System;
    using System.Security;
    using System.Security.Permissions;
    using System.Runtime.CompilerServices;
    using System.Security.AccessControl;
    using System.Security.Principal;

    using Microsoft.Win32.SafeHandles;
    using CYVARO.RPA.Plugin.Core;

    /// <summary>
    /// 安全的句柄操作类
    /// </summary>
    public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public SafeTokenHandle() :
            base(true)
        {
        }

        /// <summary>
        /// 公共构造函数
        /// </summary>
        /// <param name="handle"></param>
        public SafeTokenHandle(IntPtr handle) :
            base(true)
        {
            // Because base(true) marks this wrapper as the owner, the wrapped handle is closed
            // when the object is released.
            this.SetHandle(handle);
        }

        /// <summary>
        /// 释放句柄资源
        /// </summary>
        /// <returns></returns>
        protected override bool ReleaseHandle()
        {
            // Returning false reports a failed close to the runtime.
            return NativeMethods.CloseHandle(this.handle);
        }
    }
}
