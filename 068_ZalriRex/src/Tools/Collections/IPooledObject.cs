namespace ZalriRex.Tools.Collections
{
    /// <summary>
    /// An object kept in an ObjectPool; Recycle resets it before it is handed out again.
    /// </summary>
    public interface IPooledObject
    {
        void Recycle();
    }
}
