using ZalriRex.ApplicationServer.Configuration;
using System;
using System.Net.Sockets;

namespace ZalriRex.ApplicationServer.Configuration
{
    /// <summary>
    /// Bit flags. Values are powers of two so they can be combined, for example 0x02 | 0x04 = 0x06
    /// allows both kinds of transfer.
    /// </summary>
    [Flags]
    public enum DeviceCapabilities : int
    {
        None = 0,
        NeedSendRcvReInvite = 0x01,
        AllowReinviteTransfer = 0x02,
        AllowReferTransfer	= 0x04,		
        ReferTransferPrefered 	= 0x08,
        HolderNoSendOnly = 0x10,
        NoCustomHeaderAllowed = 0x20,
        HttpInformationExchange = 0x40,
        /// <summary>Every x-cr- property is signalled to the device.</summary>
        AllInformationSignaling = 0x80,
        /// <summary>Only the minimal set of x-cr- properties is signalled to the device.</summary>
        MinimalInformationSignaling = 0x100,
        /// <summary>Call progress: the device is put send-only.</summary>
        CpSendOnly = 0x200,
        /// <summary>Call progress: the device is put back to send-receive.</summary>
        CpAll = 0x400
    };
     


	/// <summary>
	/// Used for the added, changed and removed notifications, which carry the affected settings
	/// object.
	/// </summary>
	public delegate void SettingsChangedDelegate (BaseSettings settings);
}
