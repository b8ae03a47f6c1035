/*
 * Two wrappers, Activation and ActivationResult, each own one native pointer. Each gives its
 * pointer to Module1.delPtr when the caller disposes the wrapper or, failing that, when the
 * garbage collector finalizes it.
 */
using System.Runtime.InteropServices;
using System;

namespace ZDK_NET
{
    public unsafe partial class Activation : ZHandle, System.IDisposable
    {
        /// <summary>
        /// Native activation object; public Dispose resets this to null after handing it to delPtr.
        /// </summary>
        public ZDK.IActivation *cppRef;
        void delPtr()
        {
            Module1.delPtr(cppRef);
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
            // The disposing branch repeats delPtr's two statements inline rather than calling it;
            // the effect is the same.
            if (disposing)
            {
                Module1.delPtr(cppRef);
                GC.KeepAlive(this);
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
            // Without this, the finalizer would later call Dispose(false) on a wrapper whose
            // pointer was already passed on.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~Activation()
        {
            Dispose(false);
        }
    }
    public unsafe partial class ActivationResult : ZHandle, System.IDisposable
    {
        /// <summary>
        /// Native activation result, owned by this wrapper and disposed exactly like Activation's
        /// pointer.
        /// </summary>
        public ZDK.IActivationResult *cppRef;
        void delPtr()
        {
            Module1.delPtr(cppRef);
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
                Module1.delPtr(cppRef);
                GC.KeepAlive(this);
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
        ~ActivationResult()
        {
            Dispose(false);
        }
    }
}
