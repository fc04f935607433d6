/*
 * Reads the access-control list of a Windows kernel object, here a process, into a .NET
 * object-security wrapper, lets callers add allow or deny entries, then writes the list back. The
 * constructor reads only the access section from a handle. AddAccessRule changes the list in
 * memory, and SaveChanges writes it back through a handle. The overrides let the base class turn
 * raw access masks into ProcessAccessRule objects carrying ProcessAccessRights values. Audit rules
 * are not supported.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// 进程安全认证
    /// </summary>
    public class ProcessSecurity : NativeObjectSecurity
    {
        /// <summary>
        /// 创建进程安全
        /// </summary>
        public ProcessSecurity(SafeHandle processHandle) : base(false, ResourceType.KernelObject, processHandle, AccessControlSections.Access)
        {
        }

        /// <summary>
        /// 添加访问规则
        /// </summary>
        public void AddAccessRule(ProcessAccessRule rule)
        {
            // Only the in-memory list changes here; the process sees nothing until SaveChanges is
            // called.
            base.AddAccessRule(rule);
        }

        /// <summary>
        /// 保存修改信息
        /// </summary>
        public void SaveChanges(SafeHandle processHandle)
        {
            // Writes back only the access section, the same section the constructor read; the
            // handle must allow changing the object's access list.
            this.Persist(processHandle, AccessControlSections.Access);
        }

        /// <summary>
        /// 获取访问权限类型
        /// </summary>
        public override Type AccessRightType => typeof(ProcessAccessRights);

        /// <summary>
        /// 工厂创建访问规则
        /// </summary>
        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
        {
            // The base class calls this when it builds rules from the raw list, so the integer
            // mask is cast straight to ProcessAccessRights and keeps any bits outside the enum.
            return new ProcessAccessRule(identityReference, (ProcessAccessRights)accessMask, isInherited, inheritanceFlags, propagationFlags, type);
        }

        /// <summary>
        /// 获取访问权限规则
        /// </summary>
        public override Type AccessRuleType
        {
            get => typeof(ProcessAccessRule);
        }

        /// <summary>
        /// 工厂创建审计规则
        /// </summary>
        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
        {
            // The object is read without its audit section, so any request for an audit rule fails
            // here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取审计权限规则
        /// </summary>
        public override Type AuditRuleType
        {
            get => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 进程访问规则
    /// </summary>
    public class ProcessAccessRule : AccessRule
    {
        /// <summary>
        /// 创建访问规则
        /// </summary>
        public ProcessAccessRule(IdentityReference identityReference, ProcessAccessRights accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type) : base(identityReference, (int)accessMask, isInherited, inheritanceFlags, propagationFlags, type)
        {
        }

        /// <summary>
        /// 进程访问权限
        /// </summary>
        public ProcessAccessRights ProcessAccessRights
        {
            // Casts the base integer mask back to the enum passed to the constructor.
            get => (ProcessAccessRights)AccessMask;
        }
    }
}
