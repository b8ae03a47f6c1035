using System.Collections.Generic;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Main interface of a Context Data Element. It describes methods to manage (list, load and update)
    /// </summary>
    public interface IElementData
    {
        /// <summary>
        /// Returns the capabilites of the element
        /// </summary>
        ElementDataCapability Capabilities { get;}
        /// <summary>
        /// Provide a list of elements in xml format as string
        /// </summary> 
        /// <param name="filterNames">Filter names</param>
        /// <param name="filterValues">Constraint on values</param>
        /// <returns>Xml string</returns>
        string List(string[] filterNames, string[] filterValues);
        /// <summary>
        /// Load an element with its unique identifier
        /// </summary>
        /// <param name="elementID">Element identifier</param>
        /// <returns>Xml string</returns>
        string Load(string elementID);
        /// <summary>
        /// Updates an element given its unique identifier and new value
        /// </summary>
        /// <param name="elementID">Element identifier</param>
        /// <param name="elementData">Xml encoded new value of the element</param>
        void Update(string elementID, string elementData);
    }

    /// <summary>
    /// Extends IElementData with campaign, activity and contact context; BaseElementData2 maps the
    /// context-free calls onto these with null ids.
    /// </summary>
    public interface IElementData2 : IElementData
    {
        /// <summary>
        /// Provide a list of elements in xml format as string
        /// </summary> 
        /// <param name="campaignId">Campaign identifier context</param>
        /// <param name="activityId">Activity identifier context</param>
        /// <param name="contactId">Contact identifier context</param>
        /// <param name="filterNames">Filter names</param>
        /// <param name="filterValues">Constraint on values</param>
        /// <returns>Xml string</returns>
        System.Xml.XmlDocument ListXml(string campaignId, string activityId, string contactId, string[] filterNames, string[] filterValues);
        /// <summary>
        /// Load an element with its unique identifier
        /// </summary>
        /// <param name="campaignId">Campaign identifier context</param>
        /// <param name="activityId">Activity identifier context</param>
        /// <param name="contactId">Contact identifier context</param>
        /// <param name="elementID">Element identifier</param>
        /// <returns></returns>
        System.Xml.XmlDocument LoadXml(string campaignId, string activityId, string contactId, string elementID);
        /// <summary>
        /// Load an element with specific filters
        /// </summary>
        /// <param name="campaignId">Campaign identifier context</param>
        /// <param name="activityId">Activity identifier context</param>
        /// <param name="contactId">Contact identifier context</param>
        /// <param name="filterNames">Filter names</param>
        /// <param name="filterValues">Constraint on values</param>
        /// <returns></returns>
        System.Xml.XmlDocument LoadXml(string campaignId, string activityId, string contactId, string[] filterNames, string[] filterValues);
        /// <summary>
        /// Creates an element in specific context and store Xml formated element data 
        /// </summary>
        /// <param name="campaignId">Campaign identifier context</param>
        /// <param name="activityId">Activity identifier context</param>
        /// <param name="contactId">Contact identifier context</param>
        /// <param name="elementData"></param>
        /// <returns>The newly created identifier</returns>
        string Create(string campaignId, string activityId, string contactId, System.Xml.XmlDocument elementData);
        /// <summary>
        /// Updates an element given its unique identifier and new value
        /// </summary>
        /// <param name="campaignId">Campaign identifier context</param>
        /// <param name="activityId">Activity identifier context</param>
        /// <param name="contactId">Contact identifier context</param>
        /// <param name="elementID">Element identifier</param>
        /// <param name="elementData">Xml Document containing the value to update</param>
        void UpdateXml(string campaignId, string activityId, string contactId, string elementID, System.Xml.XmlDocument elementData);
    }
}
