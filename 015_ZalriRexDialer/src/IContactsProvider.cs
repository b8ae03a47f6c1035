using System;
using System.Linq;

using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// A contact provides is the object giving information about the actual contacts to dial.
    /// It can contain one or more contact sources to get its contact from.
    /// Typical sources would be a list and the CRM in the future.
    /// </summary>
    public interface IContactsProvider : IDisposable
    {
        /// <summary>
        /// Gets or sets the monitoring attached to this provider.
        /// Is used for logging any diagnostics/trace of the provider, its datasources and the application.
        /// </summary>
        IMonitoring Monitoring { get; set; }
        /// <summary>
        /// Gets the data sources hosted by this provider.
        /// </summary>
        IContactsDataSource[] DataSources { get; }
    }
    
}
