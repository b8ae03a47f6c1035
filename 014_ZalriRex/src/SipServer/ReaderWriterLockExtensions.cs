using System.Threading;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// The lock calls of <see cref="SipParties"/> written on the lock itself
    /// (<c>m_SyncObject.LockRead(tag, name)</c>); they go through the core's profiled locks.
    /// </summary>
    public static class ReaderWriterLockExtensions
    {
        public static void LockRead(this ReaderWriterLock target, string tag, string name)
        {
            UACore.LockRead(target, tag, name);
        }

        public static void UnlockRead(this ReaderWriterLock target, string tag)
        {
            UACore.UnlockRead(target, tag);
        }

        public static void LockWrite(this ReaderWriterLock target, string tag, string name)
        {
            UACore.LockWrite(target, tag, name);
        }

        public static void UnlockWrite(this ReaderWriterLock target, string tag)
        {
            UACore.UnlockWrite(target, tag);
        }
    }
}
