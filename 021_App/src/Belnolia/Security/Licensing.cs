using A;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Win32;

namespace Belnolia.Security
{
    public static class Licensing
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint GetSystemFirmwareTable(uint FirmwareTableProviderSignature, uint FirmwareTableID, IntPtr pFirmwareTableBuffer, uint BufferSize);

        /// <summary>
        /// Each read builds a new MachineInformation from scratch. Registry errors are swallowed
        /// silently and firmware-table errors are written to the console, so any part that fails is
        /// left at its constructor default.
        /// </summary>
        public static MachineInformation Manifest
        {
            get
            {
                var key = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                MachineInformation mi = new MachineInformation();

                // The key is opened read-only. If it is missing, softwareKey is null and the first
                // GetSubKeyNames throws inside the try below, so only the registry part is skipped
                // and adapters and firmware are still read.
                using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey(IB.A(1), false))
                {
                    try
                    {
                        // Activation block: find "Product" subkey with highest backup index
                        int bestBackupIndex = -1;
                        string activationData = null;
                        string skubKey = null;

                        // This is a single pass over the subkeys. Every name with the first prefix
                        // overwrites SigningHashData, so the last such subkey in enumeration order
                        // wins.
                        foreach (string subKeyName in softwareKey.GetSubKeyNames())
                        {
                            if (subKeyName.StartsWith(IB.A(22), StringComparison.OrdinalIgnoreCase))
                            {
                                using (RegistryKey productKey = softwareKey.OpenSubKey(subKeyName))
                                {
                                    byte[] skubData = (byte[])productKey.GetValue(IB.A(45), new byte[0]);
                                    if (skubData != null && skubData.Length > 0)
                                        mi.SigningHashData = Convert.ToBase64String(skubData);
                                }
                                // A name that matches the first prefix is never also considered as
                                // a numbered backup.
                                continue;
                            }

                            if (subKeyName.StartsWith(IB.A(76), StringComparison.OrdinalIgnoreCase))
                            {
                                int backupIndex = 0;
                                // The number is the text after the last '-': "X-3" gives 3. A name
                                // with no '-' is parsed as a whole, and a non-numeric suffix makes
                                // the subkey ignored.
                                string[] argh = subKeyName.Split(new char[] { '-' });
                                if (int.TryParse(argh[argh.Length - 1], out backupIndex))
                                {
                                    // Strictly greater, so among equal indexes the first one seen
                                    // wins. The index is raised even when that subkey's default
                                    // value is empty, in which case activationData keeps the value
                                    // from a lower index.
                                    if (backupIndex > bestBackupIndex)
                                    {
                                        bestBackupIndex = backupIndex;
                                        using (RegistryKey backupKey = softwareKey.OpenSubKey(subKeyName))
                                        {
                                            byte[] data = (byte[])backupKey.GetValue(null, new byte[0]);
                                            if (data != null && data.Length > 0)
                                            {
                                                activationData = Convert.ToBase64String(data).Replace(IB.A(149), "");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Find second highest backup for subkey
                        if (bestBackupIndex > 0)
                        {
                            // The second pass looks only for the index exactly one below the best,
                            // for example 4 when the best is 5. It is skipped when the best is 0,
                            // because no lower index can exist.
                            foreach (string subKeyName in softwareKey.GetSubKeyNames())
                            {
                                if (subKeyName.StartsWith(IB.A(76), StringComparison.OrdinalIgnoreCase))
                                {
                                    int backupIndex = 0;
                                    string[] argh = subKeyName.Split(new char[] { '-' });
                                    if (int.TryParse(argh[argh.Length - 1], out backupIndex) && backupIndex == (bestBackupIndex - 1))
                                    {
                                        using (RegistryKey backupKey = softwareKey.OpenSubKey(subKeyName))
                                        {
                                            byte[] data = (byte[])backupKey.GetValue(null, new byte[0]);
                                            if (data != null && data.Length > 0)
                                            {
                                                skubKey = Convert.ToBase64String(data).Replace(IB.A(149), "");
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The secondary block is appended only behind a primary one. A secondary
                        // block found without a primary is dropped.
                        if (activationData != null)
                        {
                            mi.ActivationData = activationData + (skubKey == null ? "" : (IB.A(152) + skubKey));
                        }
                    }
                    catch { }

                    // Network interfaces
                    NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    var mfrands = new List<string>(networkInterfaces.Length);

                    foreach (NetworkInterface network in networkInterfaces)
                    {
                        // Only these adapter types are recorded, so loopback, tunnel and other
                        // virtual types never contribute.
                        if (network.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                        || network.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx
                        || network.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT
                        || network.NetworkInterfaceType == NetworkInterfaceType.Fddi
                        || network.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet
                        || network.NetworkInterfaceType == NetworkInterfaceType.TokenRing
                        || network.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            // Addresses are added in enumeration order. An adapter without an
                            // address adds an empty Base64 string rather than being skipped.
                            byte[] bytes = network.GetPhysicalAddress().GetAddressBytes();
                            if (bytes != null)
                                mi.NetworkInterfaces.Add(Convert.ToBase64String(bytes));
                        }
                    }

                    // SMBIOS (Hardware details via SMBIOS)
                    byte[] regBuf = null;
                    uint length = 0;

                    try
                    {
                        // The first call passes no buffer and returns the size needed. A result of
                        // 0 means no table, and the whole firmware part is skipped.
                        length = GetSystemFirmwareTable(1381190978u, 0, IntPtr.Zero, 0);
                        if (length > 0)
                        {
                            // The unmanaged buffer is released in the finally below even if
                            // parsing throws.
                            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)length);
                            try
                            {
                                GetSystemFirmwareTable(1381190978u, 0, buffer, length);
                                regBuf = new byte[length];
                                for (int i = 0; i < regBuf.Length; i++)
                                    regBuf[i] = System.Runtime.InteropServices.Marshal.ReadByte(buffer, i);

                                // Structure start is at index 8
                                int index = 8;
                                // Each structure is a type byte, a length byte covering its
                                // formatted area, then a set of NUL-terminated strings that ends
                                // with an extra NUL.
                                while (index < length - 1)
                                {
                                    byte type = regBuf[index];
                                    int recordlength = regBuf[index + 1];

                                    // String references are reset for every structure. The value
                                    // -1 never matches, because string numbering starts at 1.
                                    int biosManIndex = -1, biosVerIndex = -1, biosSerialIndex = -1;
                                    int sysManIndex = -1, sysProdIndex = -1, sysVerIndex = -1, sysSerialIndex = -1;
                                    int encManIndex = -1, encVerIndex = -1, encSerialIndex = -1;
                                    int cpuManIndex = -1, cpuNameIndex = -1, cpuVersionIndex = -1, cpuSerialIndex = -1;

                                    Licensing.MachineInformation.ComponentInformation ci = null;

                                    switch (type)
                                    {
                                        case 0:
                                            // The whole formatted area of a type-0 structure is
                                            // kept. If there are several, the last one wins.
                                            mi.HardwareKey = Convert.ToBase64String(regBuf, index, recordlength);
                                            if (recordlength > 8)
                                            {
                                                biosManIndex = regBuf[index + 4];
                                                biosVerIndex = regBuf[index + 5];
                                                biosSerialIndex = regBuf[index + 8];
                                            }
                                            break;
                                        case 1:
                                            if (recordlength > 7)
                                            {
                                                sysManIndex = regBuf[index + 4];
                                                sysProdIndex = regBuf[index + 5];
                                                sysVerIndex = regBuf[index + 6];
                                                sysSerialIndex = regBuf[index + 7];
                                            }
                                            // The 16 bytes at offset 8 are read only when the
                                            // formatted area reaches 24 bytes.
                                            if (recordlength >= 24)
                                                mi.SystemKey = Convert.ToBase64String(regBuf, index + 8, 16);
                                            break;
                                        case 3:
                                            if (recordlength > 7)
                                            {
                                                encManIndex = regBuf[index + 4];
                                                encVerIndex = regBuf[index + 6];
                                                encSerialIndex = regBuf[index + 7];
                                            }
                                            break;
                                        case 4:
                                            if (recordlength > 7)
                                            {
                                                cpuNameIndex = regBuf[index + 4];
                                                cpuManIndex = regBuf[index + 7];
                                                // A processor entry is created only for records
                                                // longer than 7 bytes. Every cpu string reference is
                                                // set only in that case, so ci is never null when
                                                // one of them matches.
                                                ci = new Licensing.MachineInformation.ComponentInformation();
                                                mi.Processors.Add(ci);
                                            }
                                            if (recordlength > 16)
                                                cpuVersionIndex = regBuf[index + 16];
                                            if (recordlength > 32)
                                                cpuSerialIndex = regBuf[index + 32];
                                            break;
                                    }

                                    // Advance past structured area
                                    index += recordlength;

                                    int stringArrayIndex = 0;
                                    while (index < length - 1)
                                    {
                                        int beginIndex = index;
                                        while (index < length && regBuf[index++] != 0);
                                        stringArrayIndex++;
                                        // An empty string is counted in the numbering but never
                                        // assigned.
                                        if (index - 1 > beginIndex)
                                        {
                                            if (biosManIndex == stringArrayIndex) mi.Bios.Manufacturer = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (biosVerIndex == stringArrayIndex) mi.Bios.Version = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (biosSerialIndex == stringArrayIndex) mi.Bios.SerialNumber = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (sysManIndex == stringArrayIndex) mi.System.Manufacturer = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (sysProdIndex == stringArrayIndex) mi.Bios.Name = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (sysVerIndex == stringArrayIndex) mi.System.Version = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (sysSerialIndex == stringArrayIndex) mi.System.SerialNumber = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (encManIndex == stringArrayIndex) mi.Enclosure.Manufacturer = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (encVerIndex == stringArrayIndex) mi.Enclosure.Version = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (encSerialIndex == stringArrayIndex) mi.Enclosure.SerialNumber = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (cpuNameIndex == stringArrayIndex) ci.Name = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (cpuManIndex == stringArrayIndex) ci.Manufacturer = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (cpuVersionIndex == stringArrayIndex) ci.Version = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                            if (cpuSerialIndex == stringArrayIndex) ci.SerialNumber = Encoding.ASCII.GetString(regBuf, beginIndex, index - 1 - beginIndex);
                                        }
                                        // A second NUL closes the set, and index then points at
                                        // the next structure. A scan that runs to the end of the
                                        // buffer can index past it, and that is caught by the
                                        // outer catch.
                                        if (regBuf[index] == 0)
                                        {
                                            index++;
                                            break;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                            }
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                }
                return mi;
            }
        }

        /// <summary>
        /// Collections and components are created here, so callers never see them as null, only
        /// their fields.
        /// </summary>
        public class MachineInformation
        {
            public string HardwareKey { get; internal set; }
            public string SystemKey { get; internal set; }
            public string ActivationData { get; internal set; }
            public string SigningHashData { get; internal set; }
            public List<string> NetworkInterfaces { get; private set; }
            public ComponentInformation Bios { get; internal set; }
            public ComponentInformation System { get; private set; }
            public ComponentInformation Enclosure { get; private set; }
            public List<ComponentInformation> Processors { get; private set; }

            public MachineInformation()
            {
                NetworkInterfaces = new List<string>();
                Bios = new ComponentInformation();
                this.System = new ComponentInformation();
                Enclosure = new ComponentInformation();
                Processors = new List<ComponentInformation>();
            }

            public class ComponentInformation
            {
                public string Name { get; internal set; }
                public string Manufacturer { get; internal set; }
                public string Version { get; internal set; }
                public string SerialNumber { get; internal set; }
            }
        }
    }
}

namespace A
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
