/*
 * Calls public instance methods and reads or writes public instance properties by name, using
 * reflection on the runtime type so members of derived classes are reachable. Errors from
 * InvokeMember, such as an unknown member name, reach the caller.
 */
using System.Reflection;

namespace ZalriRex.ApplicationServer
{
    public class BaseApplicationServerCustomObject : IApplicationServerCustomObject
    {
        #region IApplicationServerCustomObject Members

        public virtual object Invoke(string method, params object[] parameters)
        {
            return this.GetType().InvokeMember(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, this, parameters);
        }

        public virtual object Get(string property)
        {
            // A property getter takes no arguments, hence the empty array.
            return this.GetType().InvokeMember(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, this, new object[] { });
        }

        public virtual void Set(string property, object value)
        {
            this.GetType().InvokeMember(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { value });
        }

        #endregion
    }
}
