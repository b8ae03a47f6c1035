using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Installs the server as a Windows service (CrAppServer -install). Options of the install
    /// command line: -serviceName:name (default CRAppServer), -serviceLogin:user:password (default
    /// LocalSystem), -serviceStart:auto|manual|disabled (default auto).
    /// </summary>
    public class ExeInstaller : Installer
    {
        private readonly ServiceProcessInstaller m_ProcessInstaller = new ServiceProcessInstaller();
        private readonly ServiceInstaller m_ServiceInstaller = new ServiceInstaller();

        public ExeInstaller()
        {
            m_ProcessInstaller.Account = ServiceAccount.LocalSystem;
            m_ServiceInstaller.ServiceName = "CRAppServer";
            m_ServiceInstaller.DisplayName = "CRAppServer";
            m_ServiceInstaller.Description = "Application server";
            m_ServiceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.Add(m_ProcessInstaller);
            Installers.Add(m_ServiceInstaller);
        }

        public override void Install(IDictionary stateSaver)
        {
            ApplyOptions();
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            ApplyOptions();
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Reads the service options from the install command line.
        /// </summary>
        private void ApplyOptions()
        {
            string name = Option("serviceName");
            if (!string.IsNullOrEmpty(name))
            {
                m_ServiceInstaller.ServiceName = name;
                m_ServiceInstaller.DisplayName = name;
            }
            string login = Option("serviceLogin");
            if (!string.IsNullOrEmpty(login))
            {
                string[] parts = login.Split(new char[] { ':' }, 2);
                m_ProcessInstaller.Account = ServiceAccount.User;
                m_ProcessInstaller.Username = parts[0];
                m_ProcessInstaller.Password = parts.Length > 1 ? parts[1] : string.Empty;
            }
            string start = Option("serviceStart");
            if (start != null)
            {
                if (start.Equals("manual", StringComparison.OrdinalIgnoreCase)) m_ServiceInstaller.StartType = ServiceStartMode.Manual;
                else if (start.Equals("disabled", StringComparison.OrdinalIgnoreCase)) m_ServiceInstaller.StartType = ServiceStartMode.Disabled;
                else m_ServiceInstaller.StartType = ServiceStartMode.Automatic;
            }
        }

        /// <summary>
        /// The value of "-option:value" on the command line; "" for "-option" alone, null when
        /// absent.
        /// </summary>
        private string Option(string option)
        {
            if (Context == null) return null;
            foreach (DictionaryEntry entry in Context.Parameters)
            {
                string key = (string)entry.Key;
                if (key.Equals(option, StringComparison.OrdinalIgnoreCase)) return (string)entry.Value ?? string.Empty;
                if (key.StartsWith(option + ":", StringComparison.OrdinalIgnoreCase)) return key.Substring(option.Length + 1) + (entry.Value == null ? string.Empty : "=" + entry.Value);
            }
            return null;
        }
    }
}
