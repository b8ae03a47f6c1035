namespace Belnolia.Client.Reporting.ReportExecution2005
{
    /// <summary>
    /// SOAP headers of the report server's ReportExecution2005 service, as its generated proxy has them:
    /// the execution a request is about, and the user a trusted caller acts for.
    /// </summary>
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
    public class ExecutionHeader
    {
        public string ExecutionID { get; set; }
    }

    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
    public class TrustedUserHeader
    {
        public string UserName { get; set; }

        public byte[] UserToken { get; set; }
    }
}
