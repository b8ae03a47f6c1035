/*
 * Exception for a lock that could not be acquired in the allowed time; the internal constructor
 * adds the owning thread's id, its name and the text from Lock.GetThreadLockStackString.
 */
using System;
namespace ZalriRex.Tools.Threading {
    public class DeadLockException : Exception {
        public DeadLockException() : base("Could not acquire lock in allowed time") { }
        public DeadLockException(string message) : base(message) { }
        internal DeadLockException(Lock.ThreadLock threadLock)
            : base(string.Format("Could not acquire lock in allowed time, owned by thread {0} {1} {2}",
                threadLock.OwnerThread.ManagedThreadId,
                string.IsNullOrEmpty(threadLock.OwnerThread.Name) ? "" : threadLock.OwnerThread.Name,
                Lock.GetThreadLockStackString(threadLock))
            ) { }
    }
}
