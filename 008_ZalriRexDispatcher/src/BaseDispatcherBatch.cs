using System;
using ZalriRex.ApplicationServer.Formatting;

namespace ZalriRex.Dispatcher
{
  /// <summary>
  /// The Basic dispatcher class
  /// </summary>
  public class BaseDispatcherBatch : IDispatcherBatch, IDisposable
  {
    /// <summary>
    /// Protected constructor - gets called by the derived class
    /// </summary>
    protected BaseDispatcherBatch()
    {
      // Each batch takes its own formatter from the pool; it goes back to the pool on Dispose or
      // Execute, and only the finalizer covers a batch that was never disposed.
      Formatter = DataFormatter.GetFromPool();
    }

    /// <summary>
    /// Deconstructor - destroy all references
    /// </summary>
    ~BaseDispatcherBatch()
    {
      if(null != Formatter)
      {
        DataFormatter.ReleaseToPool(Formatter);
        Formatter = null;
      }
    }

    /// <summary>
    /// Add a dispatcher item
    /// </summary>
    /// <param name="item">the item type</param>
    /// <param name="itemId">the item id</param>
    public void AddItem(DispatcherItemTypes item, string itemId)
    {
      // A null formatter marks the batch as disposed or executed, so no change can be written
      // after that.
      if(null == Formatter)
        throw new ObjectDisposedException("BaseDispatcherBatch");

      // Every record starts with an operation byte (1 add, 2 remove, 4 set data, 8 trigger), then
      // the item type byte and the item id.
      Formatter.WriteByte(1);
      Formatter.WriteByte((byte)item);
      Formatter.Serialize(itemId);
    }

    /// <summary>
    /// Remove a dispatcher item
    /// </summary>
    /// <param name="item">the item type</param>
    /// <param name="itemId">the item id</param>
    public void RemoveItem(DispatcherItemTypes item, string itemId)
    {
      if(null == Formatter)
        throw new ObjectDisposedException("BaseDispatcherBatch");

      Formatter.WriteByte(2);
      Formatter.WriteByte((byte)item);
      Formatter.Serialize(itemId);
    }

    /// <summary>
    /// Set some data to item
    /// </summary>
    /// <param name="item">the item type</param>
    /// <param name="itemId">the item id</param>
    /// <param name="key">the data key</param>
    /// <param name="value">the data value</param>
    public void SetItemData(DispatcherItemTypes item, string itemId,
      string key, object value)
    {
      if(null == Formatter)
        throw new ObjectDisposedException("BaseDispatcherBatch");

      // The 0 byte here and in the multi-value form comes before each key, so a reader sees the
      // same key and value layout in both.
      Formatter.WriteByte(4);
      Formatter.WriteByte((byte)item);
      Formatter.Serialize(itemId);
      Formatter.WriteByte(0);
      Formatter.Serialize(key);
      Formatter.Serialize(value);
    }

    /// <summary>
    /// Set some data to item
    /// </summary>
    /// <param name="item">the item type</param>
    /// <param name="itemId">the item id</param>
    /// <param name="key">the data key</param>
    /// <param name="value">the data value</param>
    public void SetItemData(DispatcherItemTypes item, string itemId,
      string[] key, object[] value)
    {
      if(null == Formatter)
        throw new ObjectDisposedException("BaseDispatcherBatch");

      // The key array alone sets the count, so the value array must have at least as many elements
      // or indexing throws.
      int count = key.Length;
      // The count must fit in one byte, and 255 is already taken as the multi-value marker, so
      // valid counts are 1 to 255.
      if(0 == count || count > 255)
        throw new InvalidOperationException("Array must be between 1 and 255 elements long");

      // A single pair is written in the one-value form, so the 255 marker only ever comes before
      // two or more pairs.
      if (count == 1)
      {
        SetItemData(item, itemId, key[0], value[0]);
        return;
      }

      Formatter.WriteByte(4);
      Formatter.WriteByte((byte)item);
      Formatter.Serialize(itemId);
      // 255 marks a multi-value record, followed by a count byte; three pairs are written as 4,
      // type, id, 255, 3, then three (0, key, value) groups.
      Formatter.WriteByte((byte)255);
      Formatter.WriteByte((byte)count);
      for(int i = 0; i < count; i++)
      {
        Formatter.WriteByte(0);
        Formatter.Serialize(key[i]);
        Formatter.Serialize(value[i]);
      }
    }

    /// <summary>
    /// Trigger an item
    /// </summary>
    /// <param name="item">the item type</param>
    /// <param name="itemId">the item id</param>
    /// <param name="triggerId">the trigger id</param>
    /// <param name="parameters">the trigger parameters</param>
    public void TriggerItem(DispatcherItemTypes item, string itemId,
      string triggerId, object parameters)
    {
      if(null == Formatter)
        throw new ObjectDisposedException("BaseDispatcherBatch");

      Formatter.WriteByte(8);
      Formatter.WriteByte((byte)item);
      Formatter.Serialize(itemId);
      Formatter.WriteByte(0);
      Formatter.Serialize(triggerId);
      Formatter.Serialize(parameters);
    }

    /// <summary>
    /// Trigger an item
    /// </summary>
    /// <param name="item">the item type</param>
    /// <param name="itemId">the item id</param>
    /// <param name="triggerId">the trigger id</param>
    /// <param name="parameters">the trigger parameters</param>
    /// <returns>the return value</returns>
    public object ExecuteItem(DispatcherItemTypes item, string itemId,
      string triggerId, object parameters)
    {
      // A batch only records changes and cannot return a result, so executing a single command is
      // always rejected.
      throw new NotSupportedException("Cannot execute from batch");
    }

    /// <summary>
    /// Execute a batch
    /// </summary>
    /// <returns>
    /// <b>true</b> if they return value is needed
    /// (but there is no return value from a batch,
    /// so this always returns <b>false</b>)
    /// </returns>
    public virtual bool Execute()
    {
      // Execute hands the formatter back, so a derived class must read the formatter before
      // calling this base method.
      Dispose();
      return false;
    }

    /// <summary>
    /// Dispose batch
    /// </summary>
    public void Dispose()
    {
      // The null check lets Dispose run more than once without releasing the formatter twice.
      if (null != Formatter)
      {
        DataFormatter.ReleaseToPool(Formatter);
        Formatter = null;
      }
    }

    internal DataFormatter Formatter;

    private bool m_Disposed;
  }
}
