/*
 * Bit flags for Search options, so members can be combined with |.
 */
using System;

namespace Belnolia.Api.Models.ContextData
{
    [Flags]
    public enum DataOptions
    {
        None = 0,
        /// <summary>
        /// Evaluates to 1 | 4 = 5; C# lets a member refer to members declared after it.
        /// </summary>
        Default = UserData | RecentHistory,
        UserData = 1,
        Data = UserData,
        SystemData = 2,
        RecentHistory = 4,
        FullHistory = 8,
    }
}
