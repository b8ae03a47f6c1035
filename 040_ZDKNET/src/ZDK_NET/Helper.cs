/*
 * Turns a native C string given to UnhandledCallback into a managed string and forwards it to the
 * static OnUnhandledCallback delegate, if one is set.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET
{
    public class Helper
    {
        public static OnUnhandledCallback OnUnhandledCallback = null;
        public static unsafe void UnhandledCallback(sbyte* str)
        {
            // With no delegate assigned, str is never read.
            if (OnUnhandledCallback != null)
            {
                string s = new string(str);
                OnUnhandledCallback.Invoke(s);
            }
        }
    }
}
