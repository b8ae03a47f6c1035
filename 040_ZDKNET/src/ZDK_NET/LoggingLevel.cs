/*
 * Logging levels numbered from zero, with None as 0 and Stack as 6.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum LoggingLevel {
        None,
        Critical,
        Error,
        Warning,
        Info,
        Debug,
        Stack,
    }
}
