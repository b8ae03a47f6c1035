using System;

namespace ZenbeTix
{
    /// <summary>
    /// Used to allow creating isolated instances in other AppDomains.
    /// </summary>
    public class RemotingHelper : MarshalByRefObject
    {
        public object CreateInstance(string strAssembly, string strType)
        {
            // This runs inside the isolated domain, so the assembly loads there. Types that are
            // not MarshalByRefObject come back as null.
            return AppDomain.CurrentDomain.CreateInstanceAndUnwrap(strAssembly, strType) as MarshalByRefObject;
        }
    }
}
