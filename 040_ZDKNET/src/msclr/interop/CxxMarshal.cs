/*
 * Helpers that keep native copies of managed data alive for as long as a marshal_context holds
 * them. NativeUnicodeString copies a .NET string into unmanaged UTF-16 memory and writes its
 * address through a caller's pointer. NativeBuffer owns a native array that goes to
 * Module1.DeleteArray. marshal_context lists such objects and, on Dispose, disposes each
 * IDisposable entry front to back, while each child's own finalizer is the fallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace msclr.interop 
{
    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }
    internal class NativeBuffer : context_node_base, IDisposable
    {
        /// <summary>
        /// Native array owned by this buffer; every Dispose path passes it to Module1.DeleteArray.
        /// </summary>
        private unsafe sbyte *_ptr;
        private unsafe void CleanupMembers()
        {
            Module1.DeleteArray((void*)_ptr);
            GC.KeepAlive(this);
        }
        private unsafe void FreeBuffer()
        {
            Module1.DeleteArray((void*)_ptr);
            GC.KeepAlive(this);
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                // Same call as FreeBuffer, written inline for the disposing case.
                Module1.DeleteArray((void*)_ptr);
                GC.KeepAlive(this);
            }
            else
            {
                FreeBuffer();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~NativeBuffer()
        {
            Dispose(false);
        }
    }
    internal class NativeUnicodeString : context_node_base, IDisposable
    {
        nint _ip;
        /// <summary>
        /// _to_object receives the address of the unmanaged copy, which belongs to this object and
        /// stays usable only until it is disposed or finalized. A null _from_object makes
        /// StringToHGlobalUni return zero, so the caller then gets a null pointer.
        /// </summary>
        public unsafe NativeUnicodeString(char **_to_object, String _from_object)
        {
            nint h = Marshal.StringToHGlobalUni(_from_object);
            this._ip = h;
            *_to_object = (char*)((IntPtr)this._ip).ToPointer();
            GC.KeepAlive(this);
        }
        void CleanupMembers()
        {
            FreeMarshaledString();
        }
        void FreeMarshaledString()
        {
            // Zero means nothing was allocated, as for a null source string, so there is nothing
            // to free.
            if (this._ip != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
            GC.KeepAlive(this);
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            // Both branches do the same thing, because the HGlobal block is unmanaged memory that
            // the finalizer path has to release as well.
            if (disposing)
            {
                FreeMarshaledString();
            }
            else
            {
                FreeMarshaledString();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~NativeUnicodeString()
        {
            Dispose(false);
        }
    }
    internal class marshal_context : IDisposable 
    {
        /// <summary>
        /// Objects whose cleanup this context owns. A reference here also keeps each child
        /// reachable, so its finalizer cannot free the memory while the context itself is alive.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();
        public marshal_context()
        {
        }
        /// <summary>
        /// Walks the list front to back and disposes each entry that implements IDisposable,
        /// skipping other entries; an empty list does nothing.
        /// </summary>
        void CleanupChildList()
        {
            IDisposable disposable;
            LinkedList<object>.Enumerator enumerator = _clean_up_list.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    disposable = enumerator.Current as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
            GC.KeepAlive(this);
        }
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            // With disposing false nothing happens, and the class has no finalizer, so children
            // left undisposed fall back to their own finalizers.
            if (disposing)
            {
                CleanupChildList();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
