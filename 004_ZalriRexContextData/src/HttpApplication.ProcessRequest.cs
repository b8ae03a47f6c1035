/*
 * Handles every HTTP request for the context-data application: the query string is parsed into a
 * sorted, lower-cased name/value map, and the request then takes one of two routes. Without an
 * "action" parameter, the URL path must end in the application ID followed by exactly two
 * segments, a source and an exec. These are added to the map and the request goes to
 * ProcessRemoteDataRequest. With "action", shared lookups first resolve the campaign, activity,
 * contact and record ID from the parameters and the dispatcher. A chain of case-insensitive action
 * comparisons then picks one handler, which writes XML or text to the response or rejects with a
 * status code. Any exception inside the action route's try block becomes a 404 carrying the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.IO.IsolatedStorage;
using System.Xml;
using ZalriRex.ApplicationServer;
using Belnolia.Api;
using Belnolia.Api.ContextData;
using System.Xml.Serialization;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;
using System.Web;
using Microsoft.JScript;

namespace ZalriRex.ContextData
{
    public partial class HttpApplication : BaseApplication, IContextDataAccessor, IBelnoliaDirectDataApi, IContextDataApi
    {
        /// <summary>
        /// Entry point for the application. The query map built here is shared by both routes, and
        /// ProcessRemoteDataRequest receives both the map and the raw query parts.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            // Raw name/value pieces of the query string, kept because ProcessRemoteDataRequest
            // takes them alongside the parsed map.
            string[] queryParts;

            // An absent or empty query yields no parts. The map then stays empty and, having no
            // "action" key, the request takes the path-based route.
            if (string.IsNullOrEmpty(request.Url.Query))
            {
                queryParts = new string[0];
            }
            else
            {
                // Substring(1) drops the leading '?' that Uri.Query includes. RemoveEmptyEntries
                // discards empty pieces produced by doubled or trailing QuerySeparator characters.
                queryParts = request.Url.Query.Substring(1).Split(
                    QuerySeparator,
                    StringSplitOptions.RemoveEmptyEntries);
            }
            // SortedDictionary keeps the keys ordered, which decides which "__"-prefixed key the
            // loops below reach first. Add rejects repeated names, so a query giving the same
            // parameter twice (also after lower-casing, e.g. "Id" and "id") throws
            // ArgumentException here. That exception is outside the try block and leaves
            // ProcessRequest.
            SortedDictionary<string, string> queryValues = new SortedDictionary<string, string>();
            foreach (string valuePair in queryParts)
            {
                // A count of 2 splits only at the first ValueSeparator, so a value keeps any later
                // separator characters. A part with no separator yields a single element.
                string[] nameValue = valuePair.Split(ValueSeparator, 2);
                // Names are lower-cased but not unescaped, while values are percent-decoded once.
                // A bare name with no separator stores null, so a later bool.Parse or int.Parse on
                // it throws and the catch below answers 404.
                queryValues.Add(nameValue[0].ToLowerInvariant(), nameValue.Length < 2 ? null : Uri.UnescapeDataString(nameValue[1]));
            }

            // "action" is for backward compatibility
            //***************************************

            if (!queryValues.ContainsKey("action"))
            {
                // Check if context data is accessed directly here...
                string[] dataParts = request.Url.LocalPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // appPart ends at the index of the first segment that equals ApplicationID
                // (ordinal, case-sensitive), or at dataParts.Length when no segment matches.
                int appPart = 0;
                for (appPart = 0; appPart < dataParts.Length; appPart++)
                {
                    if (dataParts[appPart].Equals(this.ApplicationID))
                    {
                        break;
                    }
                }
                // Requires exactly two segments after the application ID. Example: path
                // "/ctx/APP/db1/query" with ApplicationID "APP" gives parts [ctx, APP, db1,
                // query], so appPart is 1 and Length - 3 is 1, giving source "db1" and exec
                // "query". With no match, appPart equals Length and can never pass. Extra or
                // missing segments also fall through to the 400.
                if (appPart == dataParts.Length - 3)
                { // We need a datasource, an exec, and a querystring.
                    // Add throws if the query string already carried "source" or "exec", since
                    // query names were lower-cased into the same keys. That exception leaves
                    // ProcessRequest, because this route has no try block.
                    queryValues.Add("source", dataParts[appPart + 1]);
                    queryValues.Add("exec", dataParts[appPart + 2]);
                    if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
                    {
                        // POST requests call WaitForCompletion(5000) before the remote-data
                        // handler runs, the same step the action route takes before its handlers.
                        request.WaitForCompletion(5000);
                    }
                    // No campaign or activity is resolved on this route, so null is passed for
                    // both. The action route passes its resolved values instead.
                    ProcessRemoteDataRequest(request, queryValues, null, null, queryParts);
                }
                else
                {
                    // Any path not matching the application/source/exec shape is rejected with
                    // 400.
                    request.Reject(400);
                }
            }
            else // Backward compatibility
            {
                // One timestamp in the "r" (RFC 1123) pattern is used for both date and expires,
                // so the response is already stale when sent. Together with no-cache, this keeps
                // clients from reusing it. These headers are set before the try block, for every
                // action.
                string now = DateTime.Now.ToString("r");
                request.Response.Headers.Add("date", now);
                request.Response.Headers.Add("cache-control", "no-cache");
                request.Response.Headers.Add("expires", now);

                if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
                {
                    request.WaitForCompletion(5000);
                }

                // Everything to the end of the action chain runs inside this try. A missing
                // required parameter (KeyNotFoundException from the indexer), a bad boolean or
                // number, an unparsable XML body or an unknown action therefore all end in the 404
                // below.
                try
                {
                    // validate a request
                    //*******************
                    string action = queryValues["action"];
                    // These fields start empty and are filled in order: context, then activity,
                    // then contact, then id. A later step may overwrite an earlier one.
                    string contact = string.Empty;
                    string context = string.Empty;
                    string activity = string.Empty;
                    string id = string.Empty;
                    // campaign and act stay null unless admin access resolves them. The handlers
                    // below test for null and then write an empty result element.
                    Campaign campaign = null;
                    IActivity act = null;

                    // An explicit context names the campaign directly. Without admin access the
                    // campaign stays null even when a context is given.
                    if (queryValues.ContainsKey("context"))
                    {
                        context = queryValues["context"];
                        if (m_AdminAccess != null)
                        {
                            campaign = m_AdminAccess.GetCampaign(context);
                        }
                    }
                    if (queryValues.ContainsKey("activity"))
                    {
                        activity = queryValues["activity"];
                        if (m_AdminAccess != null)
                        {
                            // An unknown activity leaves act null. The campaign is derived from
                            // the activity's CampaignId only when context is still empty, so a
                            // non-empty explicit context wins over the activity's own campaign.
                            act = m_AdminAccess.GetActivity(activity);
                            if (act != null && string.IsNullOrEmpty(context))
                            {
                                context = act.CampaignId;
                                campaign = m_AdminAccess.GetCampaign(context);
                            }
                        }
                    }
                    if (queryValues.ContainsKey("contact"))
                    {
                        contact = queryValues["contact"];
                        // The dispatcher lookup is skipped when no dispatcher is set and for the
                        // one literal contact value excluded here. In either case, activity and id
                        // keep whatever the query gave them.
                        if (contact != "00000000000000000000000000000000" && m_Dispatcher != null)
                        {
                            // The returned array follows the order of the requested names. Index 0
                            // is the contact's activity ID and index 1 its contact-list ID, the
                            // same item field that createcontextdata and setinternalid write
                            // below.
                            object[] contactData = m_Dispatcher.GetItemData(DispatcherItemTypes.Item, contact, new string[] { "@@ActivityId", "@@ContactListId" });
                            if (!string.IsNullOrEmpty(contactData[0] as string) && m_AdminAccess != null)
                            {
                                // The contact's activity replaces any activity from the query, but
                                // the context is again derived only when still empty. Example:
                                // activity=A1&contact=C, with C holding activity A2, ends with act
                                // for A2 and the campaign of A1, because A1's campaign filled
                                // context first.
                                activity = (string)contactData[0];
                                act = m_AdminAccess.GetActivity(activity);
                                if (act != null && string.IsNullOrEmpty(context))
                                {
                                    context = act.CampaignId;
                                    campaign = m_AdminAccess.GetCampaign(context);
                                }
                            }
                            // get table id from contact
                            if (!string.IsNullOrEmpty(contactData[1] as string))
                            {
                                // A record ID stored on the contact is taken ahead of the URL's id
                                // here.
                                id = (string)contactData[1];
                            }
                        }
                    }
                    // if no tableId from contact, look for explicit id in URL
                    if (string.IsNullOrEmpty(id) && queryValues.ContainsKey("id"))
                    {
                        // This is only a fallback. Several handlers below re-check the "id"
                        // parameter and let it override the contact's value.
                        id = queryValues["id"];
                    }

                    // At most one branch below runs. An action matching none of them reaches the
                    // NotSupportedException at the end.
                    if (action.Equals("remotedata", StringComparison.OrdinalIgnoreCase))
                    {
                        // Same handler as the path route, but it receives the campaign and
                        // activity resolved above.
                        ProcessRemoteDataRequest(request, queryValues, campaign, act, queryParts);
                    }
                    else if (action.Equals("getexternalidentity", StringComparison.OrdinalIgnoreCase))
                    {
                        // xapp, xkey and tapp are all required. A missing one throws
                        // KeyNotFoundException and yields a 404 with that message.
                        string internalId = GetExternalIdentity(queryValues["xapp"], queryValues["xkey"], queryValues["tapp"]);
                        request.Response.SendText(internalId);
                    }
                    else if (action.Equals("getinternalidentity", StringComparison.OrdinalIgnoreCase))
                    {
                        // Stays null when there is neither xapp nor a campaign, or when every
                        // lookup below fails, and is then sent as it stands.
                        string internalId = null;
                        if (queryValues.ContainsKey("xapp"))
                        {
                            // An external application/key pair takes precedence over every
                            // campaign-based lookup.
                            internalId = GetInternalIdentity(queryValues["xapp"], queryValues["xkey"]);
                        }
                        else if (campaign != null) // External Identity
                        {
                            // Get parameters
                            bool dispatch = true; // Unless ...
                            // dispatch stays true only when a contact exists, and a "dispatch"
                            // parameter can then change it. bool.Parse accepts only true/false in
                            // any case. Because that parse sits before the inner try, a bad value
                            // escapes to the outer catch and gives a 404.
                            if (string.IsNullOrEmpty(contact))
                                dispatch = false; // ... there is no contact to dispatch to
                            else if (queryValues.ContainsKey("dispatch"))
                                dispatch = bool.Parse(queryValues["dispatch"]);
                            // Lookup failures are logged and swallowed, so the request still gets
                            // a text response, possibly empty, rather than a 404.
                            try
                            {
                                // Parameters are tried in a fixed order: cli, then email, then
                                // customerid, then the first "__"-prefixed key, and last the
                                // contact's origin.
                                if (queryValues.ContainsKey("cli"))
                                {
                                    internalId = GetInternalIdentityFromCli(campaign, queryValues["cli"], contact, dispatch);
                                }
                                else if (queryValues.ContainsKey("email"))
                                {
                                    internalId = GetInternalIdentityFromEmail(campaign, queryValues["email"], contact, dispatch);
                                }
                                else if (queryValues.ContainsKey("customerid"))
                                {
                                    internalId = GetInternalIdentityFromCustomerId(campaign, queryValues["customerid"], contact, dispatch);
                                }
                                else
                                {
                                    // Keys arrive in the dictionary's sorted order, so when
                                    // several "__" keys exist only the first in that order is
                                    // used. The prefix is stripped to give the field name; for
                                    // example, "__phone=123" looks up field "phone" with value
                                    // "123".
                                    foreach (string key in queryValues.Keys)
                                    {
                                        if (key.StartsWith("__"))
                                        {
                                            internalId = GetInternalIdentityDirect(campaign, key.Substring(2), queryValues[key]);
                                            break;
                                        }
                                    }
                                    // Runs only when the direct lookup found nothing and a contact
                                    // exists. The contact's @@Origin item value is passed to the
                                    // cli lookup, with the same dispatch flag.
                                    if (string.IsNullOrEmpty(internalId) && !string.IsNullOrEmpty(contact))
                                    {
                                        string origin = m_Dispatcher.GetItemData(DispatcherItemTypes.Item, contact, "@@Origin") as string;
                                        if (!string.IsNullOrEmpty(origin))
                                        {
                                            internalId = GetInternalIdentityFromCli(campaign, origin, contact, dispatch);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Monitoring.Log(ex, "GetInternalIdentity");
                            }
                        }
                        request.Response.SendText(internalId);
                    }
                    else if (action.Equals("listexternalidentities", StringComparison.OrdinalIgnoreCase))
                    {
                        string internalId;
                        // internalId comes back through the out parameter alongside the identity
                        // list. Both xapp and xkey are required.
                        NameValueCollection ids = ListExternalIdentities(queryValues["xapp"], queryValues["xkey"], out internalId);
                        StringBuilder xmlData = new StringBuilder();
                        xmlData.Append("<?xml version=\"1.0\" standalone=\"yes\"?>");
                        // The document is built by string concatenation. Each collection entry
                        // becomes one identity element, with its key as appID and its value as
                        // appKey. NameValueCollection's indexer joins several values stored under
                        // one key with commas.
                        xmlData.Append("<identities internalID=\"").Append(internalId).Append("\">");
                        for (int i = 0; i < ids.Count; i++)
                        {
                            xmlData.Append("<identity><appID>").Append(ids.GetKey(i)).Append("</appID><appKey>").Append(ids[i]).Append("</appKey></identity>");
                        }
                        xmlData.Append("</identities>");

                        request.Response.AddHeader("content-type", "text/xml");
                        request.Response.SendText(xmlData.ToString());
                    }
                    else if (action.Equals("listhelperassemblies", StringComparison.OrdinalIgnoreCase))
                    {
                        // Entries are read by index in the SortedList's key order, so the output
                        // is ordered by application ID and shows each assembly's Name.
                        SortedList<string, AssemblyData> data = ListHelperAssemblies();
                        StringBuilder xmlData = new StringBuilder();
                        xmlData.Append("<?xml version=\"1.0\" standalone=\"yes\"?>");
                        xmlData.Append("<assemblies>");
                        for (int i = 0; i < data.Count; i++)
                        {
                            xmlData.Append("<assembly><appID>").Append(data.Keys[i]).Append("</appID><appAssembly>").Append(data[data.Keys[i]].Name).Append("</appAssembly></assembly>");
                        }
                        xmlData.Append("</assemblies>");

                        request.Response.AddHeader("content-type", "text/xml");
                        request.Response.SendText(xmlData.ToString());
                    }
                    else if (action.Equals("listcontexts", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        // The writer streams straight into the response body, and
                        // WriteStartDocument(true) emits standalone="yes". Close ends the writer
                        // after the root element is closed, so it must stay last in the branch.
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contexts");
                        if (m_AdminAccess != null)
                        {
                            Campaign[] campaigns = m_AdminAccess.Campaigns;
                            // Only active campaigns are listed. Each gets its description, its
                            // ExternalData XML copied in raw, and its active activities.
                            foreach (Campaign camp in campaigns)
                            {
                                if (camp.Active)
                                {
                                    writer.WriteStartElement("context");
                                    writer.WriteAttributeString("id", camp.Id);
                                    writer.WriteElementString("description", camp.Description);
                                    if (camp.ExternalData != null)
                                    {
                                        writer.WriteRaw(camp.ExternalData.OuterXml);
                                    }
                                    // Inbound activities are collected first and outbound ones
                                    // after, so the output keeps that order.
                                    List<IActivity> activities = new List<IActivity>();
                                    foreach (IActivity act1 in camp.InboundActivities)
                                    {
                                        activities.Add(act1);
                                    }

                                    foreach (IActivity act1 in camp.OutboundActivities)
                                    {
                                        activities.Add(act1);
                                    }
                                    foreach (IActivity act1 in activities)
                                    {
                                        if (act1.Active)
                                        {
                                            writer.WriteStartElement("activity");
                                            // The type attribute is the runtime class name of the
                                            // activity object, and mediatype is its MediaType enum
                                            // name.
                                            writer.WriteAttributeString("type", act1.GetType().Name);
                                            writer.WriteAttributeString("mediatype", act1.MediaType.ToString());
                                            writer.WriteAttributeString("id", act1.Id);
                                            writer.WriteElementString("description", act1.Description);
                                            writer.WriteEndElement();
                                        }
                                    }
                                    writer.WriteEndElement();
                                }
                            }
                        }
                        // The root element is closed whether or not admin access exists, so
                        // without it the response is an empty contexts element.
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("getcontext", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contexts");
                        // Same layout as listcontexts, but for the single campaign resolved
                        // earlier, and that campaign's Active flag is not checked. An unresolved
                        // campaign gives an empty contexts element.
                        if (campaign != null)
                        {
                            writer.WriteStartElement("context");
                            writer.WriteAttributeString("id", campaign.Id);
                            writer.WriteElementString("description", campaign.Description);
                            if (campaign.ExternalData != null)
                            {
                                writer.WriteRaw(campaign.ExternalData.OuterXml);
                            }
                            // Only the activities' own Active flag filters them here, in
                            // inbound-then-outbound order.
                            List<IActivity> activities = new List<IActivity>();
                            foreach (IActivity activity1 in campaign.InboundActivities)
                            {
                                activities.Add(activity1);
                            }
                            foreach (IActivity activity1 in campaign.OutboundActivities)
                            {
                                activities.Add(activity1);
                            }
                            foreach (IActivity activity1 in activities)
                            {
                                if (activity1.Active)
                                {
                                    writer.WriteStartElement("activity");
                                    writer.WriteAttributeString("type", activity1.GetType().Name);
                                    writer.WriteAttributeString("mediatype", activity1.MediaType.ToString());
                                    writer.WriteAttributeString("id", activity1.Id);
                                    writer.WriteElementString("description", activity1.Description);
                                    writer.WriteEndElement();
                                }
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("getcontextinternal", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contextinternal");
                        if (campaign != null)
                        {
                            // Writes the campaign's configuration: its description, the connection
                            // string produced with null arguments, and the raw FieldsConfig and
                            // ExternalData documents. Each part is skipped when its source is
                            // null.
                            writer.WriteAttributeString("context", campaign.Id);
                            writer.WriteElementString("description", campaign.Description);
                            if (campaign.ConnectionProperties != null)
                            {
                                writer.WriteElementString("connection", campaign.ConnectionProperties.GetConnectionString(null, null));
                            }
                            if (campaign.FieldsConfig != null)
                            {
                                writer.WriteRaw(campaign.FieldsConfig.OuterXml);
                            }
                            if (campaign.ExternalData != null)
                            {
                                writer.WriteRaw(campaign.ExternalData.OuterXml);
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("listcontextfields", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contextfields");
                        if (campaign != null)
                        {
                            writer.WriteAttributeString("context", campaign.Id);
                            if (campaign.FieldsConfig != null)
                            {
                                writer.WriteStartElement("FieldsConfig");
                                // The FieldsConfig root attributes are copied onto a fresh
                                // FieldsConfig element, and each FieldConfig child is then written
                                // raw. Of the original document, only those attributes and
                                // children appear in the output.
                                foreach (XmlAttribute attr in campaign.FieldsConfig.DocumentElement.Attributes)
                                {
                                    writer.WriteAttributeString(attr.Name, attr.Value);
                                }
                                foreach (XmlNode node in campaign.FieldsConfig.SelectNodes("/FieldsConfig/FieldConfig"))
                                {
                                    writer.WriteRaw(node.OuterXml);
                                }

                                // Add-on for appointmentCreate to work
                                if (campaign.AppointmentsContext != null && !string.IsNullOrEmpty(campaign.AppointmentsContext.Trim())
                                    && campaign.AppointmentsContextValue.Areas.Count > 0)
                                {
                                    // The extra field is appended only when the appointments
                                    // context is non-blank and has at least one area. The && order
                                    // means AppointmentsContextValue is read only after the
                                    // context string passed the blank check.
                                    writer.WriteStartElement("FieldConfig");
                                    writer.WriteElementString("NewFieldName", "_AppointmentAreaId");
                                    writer.WriteElementString("OriginalFieldName", "_AppointmentAreaId");
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("getcontextdata", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contextdata");
                        if (campaign != null)
                        {
                            writer.WriteAttributeString("context", campaign.Id);
                            // Record resolution order: a URL id wins, then the id taken from the
                            // contact, then an external xapp/xkey mapping, then the first "__"
                            // key. Example: contact C stores list ID L1 and the URL has id=L2, so
                            // L2 is read. Without id=, L1 is used and the later lookups are
                            // skipped.
                            string internalId = id;
                            if (queryValues.ContainsKey("id"))
                            {
                                internalId = queryValues["id"];
                            }
                            else if (string.IsNullOrEmpty(internalId))
                            {
                                if (queryValues.ContainsKey("xapp"))
                                {
                                    internalId = GetInternalIdentity(queryValues["xapp"], queryValues["xkey"]);
                                }
                                else
                                {
                                    foreach (string key in queryValues.Keys)
                                    {
                                        if (key.StartsWith("__"))
                                        {
                                            internalId = GetInternalIdentityDirect(campaign, key.Substring(2), queryValues[key]);
                                            break;
                                        }
                                    }
                                }
                            }
                            // Without a resolved record, the response is a contextdata element
                            // carrying only the context attribute.
                            if (!string.IsNullOrEmpty(internalId))
                            {
                                // systemdata must parse as a boolean when present, and defaults to
                                // false. history is used only when it parses to a positive
                                // integer, so history=0 or history=abc silently omits the contact
                                // history.
                                bool systemData = queryValues.ContainsKey("systemdata") ? bool.Parse(queryValues["systemdata"]) : false;
                                writer.WriteAttributeString("internalId", internalId);
                                // The campaign data is written before the history, both inside the
                                // same contextdata element.
                                ReadCampaignData(campaign, internalId, systemData, writer);
                                int hist;
                                if (queryValues.ContainsKey("history") && int.TryParse(queryValues["history"], out hist) && hist > 0)
                                {
                                    ReadContactHistory(campaign, internalId, hist, writer);
                                }
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("getcompletedata", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        if (queryValues.ContainsKey("xapp"))
                        {
                            // With xapp, the document from GetCompleteData is written as it
                            // stands, with its own nodes, instead of the contextdata wrapper built
                            // below. xkey is required here.
                            GetCompleteData(context, activity, contact, queryValues["xapp"], queryValues["xkey"]).WriteContentTo(writer);
                        }
                        else
                        {
                            writer.WriteStartDocument(true);
                            writer.WriteStartElement("contextdata");
                            if (campaign != null)
                            {
                                writer.WriteAttributeString("context", campaign.Id);
                                string internalId = id;
                                if (queryValues.ContainsKey("id"))
                                {
                                    internalId = queryValues["id"];
                                }
                                else if (string.IsNullOrEmpty(internalId))
                                {
                                    if (queryValues.ContainsKey("xapp"))
                                    {
                                        GetCompleteData(context, activity, contact, queryValues["xapp"], queryValues["xkey"]);
                                    }
                                    else
                                    {
                                        // Without xapp this mirrors getcontextdata: the first "__"
                                        // key supplies the record only when there is neither a URL
                                        // id nor a contact-derived id.
                                        foreach (string key in queryValues.Keys)
                                        {
                                            if (key.StartsWith("__"))
                                            {
                                                internalId = GetInternalIdentityDirect(campaign, key.Substring(2), queryValues[key]);
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(internalId))
                                {
                                    writer.WriteAttributeString("internalId", internalId);
                                    bool systemData = queryValues.ContainsKey("systemdata") ? bool.Parse(queryValues["systemdata"]) : false;
                                    ReadCampaignData(campaign, internalId, systemData, writer);
                                    int hist;
                                    if (queryValues.ContainsKey("history") && int.TryParse(queryValues["history"], out hist) && hist > 0)
                                    {
                                        ReadContactHistory(campaign, internalId, hist, writer);
                                    }
                                }
                            }
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                        }
                        // Closing here covers both the xapp branch and the wrapper branch.
                        writer.Close();
                    }
                    else if (action.Equals("getexternaldata", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        // Without xapp, nothing is written beyond the content-type header. With
                        // xapp, xkey is required.
                        if (queryValues.ContainsKey("xapp"))
                        {
                            request.Response.SendText(GetExternalData(queryValues["xapp"], queryValues["xkey"]));
                        }
                    }
                    else if (action.Equals("createexternaldata", StringComparison.OrdinalIgnoreCase))
                    {
                        if (queryValues.ContainsKey("xapp"))
                        {
                            request.Response.AddHeader("content-type", "text/plain");
                            XmlDocument externalData = new XmlDocument();
                            // The request body must be well-formed XML. A parse failure throws
                            // XmlException and ends in the 404.
                            using (MemoryStream stream = new MemoryStream(request.RawData))
                            {
                                externalData.Load(stream);
                            }
                            // An empty returned ID means nothing was created and gives a 400.
                            // Otherwise the new ID is registered for xapp, and the complete data
                            // is read back for it, so the response shows the stored state.
                            string internalId = CreateExternalData(queryValues["xapp"], externalData);
                            if (!string.IsNullOrEmpty(internalId))
                            {
                                request.Response.AddHeader("content-type", "text/xml");
                                XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                                AddInternalIdentity(queryValues["xapp"], internalId);
                                externalData = GetCompleteData(context, activity, contact, queryValues["xapp"], internalId);
                                externalData.WriteContentTo(writer);
                                writer.Close();
                            }
                            else
                            {
                                request.Reject(400);
                            }
                        }
                    }
                    else if (action.Equals("updateexternaldata", StringComparison.OrdinalIgnoreCase))
                    {
                        if (queryValues.ContainsKey("xapp"))
                        {
                            request.Response.AddHeader("content-type", "text/plain");
                            XmlDocument externalData = new XmlDocument();
                            using (MemoryStream stream = new MemoryStream(request.RawData))
                            {
                                externalData.Load(stream);
                            }
                            string id1;
                            if (queryValues.ContainsKey("xkey"))
                            {
                                id1 = queryValues["xkey"];
                            }
                            else
                            {
                                // Without xkey, the key is the root element's attribute named by
                                // ElementDataNodeName.ElementID. If that attribute is missing, the
                                // indexer yields null and reading Value throws, ending in a 404.
                                id1 = externalData.DocumentElement.Attributes[ElementDataNodeName.ElementID].Value;
                            }
                            if (!string.IsNullOrEmpty(id1))
                            {
                                // The update runs first and the data is then read back through
                                // GetCompleteData, so the response reflects the stored record
                                // rather than the posted body.
                                UpdateExternalData(queryValues["xapp"], id1, externalData);
                                request.Response.AddHeader("content-type", "text/xml");
                                XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                                externalData = GetCompleteData(context, activity, contact, queryValues["xapp"], id1);
                                externalData.WriteContentTo(writer);
                                writer.Close();
                            }
                            else
                            {
                                request.Reject(400);
                            }
                        }
                    } // end of if
                    else if (action.Equals("listmatchingdata", StringComparison.OrdinalIgnoreCase))
                    {
                        List<string> keys = new List<string>();
                        List<string> vals = new List<string>();
                        // Every "__"-prefixed parameter becomes a filter: its name without the
                        // prefix, and its value decoded a second time with UrlDecode. Example:
                        // "__city=New%2BYork" is unescaped to "New+York" during parsing, and
                        // UrlDecode then turns the plus into a space, giving "New York". keys and
                        // vals stay aligned by index, in sorted key order.
                        foreach (string key in queryValues.Keys)
                        {
                            if (key.StartsWith("__"))
                            {
                                keys.Add(key.Substring(2));
                                vals.Add(HttpUtility.UrlDecode(queryValues[key]));
                            }
                        }
                        if (queryValues.ContainsKey("xapp"))
                        {
                            XmlDocument data = ListMatchingData(context, activity, contact, queryValues["xapp"], keys.ToArray(), vals.ToArray());
                            // fmt=uri (any case) selects a comma-separated text form instead of
                            // XML.
                            if (queryValues.ContainsKey("fmt") && queryValues["fmt"].Equals("uri", StringComparison.OrdinalIgnoreCase))
                            {
                                request.Response.AddHeader("content-type", "text/plain");
                                using (StreamWriter writer = new StreamWriter(request.Response.GetResponseStream(), Encoding.UTF8))
                                {
                                    // The first element row also produces a header line from its
                                    // child element names, and each element row then produces one
                                    // line of its children's text. JScript escape percent-encodes
                                    // commas in names and values, so "a,b" becomes "a%2Cb" and the
                                    // separators stay unambiguous.
                                    int row = 0;
                                    foreach (XmlNode item in data.DocumentElement.ChildNodes)
                                    {
                                        if (item.NodeType == XmlNodeType.Element)
                                        {
                                            int col = 0;
                                            // row counts element rows only, so the header comes
                                            // from the first element even when text or comment
                                            // nodes precede it.
                                            if (row++ == 0)
                                            {
                                                int nofCol = 0;
                                                foreach (XmlNode val in item.ChildNodes)
                                                {
                                                    if (val.NodeType == XmlNodeType.Element)
                                                    {
                                                        // The first column is written bare and each later
                                                        // one is prefixed with a comma, so lines carry no
                                                        // leading or trailing separator.
                                                        if (nofCol++ != 0)
                                                            writer.Write(",");
                                                        writer.Write(GlobalObject.escape(val.Name));
                                                    }
                                                }
                                                writer.WriteLine();
                                            }
                                            foreach (XmlNode val in item.ChildNodes)
                                            {
                                                if (item.NodeType == XmlNodeType.Element)
                                                {
                                                    if (col++ != 0)
                                                        writer.Write(",");
                                                    writer.Write(GlobalObject.escape(val.InnerText));
                                                }
                                            }
                                            writer.WriteLine();
                                        }
                                    }
                                }
                            }
                            else
                            {

                                request.Response.AddHeader("content-type", "text/xml");
                                using (XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8))
                                { 
                                    data.WriteContentTo(writer);
                                }
                            }
                        }
                        else
                        {
                            request.Response.AddHeader("content-type", "text/xml");
                            using (XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8))
                            { 
                                if (campaign != null)
                                {
                                    // Without xapp, the campaign is searched directly with the
                                    // same filters. returnfields is passed through, or null when
                                    // absent, and maxcount defaults to -1. A non-numeric maxcount
                                    // throws in int.Parse and gives a 404. With no campaign,
                                    // nothing is written to the body.
                                    ListCampaignData(campaign, keys.ToArray(), vals.ToArray(), // filters
                                      queryValues.ContainsKey("returnfields") ? queryValues["returnfields"] : null, // ... or fields (return parameter)
                                      queryValues.ContainsKey("maxcount") ? int.Parse(queryValues["maxcount"]) : -1,
                                      writer);
                                }
                            }
                        }
                    }
                    else if (action.Equals("getqualifications", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("qualifications");
                        // Qualifications are listed only when both a campaign and an activity were
                        // resolved; otherwise an empty qualifications element is returned.
                        if (campaign != null && act != null)
                        {
                            writer.WriteAttributeString("context", campaign.Id);
                            writer.WriteAttributeString("activity", act.Id);
                            GetQualifications(act, "", "", writer);
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("updatecontextdata", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contextdata");
                        if (campaign != null)
                        {
                            writer.WriteAttributeString("context", campaign.Id);
                            // The record is resolved in the same order as in getcontextdata; with
                            // no record found, nothing is updated.
                            string internalId = id;
                            if (queryValues.ContainsKey("id"))
                            {
                                internalId = queryValues["id"];
                            }
                            else if (string.IsNullOrEmpty(internalId))
                            {
                                if (queryValues.ContainsKey("xapp"))
                                {
                                    internalId = GetInternalIdentity(queryValues["xapp"], queryValues["xkey"]);
                                }
                                else
                                {
                                    foreach (string key in queryValues.Keys)
                                    {
                                        if (key.StartsWith("__"))
                                        {
                                            internalId = GetInternalIdentityDirect(campaign, key.Substring(2), queryValues[key]);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(internalId))
                            {
                                writer.WriteAttributeString("internalId", internalId);
                                // A failed load still leaves an empty XmlDocument, which is passed
                                // to UpdateCampaignData before the record is read back.
                                XmlDocument data = new XmlDocument();
                                try
                                {
                                    using (MemoryStream stream = new MemoryStream(request.RawData))
                                    {
                                        data.Load(stream);
                                    }
                                }
                                catch { } // Supposed to be empty => no data to update ...
                                bool systemData = queryValues.ContainsKey("systemdata") ? bool.Parse(queryValues["systemdata"]) : false;
                                // The update runs before the read, so the returned contextdata
                                // shows the values after the change.
                                UpdateCampaignData(campaign, internalId, data);
                                ReadCampaignData(campaign, internalId, systemData, writer);
                                int hist;
                                if (queryValues.ContainsKey("history") && int.TryParse(queryValues["history"], out hist) && hist > 0)
                                {
                                    ReadContactHistory(campaign, internalId, hist, writer);
                                }
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    } // end of if
                    else if (action.Equals("createcontextdata", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Response.AddHeader("content-type", "text/xml");
                        XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("contextdata");
                        if (campaign != null)
                        {
                            writer.WriteAttributeString("context", campaign.Id);
                            // The same resolution order is used here, but an existing record found
                            // this way is passed to CreateCampaignData with its current ID rather
                            // than a new one.
                            string internalId = id;
                            if (queryValues.ContainsKey("id"))
                            {
                                internalId = queryValues["id"];
                            }
                            else if (string.IsNullOrEmpty(internalId))
                            {
                                if (queryValues.ContainsKey("xapp"))
                                {
                                    internalId = GetInternalIdentity(queryValues["xapp"], queryValues["xkey"]);
                                }
                                else
                                {
                                    foreach (string key in queryValues.Keys)
                                    {
                                        if (key.StartsWith("__"))
                                        {
                                            internalId = GetInternalIdentityDirect(campaign, key.Substring(2), queryValues[key]);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(internalId)) // Namely, if not already in use ...
                            {
                                // A new record key is a GUID in "N" format: 32 hex digits without
                                // hyphens.
                                Guid g = Guid.NewGuid();
                                internalId = g.ToString("N");
                            }
                            // dispatch is on only when a contact exists, and the parameter is
                            // consulted only then, so dispatch=true without a contact has no
                            // effect.
                            bool dispatch = !string.IsNullOrEmpty(contact);
                            if (dispatch && queryValues.ContainsKey("dispatch"))
                            {
                                dispatch = bool.Parse(queryValues["dispatch"]);
                            }
                            writer.WriteAttributeString("internalId", internalId);
                            XmlDocument data = new XmlDocument();
                            try
                            {
                                // The body is decoded as UTF-8 and trimmed before LoadXml, so
                                // surrounding whitespace does not break parsing.
                                data.LoadXml(Encoding.UTF8.GetString(request.RawData).Trim());
                            }
                            catch { } // Supposed to be empty => no data to update ...
                            // The record is created under the field name "Internal__Id__" with
                            // internalId as its value, together with the campaign, the resolved
                            // activity and the contact.
                            CreateCampaignData(campaign, act, contact, "Internal__Id__", internalId, data);
                            if (dispatch)
                            {
                                // Writing @@ContactListId ties the contact to this record. A later
                                // request with the same contact then picks the ID up in the shared
                                // contact lookup at the top.
                                m_Dispatcher.SetItemData(DispatcherItemTypes.Item, contact,
                                  "@@ContactListId", internalId);
                            }
                            bool systemData = queryValues.ContainsKey("systemdata") ? bool.Parse(queryValues["systemdata"]) : false;
                            // The created record is read back into the response, with optional
                            // system data and history as in the other data actions.
                            ReadCampaignData(campaign, internalId, systemData, writer);
                            int hist;
                            if (queryValues.ContainsKey("history") && int.TryParse(queryValues["history"], out hist) && hist > 0)
                            {
                                ReadContactHistory(campaign, internalId, hist, writer);
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    else if (action.Equals("setinternalid", StringComparison.OrdinalIgnoreCase))
                    {
                        // Requires a campaign, a non-empty contact and an id parameter; otherwise
                        // the request gets a 404.
                        if (campaign != null && !string.IsNullOrEmpty(contact) && queryValues.ContainsKey("id"))
                        {
                            bool accept = false;
                            // The literal id "undefined" (any case) is accepted only when the
                            // acceptUndefinedInternalId setting parses as true. A missing or
                            // non-boolean setting leaves accept false and gives a 400.
                            if (!queryValues["id"].Equals("undefined", StringComparison.OrdinalIgnoreCase) ||
                              (bool.TryParse(m_Settings["acceptUndefinedInternalId"], out accept) && accept))
                            {
                                // Check if we need to dispatch ...
                                bool dispatch = true;
                                // Unlike in createcontextdata, dispatch defaults to true here,
                                // because a contact is already required above.
                                if (queryValues.ContainsKey("dispatch"))
                                {
                                    dispatch = bool.Parse(queryValues["dispatch"]);
                                }
                                if (dispatch)
                                {
                                    m_Dispatcher.SetItemData(DispatcherItemTypes.Item, contact,
                                      "@@ContactListId", queryValues["id"]);
                                }
                                // Reject also reports success: this branch answers with status 200
                                // and writes no body.
                                request.Reject(200);
                            }
                            else
                            {
                                request.Reject(400);
                            }
                        }
                        else
                        {
                            request.Reject(404);
                        }
                    }
                    else
                    {
                        // The unknown action name becomes the exception message, which the catch
                        // returns with the 404.
                        throw new NotSupportedException(action);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the action route maps to 404 with the exception's message,
                    // including malformed parameters and bodies.
                    request.Reject(404, ex.Message);
                } // end of try
            }
        }
    }
}
