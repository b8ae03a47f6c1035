using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;

namespace License
{
    /// <summary>
    /// The description of this installation that a licence request or renewal posts to the
    /// licence server (or writes to a file with -r): machine, operating system, processors and
    /// network hardware addresses, as an XML document.
    /// </summary>
    public class LicenseRequest
    {
        private readonly XmlDocument m_Document = new XmlDocument();

        private LicenseRequest()
        {
        }

        public static LicenseRequest NewRequest()
        {
            LicenseRequest request = new LicenseRequest();
            XmlElement root = request.m_Document.CreateElement("LicenseRequest");
            request.m_Document.AppendChild(root);
            request.Add(root, "Created", DateTime.UtcNow.ToString("o"));
            request.Add(root, "MachineName", Environment.MachineName);
            request.Add(root, "DomainName", IPGlobalProperties.GetIPGlobalProperties().DomainName);
            request.Add(root, "OSVersion", Environment.OSVersion.VersionString);
            request.Add(root, "Is64BitOS", Environment.Is64BitOperatingSystem.ToString());
            request.Add(root, "ProcessorCount", Environment.ProcessorCount.ToString());
            XmlElement interfaces = request.m_Document.CreateElement("NetworkInterfaces");
            root.AppendChild(interfaces);
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                XmlElement element = request.Add(interfaces, "Interface", nic.GetPhysicalAddress().ToString());
                element.SetAttribute("name", nic.Name);
            }
            return request;
        }

        private XmlElement Add(XmlElement parent, string name, string value)
        {
            XmlElement element = m_Document.CreateElement(name);
            element.InnerText = value ?? string.Empty;
            parent.AppendChild(element);
            return element;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                m_Document.WriteTo(writer);
            }
            return sb.ToString();
        }
    }
}
