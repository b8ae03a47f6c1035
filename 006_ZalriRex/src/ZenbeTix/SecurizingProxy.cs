using System;
using System.Reflection;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

// if you are using remoting over remote connections, then you need to swap out RealProxy for another implemntation that supports SoapFormatter (why? Everything is marked Serializable, but RealProxy is not. And RealProxy requires no serial ctor. Oh well..)


namespace ZenbeTix
{
	/// <summary>
	/// This class provides a proxy to the actual object. Any calls made are secure and protected from any exceptions in the isolated domain.
	/// </summary>
    public class SecurizingProxy<T> : RealProxy
    {
        private readonly T m_Instance;

        private SecurizingProxy(T instance)
            : base(typeof(T))
        {
            m_Instance = instance;
        }

        /// <summary>
        /// Every call gets a new proxy around the same instance; T must be an interface or a
        /// MarshalByRefObject type for the transparent proxy to be built.
        /// </summary>
        public static T Create(T instance)
        {
            return (T)new SecurizingProxy<T>(instance).GetTransparentProxy();
        }


        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage callMsg = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)callMsg.MethodBase;

            try
            {
                // Out and ref arguments are copied back in the reply.
                object[] args = callMsg.Args;
                var result = method.Invoke(m_Instance, args);
                return new ReturnMessage(result, args, args.Length, callMsg.LogicalCallContext, callMsg);
            }
            catch (Exception ex)
            {
                // Every exception is swallowed; callers cannot tell a failure from a real default
                // result.
                Console.WriteLine("Exception: " + ex);

                // gloss over the exception - it is in the isolated domain.
                // also return a blank result just in case callers are expecting to get back something
                if (method.ReturnType != null && method.ReturnType != typeof(void) && method.ReturnType.IsValueType)
                    return new ReturnMessage(Activator.CreateInstance(method.ReturnType), null, 0, callMsg.LogicalCallContext, callMsg);

                // Reference types and void methods get null back; value types got a
                // zero-initialized instance above, for example 0 for int and false for bool.
                return new ReturnMessage(null, null,0, callMsg.LogicalCallContext,callMsg);
            }
        }

    }
}
