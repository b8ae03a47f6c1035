namespace ZalriRex.ApplicationServer
{
  /// <summary>
  /// Represents an entry in a list.
  /// </summary>
  public class ListEntry
  {
    /// <summary>
    /// An internal Id for the entry.
    /// </summary>
    public string id { get; set; }
    /// <summary>
    /// The entry Id.
    /// </summary>
    public string entryId { get; set; }
    /// <summary>
    /// Default label for entry.
    /// </summary>
    public string description { get; set; }
  }
}
