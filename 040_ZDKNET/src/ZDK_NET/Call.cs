/*
 * Disposal half of the Call wrapper: the cppRef declared in ICall.cs goes to Module1.delPtr. That
 * happens when the caller disposes the object or when the garbage collector finalizes it.
 */
using System;
using System.Runtime.InteropServices;

namespace ZDK_NET
{
    public unsafe partial class Call : ZHandle, System.IDisposable
    {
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
            // Once the native call has been handed to delPtr, this keeps the finalizer from
            // running Dispose(false) later.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~Call()
        {
            Dispose(false);
        }
    }
}
