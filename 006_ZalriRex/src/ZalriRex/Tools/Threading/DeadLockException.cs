/*
 * Signals that a lock could not be acquired within the allowed time, either with a default or
 * custom message or with one built from the lock that blocked.
 */
using System;

namespace ZalriRex.Tools.Threading
{
    public class DeadLockException : System.Exception
    {
        public DeadLockException() :base("Could not acquire lock in allowed time")
        {
        }

        public DeadLockException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Builds the message from the owning thread's managed id, its name (or an empty string
        /// when it has none) and the text from Lock.GetThreadLockStackString.
        /// </summary>
        internal DeadLockException(Lock.ThreadLock threadLock)
            : base(string.Format("Could not acquire lock in allowed time, owned by thread {0} {1} {2}",
                    threadLock.OwnerThread.ManagedThreadId,
                    string.IsNullOrEmpty(threadLock.OwnerThread.Name) ? "" : threadLock.OwnerThread.Name,
                    Lock.GetThreadLockStackString(threadLock)))
        {
        }
    }
}
