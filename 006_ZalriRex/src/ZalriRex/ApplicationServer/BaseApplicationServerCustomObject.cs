/*
 * Lets callers reach public instance methods and properties by name at run time: Invoke calls a
 * method, Get reads a property and Set writes one, all through reflection on the runtime type, so
 * members that subclasses add are reachable too. An unknown name makes InvokeMember throw, and an
 * exception raised by the member arrives wrapped in TargetInvocationException.
 */
using System.Reflection;

namespace ZalriRex.ApplicationServer
{
	public class BaseApplicationServerCustomObject :
		IApplicationServerCustomObject
	{
		#region IApplicationServerCustomObject Members

		public virtual object Invoke(string method, params object[] parameters)
		{
#pragma warning disable 612,618
			return GetType().InvokeMember(
				method,
				BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance,
				null,
				this,
				parameters);
#pragma warning restore 612,618
		}

		public virtual object Get(string property)
		{
#pragma warning disable 612,618
			return GetType().InvokeMember(
				property,
				BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.Instance,
				null,
				this,
				new object[0]);
#pragma warning restore 612,618
		}

		public virtual void Set(string property, object value)
		{
#pragma warning disable 612,618
			GetType().InvokeMember(
				property,
				BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.Instance,
				null,
				this,
				new object[] { value });
#pragma warning restore 612,618
		}

		#endregion
	}
}
