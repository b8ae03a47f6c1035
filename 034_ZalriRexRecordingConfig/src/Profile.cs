/*
 * Loads the recording profile through the base loader, then turns the flat transfer settings for
 * voice and office into per-host transfer entries. Each address in the voice or office address
 * array becomes one TransferProfileData that copies that group's shared user, password, extension,
 * root, timeout, mode and active-FTP flag. That entry is appended to the matching server list, and
 * the address array is then replaced with an empty one.
 */
using System;

using ZalriRex.Config;

namespace ZalriRex.Recording.Config
{
    public class Profile : BaseProfile
    {
        /// <summary>
        /// Hands ProfileData to the base loader as the data type and sets a default instance, so
        /// Data is non-null even before Load runs.
        /// </summary>
        public Profile()
            : base(typeof(ProfileData))
        {
            this.m_DataObj = new ProfileData();
        }

        public ProfileData Data
        {
            // Casts the stored object, so Data only works while m_DataObj holds a ProfileData.
            get { return (ProfileData)m_DataObj; }
            set { this.m_DataObj = value; }
        }

        public override bool Load()
        {
            // A failed base load returns false at once, and no host entries are built.
            if (!base.Load()) return false;

            if (Data.TransferCcIp.Length > 0)
            {
                // The foreach reads the array once, so emptying the address array inside the loop
                // still lets it visit every original address.
                foreach (string voiceIp in Data.TransferCcIp)
                {
                    TransferProfileData oVoiceHost 
                        = new TransferProfileData(TransferProfileData.Medias.Voice);
                    oVoiceHost.Host = voiceIp;
                    oVoiceHost.Extension = Data.TransferCcExtension;
                    oVoiceHost.Password = Data.TransferCcPass;
                    oVoiceHost.RequestTimeOut = Data.TransferCcRequestTimeOut;
                    oVoiceHost.Root = Data.TransferCcRoot;
                    // Any transfer type other than Http becomes Ftp.
                    oVoiceHost.Type = Data.TransferCcType == ProfileData.TransferTypes.Http ?
                        TransferProfileData.Types.Http : TransferProfileData.Types.Ftp;
                    oVoiceHost.UseActiveFtp = Data.TransferCcUseActiveFtp;
                    oVoiceHost.User = Data.TransferCcUser;

                    // add new transfer host into server list
                    if (Data.VoiceServerList == null)
                    {
                        Data.VoiceServerList = new TransferProfileData[0];
                    }
                    // Grows the list by one slot. For example, two existing hosts give a
                    // three-slot array: both are copied, and the new host goes in slot 2.
                    TransferProfileData[] aryVoiceHosts = new TransferProfileData[Data.VoiceServerList.Length + 1];
                    Array.Copy(Data.VoiceServerList, aryVoiceHosts, Data.VoiceServerList.Length);
                    aryVoiceHosts[aryVoiceHosts.Length - 1] = oVoiceHost;
                    Data.VoiceServerList = aryVoiceHosts;

                    // clear old data
                    Data.TransferCcIp = new string[0];
                }
            }

            // Repeats the voice migration for office hosts, into OfficeServerList.
            if (Data.TransferOfficeIp.Length > 0)
            {
                foreach (string officeIp in Data.TransferOfficeIp)
                {
                    TransferProfileData officeHost
                        = new TransferProfileData(TransferProfileData.Medias.Office);
                    officeHost.Host = officeIp;
                    officeHost.Extension = Data.TransferOfficeExtension;
                    officeHost.Password = Data.TransferOfficePass;
                    officeHost.RequestTimeOut = Data.TransferOfficeRequestTimeOut;
                    officeHost.Root = Data.TransferOfficeRoot;
                    officeHost.Type = Data.TransferOfficeType == ProfileData.TransferTypes.Http ?
                        TransferProfileData.Types.Http : TransferProfileData.Types.Ftp;
                    officeHost.UseActiveFtp = Data.TransferOfficeUseActiveFtp;
                    officeHost.User = Data.TransferOfficeUser;

                    // add new transfer host into server list
                    if (Data.OfficeServerList == null)
                    {
                        Data.OfficeServerList = new TransferProfileData[0];
                    }
                    // Uses the same append-by-copy as the voice list, so existing entries keep
                    // their order.
                    TransferProfileData[] aryOfficeHosts = new TransferProfileData[Data.OfficeServerList.Length + 1];
                    Array.Copy(Data.OfficeServerList, aryOfficeHosts, Data.OfficeServerList.Length);
                    aryOfficeHosts[aryOfficeHosts.Length - 1] = officeHost;
                    Data.OfficeServerList = aryOfficeHosts;

                    // clear old data
                    Data.TransferOfficeIp = new string[0];
                }
            }
            // Reached after both migrations, including when neither address array held entries.
            return true;
        }
    }
}
