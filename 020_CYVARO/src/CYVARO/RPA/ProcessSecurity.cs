/*
 * Wraps the access-control list of a process kernel object so rules can be read, added and written
 * back through the .NET access-control model. ProcessSecurity loads the Access section from a
 * process handle on construction and collects rules through AddAccessRule. SaveChanges then writes
 * them to a handle. The base class calls AccessRuleFactory to turn raw entries into
 * ProcessAccessRule objects whose mask is typed as ProcessAccessRights. Audit rules are not
 * supported.
 */
namespace CYVARO.RPA
{
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using CYVARO.RPA.Plugin.Core;

    public class ProcessSecurity : NativeObjectSecurity
    {
        /// <summary>
        /// Passing false for isContainer marks the process as a non-container object, and only the
        /// discretionary access list is read from the handle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessSecurity(SafeHandle processHandle) : base(false, ResourceType.KernelObject, processHandle, AccessControlSections.Access)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddAccessRule(ProcessAccessRule rule)
        {
            // This typed overload restricts callers to ProcessAccessRule; the change stays in
            // memory until SaveChanges persists it.
            base.AddAccessRule(rule);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveChanges(SafeHandle processHandle)
        {
            // Writes the in-memory Access section to the given handle, which must allow changing
            // the DACL.
            this.Persist(processHandle, AccessControlSections.Access);
        }

        public override Type AccessRightType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return typeof(ProcessAccessRights); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AccessRule AccessRuleFactory(IdentityReference identityReference, 
            int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, 
            PropagationFlags propagationFlags, 
            AccessControlType type)
        {
            // The integer mask from a raw entry is cast directly, so bits without a named
            // ProcessAccessRights value are kept unchanged.
            return new ProcessAccessRule(identityReference, (ProcessAccessRights)accessMask, isInherited, inheritanceFlags, propagationFlags, type);
        }

        public override Type AccessRuleType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return typeof(ProcessAccessRule); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
        {
            // Building an audit rule and reading AuditRuleType both throw NotSupportedException.
            throw new NotSupportedException();
        }

        public override Type AuditRuleType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { throw new NotSupportedException(); }
        }
    }

    public class ProcessAccessRule : AccessRule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessAccessRule(IdentityReference identityReference, ProcessAccessRights accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type) :
            base(identityReference, (int)accessMask, isInherited, inheritanceFlags, propagationFlags, type)
        {

        }

        /// <summary>
        /// Exposes the inherited integer mask as ProcessAccessRights, the inverse of the cast made
        /// in the constructor.
        /// </summary>
        public ProcessAccessRights ProcessAccessRights {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ProcessAccessRights)this.AccessMask; }
        }
    }
}
