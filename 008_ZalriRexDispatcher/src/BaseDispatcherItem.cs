namespace ZalriRex.Dispatcher
{
  /// <summary>
  /// An item of the dispatcher
  /// </summary>
  public class BaseDispatcherItem :
    IDispatcherItem
  {
    /// <summary>
    /// Only the assembly can create items; type and id are set once and never change.
    /// </summary>
    internal BaseDispatcherItem(
      DispatcherItemTypes itemType,
      string itemId)
    {
      m_ItemType = itemType;
      m_ItemId = itemId;
    }

    /// <summary>
    /// The dispatcher item type
    /// </summary>
    public DispatcherItemTypes ItemType
    {
      get { return this.m_ItemType; }
    }

    /// <summary>
    /// The dispatcher item id
    /// </summary>
    public string ItemId
    {
      get { return this.m_ItemId; }
    }

    private DispatcherItemTypes m_ItemType;
    private string m_ItemId;
  }
}
