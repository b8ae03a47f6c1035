using System;
using System.IO;

namespace ZalriRex.Tools.Diagnostics
{
    /// <summary>
    /// Power status of the machine, read when the object is created: whether line (AC) power is
    /// on. Read from the kernel's power-supply entries; Unknown where the machine has none.
    /// </summary>
    public class SystemPowerStatus
    {
        public enum ACLineStatus { Offline = 0, Online = 1, Unknown = 255 }

        private ACLineStatus m_LineStatus = ACLineStatus.Unknown;

        public SystemPowerStatus()
        {
            try
            {
                const string root = "/sys/class/power_supply";
                if (Directory.Exists(root))
                {
                    foreach (string supply in Directory.GetDirectories(root))
                    {
                        string typeFile = Path.Combine(supply, "type");
                        string onlineFile = Path.Combine(supply, "online");
                        if (File.Exists(typeFile) && File.Exists(onlineFile) && File.ReadAllText(typeFile).Trim() == "Mains")
                        {
                            m_LineStatus = File.ReadAllText(onlineFile).Trim() == "1" ? ACLineStatus.Online : ACLineStatus.Offline;
                            if (m_LineStatus == ACLineStatus.Online) break;
                        }
                    }
                }
            }
            catch { }
        }

        public ACLineStatus LineStatus { get { return m_LineStatus; } }

        public override string ToString()
        {
            return "AC line status: " + m_LineStatus;
        }
    }
}
