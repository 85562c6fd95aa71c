// Stands in for Windows' ACL'd named mutex (System.Threading.AccessControl): MutexAcl.Create makes a real named
// Mutex; the access rules are kept and have no effect on this OS.
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.Threading
{
    public static class MutexAcl
    {
        public static Mutex Create(bool initiallyOwned, string? name, out bool createdNew, MutexSecurity? mutexSecurity)
        {
            return new Mutex(initiallyOwned, name, out createdNew);
        }
    }
}

namespace System.Security.AccessControl
{
    public enum AccessControlType
    {
        Allow = 0
    }

    [Flags]
    public enum MutexRights
    {
        FullControl = 0x1F0001
    }

    public sealed class MutexAccessRule
    {
        /// <summary>
        /// The identity, rights and type are dropped here, while the .NET rule exposes them as
        /// IdentityReference, MutexRights and AccessControlType.
        /// </summary>
        public MutexAccessRule(SecurityIdentifier identity, MutexRights eventRights, AccessControlType type)
        {
        }
    }

    public sealed class MutexSecurity
    {
        private readonly List<MutexAccessRule> _accessRules = new List<MutexAccessRule>();

        public void AddAccessRule(MutexAccessRule rule)
        {
            _accessRules.Add(rule);
        }
    }
}

namespace System.Security.Principal
{
    public enum WellKnownSidType
    {
        WorldSid = 1
    }

    public sealed class SecurityIdentifier
    {
        public SecurityIdentifier(WellKnownSidType sidType, SecurityIdentifier? domainSid)
        {
        }
    }
}
