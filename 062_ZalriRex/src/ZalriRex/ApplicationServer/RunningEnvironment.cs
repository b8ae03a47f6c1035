using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Bitness of the operating system and of this process, as logged at start.
    /// </summary>
    internal static class RunningEnvironment
    {
        public static bool Is64BitOS { get { return Environment.Is64BitOperatingSystem; } }

        public static bool Is64BitProcess { get { return Environment.Is64BitProcess; } }
    }
}
