/*
 * Wraps a native audio device pointer and hands it to Module1.delPtr. Dispose(true) runs from code
 * and Dispose(false) from the finalizer, and both make that same call.
 */
using System.Runtime.InteropServices;
using System;

namespace ZDK_NET
{
    public unsafe partial class AudioDevice : ZHandle, System.IDisposable
    {
        public ZDK.IAudioDevice *cppRef;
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
            // The disposing branch repeats delPtr's two statements inline instead of calling it;
            // both branches pass the same pointer.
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
        ~AudioDevice()
        {
            Dispose(false);
        }
    }
}
