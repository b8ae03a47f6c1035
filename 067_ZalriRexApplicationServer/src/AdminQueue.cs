using System.Runtime.Serialization;
using ZalriRex;
using ZalriRex.Admin;

namespace ZalriRex.ApplicationServer
{
  /// <summary>
  /// Class to hold the admin queue record.
  /// </summary>
  public class AdminQueue
  {
    /// <summary>
    /// Gets or sets the ShortCode of admin queue.
    /// </summary>
    [DataMember(Order = 0)]
    public string ShortCode { get; set; }
    /// <summary>
    /// Gets or sets the array of Teams.
    /// </summary>
    [DataMember(Order=1)]
    public string[] Teams { get; set; }
  }
}
