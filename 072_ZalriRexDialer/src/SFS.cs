using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace SFContactsProvider.SFS
{
    /// <summary>
    /// Client of the Salesforce partner SOAP API (document/literal, namespace
    /// urn:partner.soap.sforce.com), with the operations SFContactsProvider calls: login, query,
    /// update and create. Url is the login address first, then the server address login returns;
    /// the session header goes with every call after login.
    /// </summary>
    [WebServiceBinding(Name = "SoapBinding", Namespace = "urn:partner.soap.sforce.com")]
    public class SforceService : SoapHttpClientProtocol
    {
        public SessionHeader SessionHeaderValue;

        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public LoginResult login(string username, string password)
        {
            return (LoginResult)Invoke("login", new object[] { username, password })[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public QueryResult query(string queryString)
        {
            return (QueryResult)Invoke("query", new object[] { queryString })[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public SaveResult[] update([XmlElement("sObjects")] sObject[] sObjects)
        {
            return (SaveResult[])Invoke("update", new object[] { sObjects })[0];
        }

        [SoapHeader("SessionHeaderValue")]
        [SoapDocumentMethod("", RequestNamespace = "urn:partner.soap.sforce.com", ResponseNamespace = "urn:partner.soap.sforce.com", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("result")]
        public SaveResult[] create([XmlElement("sObjects")] sObject[] sObjects)
        {
            return (SaveResult[])Invoke("create", new object[] { sObjects })[0];
        }
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    [XmlRoot(Namespace = "urn:partner.soap.sforce.com", IsNullable = false)]
    public class SessionHeader : SoapHeader
    {
        public string sessionId;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class LoginResult
    {
        public string serverUrl;
        public string sessionId;
        public string userId;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class QueryResult
    {
        public bool done;
        [XmlElement(IsNullable = true)]
        public string queryLocator;
        [XmlElement("records", IsNullable = true)]
        public sObject[] records;
        public int size;
    }

    /// <summary>
    /// A record: its type and id, then its fields as elements (Any), in the order the query
    /// selected them; a relation (Lead, Contact) is one element holding its own fields.
    /// </summary>
    [XmlType(Namespace = "urn:sobject.partner.soap.sforce.com")]
    public class sObject
    {
        public string type;
        [XmlElement("fieldsToNull", IsNullable = true)]
        public string[] fieldsToNull;
        [XmlElement(IsNullable = true)]
        public string Id;
        [XmlAnyElement]
        public XmlElement[] Any;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class SaveResult
    {
        [XmlElement("errors")]
        public Error[] errors;
        [XmlElement(IsNullable = true)]
        public string id;
        public bool success;
    }

    [XmlType(Namespace = "urn:partner.soap.sforce.com")]
    public class Error
    {
        [XmlElement("fields")]
        public string[] fields;
        public string message;
        public string statusCode;

        public override string ToString()
        {
            return string.Format("{0}: {1}", statusCode, message);
        }
    }
}
