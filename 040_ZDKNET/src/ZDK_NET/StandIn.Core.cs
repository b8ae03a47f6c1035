// Stand-in for the native ZDK softphone SDK: the pieces of the C++/CLI runtime that the decompiled wrapper (040)
// names and lacks. There is no native SDK here: no wrapper holds a native object (every cppRef stays null) and
// releasing one calls nothing.
using System;

/// <summary>
/// The module's release helpers for native objects and arrays (global, as C++/CLI module functions are).
/// </summary>
internal static unsafe class Module1
{
    public static void delPtr(void* pointer)
    {
    }

    public static void DeleteArray(void* pointer)
    {
    }
}

namespace ZDK_NET
{
    /// <summary>
    /// Base of the SDK's wrapper objects.
    /// </summary>
    public abstract class ZHandle
    {
    }

    /// <summary>
    /// How a call changes hands between accounts.
    /// </summary>
    public enum OwnershipChange
    {
        Added,
        Removed
    }

    // Each wrapper type registers its native event listeners once; with no native SDK there is none to register.
    public partial class Account { private static bool RegisterEventListeners() { return true; } }
    public partial class Call { private static bool RegisterEventListeners() { return true; } }
    public partial class Message { private static bool RegisterEventListeners() { return true; } }
    public partial class Conference { private static bool RegisterEventListeners() { return true; } }
    public partial class CallsProvider { private static bool RegisterEventListeners() { return true; } }
    public partial class AccountProvider { private static bool RegisterEventListeners() { return true; } }
    public partial class ConferenceProvider { private static bool RegisterEventListeners() { return true; } }
    public partial class DNSRequest { private static bool RegisterEventListeners() { return true; } }
    public partial class AudioEndpointControl { private static bool RegisterEventListeners() { return true; } }
    public partial class Context { private static bool RegisterEventListeners() { return true; } }
    public partial class OSCallRepresentative { private static bool RegisterEventListeners() { return true; } }
}

namespace ZDK
{
    /// <summary>
    /// The native forms of the media channel and ownership change enums.
    /// </summary>
    public enum CallMediaChannel
    {
        Audio,
        Video
    }

    public enum OwnershipChange
    {
        Added,
        Removed
    }
}

namespace std
{
    /// <summary>
    /// Native blocks that the callbacks' pointer forms point at.
    /// </summary>
    public struct FixedBlock16Slot05 { }

    public struct FixedBlock16Slot16 { }

    public struct FixedBlock16Slot41 { }
}
