/*
 * Holds a native ZDK.IStunConfig pointer and hands it to Module1.delPtr, from Dispose or from the
 * finalizer when Dispose was skipped.
 */
using System.Runtime.InteropServices;
using System;

namespace ZDK_NET
{
    public unsafe partial class StunConfig : ZHandle, System.IDisposable
    {
	public ZDK.IStunConfig *cppRef;
        void delPtr()
        {
            Module1.delPtr(cppRef);
            // KeepAlive prevents the wrapper from being finalized while delPtr is still working on
            // cppRef.
            GC.KeepAlive(this);
        }
        void finalizePtr()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                delPtr();
            }
            else
            {
                finalizePtr();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            cppRef = null;
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~StunConfig()
        {
            Dispose(false);
        }
    }
}
