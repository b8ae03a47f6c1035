/*
 * Declares the shared contracts for element data providers: capability flags, packing and
 * parameter type enums, and interfaces for reaching context data and listing, loading, creating
 * and updating elements as XML or strings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using ZalriRex;
using DataParameter = System.Collections.Generic.KeyValuePair<string, object>;
using ZalriRex.ContextData;

namespace ZalriRex.ContextData {
    /// <summary>
    /// Values are bit flags and combine, so a provider that can list and load reports List | Load,
    /// which is 3.
    /// </summary>
    [Flags]
    public enum ElementDataCapability : int {
	    List = 1,
	    Load = 2,
	    Create = 4,
	    Update = 8,
    }

    public enum XmlPackingFormat : int {
	    Auto = 0,
	    Tag = 1,
	    Value = 2
    }

    public enum DataParameterType : int {
	    Null = 0,
	    Integer = 1,
	    Double = 2,
	    DateTime = 3,
	    Boolean = 4,
	    String = 5,
    }

    /// <summary>
    /// GetElementAccessor returns an element data provider for the given context, while the other
    /// two read and write context data filtered by one name and value.
    /// </summary>
    public interface IContextDataAccessor {
	    IElementData GetElementAccessor(object context);
	    XmlDocument GetContextData(object context, string filterName, string filterValue, int historyLength);
	    XmlDocument UpdateContextData(object context, string filterName, string filterValue, XmlDocument data);
    }

    public interface IElementData {
	    ElementDataCapability Capabilities {
		    get;
	    }
	    string List(string[] filterNames, string[] filterValues);
	    string Load(string elementID);
	    XmlDocument ListXml(string[] filterNames, string[] filterValues);
	    XmlDocument LoadXml(string elementID);
	    string Create(XmlDocument elementData);
	    void Update(string elementID, string elementData);
	    void UpdateXml(string elementID, XmlDocument elementData);
    }

    /// <summary>
    /// Adds overloads that take campaign, activity and contact ids along with the element arguments
    /// of the base interface.
    /// </summary>
    public interface IElementData2 : IElementData {
	    XmlDocument ListXml(string campaignId, string activityId, string contactId, string[] filterNames, string[] filterValues);
	    XmlDocument LoadXml(string campaignId, string activityId, string contactId, string elementID);
	    XmlDocument LoadXml(string campaignId, string activityId, string contactId, string[] filterNames, string[] filterValues);
	    string Create(string campaignId, string activityId, string contactId, XmlDocument elementData);
	    void UpdateXml(string campaignId, string activityId, string contactId, string elementID, XmlDocument elementData);
    }
}
