/*
 * Holds a fixed reference to an object behind a TryGetTarget shaped like WeakReference<T>'s, which
 * here always returns true, even for a null target.
 */
using Microsoft.Owin;

namespace Belnolia.Api
{
    internal class StrongReference<T>
         where T : class
    {
        public T Target { get; private set; }

        public StrongReference(T target)
        {
            Target = target;
        }

        public bool TryGetTarget(out T target)
        {
            target = Target;
            return true;
        }
    }
}
