/*
 * Role flags combine by bitwise OR; for example, Host (1) combined with Recorder (32) gives 33.
 */
using System;

namespace Belnolia.Api.Models.Chat
{
    [Flags]
    public enum ChatConversationRole
    {
        Undefined = 0,

        /// <summary>
        /// Shares zero with Undefined, so the two names compare equal and both mean no flag is set.
        /// </summary>
        Default = 0,

        Host = 1 << 0,

        Participant = 1 << 1,

        Guest = 1 << 2,

        Viewer = 1 << 3,

        Bot = 1 << 4,

        Recorder = 1 << 5
    }
}
