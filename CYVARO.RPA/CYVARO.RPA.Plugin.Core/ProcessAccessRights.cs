using System;

namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// 进程访问权限: the Windows process access mask ProcessSecurity and ProcessAccessRule carry.
    /// The code only casts masks to and from it, so it names no bits.
    /// </summary>
    [Flags]
    public enum ProcessAccessRights
    {
    }
}
