using System;

namespace ZalriRex.Data
{
    /// <summary>
    /// What BaseDbManagement may create for a configured credential (http.config
    /// credentials/@autocreate; absent or unknown means All).
    /// </summary>
    [Flags]
    public enum AutoCreateLevel
    {
        None = 0,
        AutoCreateUser = 0x01,
        AutoCreateLogin = 0x02,
        AutoCreateDbUser = 0x04,
        AutoCreateDbRoleMember = 0x08,
        DefaultDb = 0x10,
        All = AutoCreateUser | AutoCreateLogin | AutoCreateDbUser | AutoCreateDbRoleMember | DefaultDb,
    }
}
