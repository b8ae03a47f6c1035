namespace ZalriRex.Dispatcher
{
  /// <summary>
  /// A data item on the dispatcher
  /// </summary>
  public class BaseDispatcherData :
    IDispatcherItem,
    IDispatcherData
  {
    /// <summary>
    /// A data value has no separate owner object.
    /// </summary>
    internal BaseDispatcherData(
      DispatcherItemTypes itemType,
      string itemId,
      string key,
      object value)
    {
      m_ItemType = itemType;
      m_ItemId = itemId;
      m_Key = key;
      m_Value = value;
    }

    /// <summary>
    /// The item type
    /// </summary>
    public DispatcherItemTypes ItemType
    {
      get { return this.m_ItemType; }
    }

    /// <summary>
    /// The item id
    /// </summary>
    public string ItemId
    {
      get { return this.m_ItemId; }
    }

    /// <summary>
    /// The item owner
    /// </summary>
    public IDispatcherItem Item
    {
      // The item is this same object, so Item.ItemId always equals ItemId.
      get { return this; }
    }

    /// <summary>
    /// The data key
    /// </summary>
    public string Key
    {
      get { return this.m_Key; }
    }

    /// <summary>
    /// The data value
    /// </summary>
    public object Value
    {
      get { return this.m_Value; }
    }


    /// <summary>
    /// All fields are set only in the constructor, so an instance is read-only after it is created.
    /// </summary>
    private DispatcherItemTypes m_ItemType;
    private string m_ItemId;
    private string m_Key;
    private object m_Value;
  }
}
