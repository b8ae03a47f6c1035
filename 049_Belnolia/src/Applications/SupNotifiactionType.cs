#region Usings
using System;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows.Forms;


using Belnolia;
using System.Data.SqlClient;

#endregion


namespace Belnolia.Applications
{
    /// <summary>
    /// Values are distinct bits, so kinds combine with bitwise OR, e.g. VoiceListen|ViewScreen is
    /// 5.
    /// </summary>
    [Flags]
    public enum SupNotifiactionType
    {
        /// <summary>
        /// Zero means no supervision; test flags with HasFlag or masks, never against None.
        /// </summary>
        None = 0,
        VoiceListen = 1,
        VoiceRecord = 2,
        ViewScreen = 4
    }
}
