/*
 * Serves an HTTP application that renders ".nsp" template pages and passes every other file with
 * an extension to a static-file processor. Load reads the files path and settings and creates a
 * background loader thread. Start resolves the dispatcher and admin-access modules from the
 * domain, then starts that thread. The thread repeatedly rebuilds a map from active activity ids
 * to campaign scripts and swaps it in under m_Sync. ProcessRequest maps the URL onto the files
 * path and parses an optional "<%@ ... %>" page header. It may run a contact lookup on POST, and
 * acts on query-string parameters for history, ids, an outbound HTTP call and a qualification
 * event. Finally it fills "<%= ... %>" tags through ReplaceTags and Evaluate; Load must run before
 * Start, because the thread Start runs is created in Load.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Reflection;
using System.Web;
using System.Diagnostics;
using System.Threading;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;
using ZalriRex.Data;
using ZalriRex.Tools.Threading;

namespace ZalriRex 
{
 /// <summary>
 /// Fields are filled by Load and Start; m_Scripts is replaced as a whole by the loader thread and
 /// read through GetScript, both under m_Sync.
 /// </summary>
 public class CrBaseScript: BaseApplication
 {
  
  
  #region IApplication Members

  /// <summary>
  /// Guards only the swap and lookup of the m_Scripts reference; each list is fully built before it
  /// is published.
  /// </summary>
  private object m_Sync = new object();

  /// <summary>
  /// Stays null if reading or resolving the "filesPath" setting throws, because those exceptions
  /// are swallowed in Load.
  /// </summary>
  private string                                          m_StaticFilesPath = null;
  private string                                          m_StaticFilesSettings = null;
  private IDispatcher                                     m_Dispatcher = null;
  /// <summary>
  /// Created lazily on the first request for a file that is not an nsp page.
  /// </summary>
  private StaticFilesProcessor                            m_StaticFilesProcessor = null;
  private AdminAccess                                     m_AdminAccess = null;
  private ControlledThread                                m_ScriptDataLoader = null;
  /// <summary>
  /// Keyed by activity id, not campaign id, so activities of one campaign each get their own entry.
  /// </summary>
  private SortedList<string, Script>                      m_Scripts = new SortedList<string, Script>();

  /// <summary>
  /// Returns false only when base.Load fails; missing settings are tolerated and only logged
  /// indirectly through the files-path line.
  /// </summary>
  public override bool Load(string appID, IApplicationDefinition appDefinition)
  {
   // Base method call
   Monitoring.Log(String.Format("Loading application..."), "CrBaseScript", MonitoringLevel.Information);
   if(!base.Load(appID, appDefinition)) return false;

   try
   {
    // GetFullPath resolves a relative setting against the process's current directory.
    m_StaticFilesPath = Path.GetFullPath(appDefinition.Settings["filesPath"]);
   }
   catch {}
   try
   {
    m_StaticFilesSettings = appDefinition.Settings["filesSettings"];
   }
   catch{}

   Monitoring.Log(String.Format("Files path: {0}", m_StaticFilesPath), "CrBaseScript", MonitoringLevel.Information);

   // The thread is only created here; Start starts it once the modules it depends on are known to
   // exist.
   m_ScriptDataLoader = new ControlledThread(new ControlledThreadStart(VerifyScriptData),
                                              "Script data verifier",
                                              ThreadPriority.Normal);

   return true;
  }

  /// <summary>
  /// Admin access is checked before the dispatcher; if either is missing the loader is not started
  /// and base.Start is not called.
  /// </summary>
  public override bool Start()
  {
   m_Dispatcher = base.Domain["Dispatcher"] as IDispatcher;
   m_AdminAccess = base.Domain["AdminAccess"] as AdminAccess;

   if(m_AdminAccess == null)
   {
    Monitoring.Log("Could not start script because there is no available admin access module", "CRBaseScript");
    return false;
   }

   if(m_Dispatcher == null)
   {
    Monitoring.Log("Could not start script because there is no available dispatcher module", "CRBaseScript");
    return false;
   }

   // Started only here, because VerifyScriptData reads m_AdminAccess on every pass.
   m_ScriptDataLoader.Start();

   Monitoring.Log(String.Format("Starting application..."), "CrBaseScript", MonitoringLevel.Information);

   return base.Start();
  }

  public override bool Unload()
  {
   // Gives the loader up to 30 * 1000 ms, i.e. 30 seconds, to stop; the null check covers a Load
   // that failed before creating the thread.
   if(m_ScriptDataLoader != null) m_ScriptDataLoader.Stop(30 * 1000);
   return base.Unload();
  }

  /// <summary>
  /// owner.Wait returning false is treated as the stop signal. After each successful pass the
  /// thread waits 300 times 100 ms, about 30 seconds, checking for stop every 100 ms. An exception
  /// is logged and the pass retried after the 50 ms wait, leaving the previously published list in
  /// place.
  /// </summary>
  private void VerifyScriptData(ControlledThread owner)
  {
   // Loop until stop command is received
   while(owner.Wait(50))
   {
    try
    {
     // Get a new script list
     SortedList<string, Script> newScripts = new SortedList<string, Script>();
     SortedList<string, Script> allScripts = new SortedList<string, Script>();

     // Loop through all inbound and outbound activities
     InboundActivity[] ibActivities = m_AdminAccess.InboundActivities;
     OutboundActivity[] obActivities = m_AdminAccess.OutboundActivities;

     // Only active activities whose predefined script has an editor URL get a script; inbound and
     // outbound activities share the same map.
     for(int i = 0; i < ibActivities.Length; i++)
     {
      if(ibActivities[i].Active && ibActivities[i].PredefinedScript != null && ibActivities[i].PredefinedScript.EditorUrl != null)
      {
       // Get the script object
       Script script = null;
       allScripts.TryGetValue(ibActivities[i].CampaignId, out script);
       if(script == null)
       {
        script = new Script(m_AdminAccess.GetCampaign(ibActivities[i].CampaignId).ConnectionProperties);
        script.FillItems();
       }
       // SortedList.Add throws on a duplicate activity id, which aborts the pass and keeps the old
       // list.
       newScripts.Add(ibActivities[i].Id, script);
      }
     }
     for(int i = 0; i < obActivities.Length; i++)
     {
      if(obActivities[i].Active && obActivities[i].PredefinedScript != null && obActivities[i].PredefinedScript.EditorUrl != null)
      {
       // Get the script object
       Script script = null;
       allScripts.TryGetValue(obActivities[i].CampaignId, out script);
       if(script == null)
       {
     script = new Script(m_AdminAccess.GetCampaign(obActivities[i].CampaignId).ConnectionProperties);
        script.FillItems();
       }
       newScripts.Add(obActivities[i].Id, script);
      }
     }

     // Store the scripts
     lock(m_Sync)
     {
      // Swapping the whole reference means GetScript sees either the old or the new complete list,
      // never a half-built one.
      m_Scripts = newScripts;
     }

     for(int i = 0; i < 300; i++)
     {
      if(!owner.Wait(100))
       return;
     }
    }
    catch(Exception x)
    {
     Monitoring.Log(x.ToString(), "CrBaseScript");
    }
   }
  }

  private static char[] QuerySeparator = new char[] {'&'};
  private static char[] ValueSeparator = new char[] {'='};

  /// <summary>
  /// Copies text between tags and appends each tag's value. A tag that resolves to null adds
  /// nothing, because StringBuilder.Append(null) appends nothing. If a "&lt;%=" has no closing
  /// "%&gt;", scanning stops and the rest is copied unchanged. Example: "Hi
  /// &lt;%=General.Hostname%&gt;!" with hostname "pc1" gives "Hi pc1!".
  /// </summary>
  private string ReplaceTags(string Content, ScriptPage curPage, ContactInformation ci, Uri requestUri, string activityId, bool disableHtmlEncode, string autoexecValue, string hostname, string historyVal)
  {
   int curIndex = 0;
   int tagStartIndex = -1;
   int tagEndIndex = -1;
   StringBuilder sResult = new StringBuilder();

   while(true)
   {
    tagStartIndex = Content.IndexOf("<%=", curIndex);
    if(tagStartIndex < 0) break;

    tagEndIndex = Content.IndexOf("%>", tagStartIndex);
    if(tagEndIndex < 0) break;

    sResult.Append(Content.Substring(curIndex, tagStartIndex - curIndex));

    // The name is taken verbatim, without trimming, so "<%= General.Hostname %>" matches no prefix
    // and renders empty.
    string tagName = Content.Substring(tagStartIndex + "<%=".Length, tagEndIndex - (tagStartIndex + "<%=".Length));
    string tagValue = null;

    // The prefix checks below are separate ifs on a tagName shortened in place, so a name like
    // "ContactInfo.General.Hostname" is also tested against "General." after the first prefix is
    // removed.
    if(tagName.StartsWith("ContactInfo."))
    {
     tagName = tagName.Substring("ContactInfo.".Length);

     // Get the value
     if(ci != null)
     {
      if(tagName.StartsWith("Data."))
      {
       // Data fields come only from the first row in ci.Data; a missing column yields null from
       // the NameValueCollection.
       if 
        (ci.Data.Count > 0)
       {
        tagName = tagName.Substring("Data.".Length);
        tagValue = disableHtmlEncode ? ci.Data[0][tagName] : HttpUtility.HtmlEncode(ci.Data[0][tagName]);
       }
       else
       {
        Monitoring.Log("No Data available in contact information", "CrBaseScript");
       }
      }
      else
      {
       // Any other ContactInfo name is resolved as a property path on the contact object.
       tagValue = Evaluate(ci, tagName, disableHtmlEncode);
      }
     }
    }

    if(tagName.StartsWith("CurrentPage."))
    {
     tagName = tagName.Substring("CurrentPage.".Length);

     // Page properties win; only when they give null (including when curPage is null) is a
     // ScriptHelper for the request path, page and activity consulted.
     tagValue = Evaluate(curPage, tagName, disableHtmlEncode);
     if(tagValue == null) 
     {
      tagValue =  Evaluate(new ScriptHelper(requestUri.AbsolutePath, curPage, activityId), tagName, disableHtmlEncode);
     }
    }
   
    if(tagName.StartsWith("General."))
    {
     tagName = tagName.Substring("General.".Length);

     // These names are matched case-sensitively; UrlParameters returns the raw query including its
     // leading "?".
     if(tagName.Equals("UrlParameters")) 
     {
      tagValue = disableHtmlEncode ? requestUri.Query : HttpUtility.HtmlEncode(requestUri.Query);
     }
     else if(tagName.Equals("AutoExec")) 
     {
      tagValue = autoexecValue;
     }
     else if(tagName.Equals("Hostname"))
     {
      tagValue = hostname;
     }
     else if(tagName.Equals("History")) 
     {
      tagValue = historyVal;
     }
    }

    sResult.Append(tagValue);

    // Resumes scanning after the two-character "%>" marker.
    curIndex = tagEndIndex + "%>".Length;
   }

   sResult.Append(Content.Substring(curIndex));

   return sResult.ToString();
  }

  /// <summary>
  /// Walks a dot-separated path of public property names, matched case-insensitively. A missing
  /// step or null value makes the result null, as does any exception. needEncoding starts true and
  /// takes the value of each matched property carrying NeedHtmlEncode, so the last such attribute
  /// on the path decides. disableHtmlEncode overrides it in either case.
  /// </summary>
  private string Evaluate(object startobj, string strExpression, bool disableHtmlEncode)
  {
   try
   {
    bool needEncoding = true;

    if(startobj == null)
     return null;

    // Empty segments are dropped, so "A..B" acts like "A.B"; an empty expression walks nothing and
    // returns startobj itself as text.
    string[] properties = strExpression.Split(new char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);

    object curObject = startobj;
    for(int i = 0;i < properties.Length;i++)
    {
     // Once a step yields null, the walk stops and null is returned.
     if(curObject == null) break;

     Type cType = curObject.GetType();

     bool memberFound = false;

     PropertyInfo[] pis = cType.GetProperties();
     for(int pIndex = 0; pIndex < pis.Length; pIndex++)
     {
      if(pis[pIndex].Name.Equals(properties[i], StringComparison.OrdinalIgnoreCase))
      {
       curObject = pis[pIndex].GetValue(curObject, null);
       memberFound = true;

       // Check attributes : 
       Attribute[] attr = Attribute.GetCustomAttributes((MemberInfo)pis[pIndex]);   // Reflection.

       foreach (Attribute aTmp in attr) 
       {
        if (aTmp.GetType() == typeof(NeedHtmlEncode))
        {
         NeedHtmlEncode aTmpHTML = aTmp as NeedHtmlEncode;
         if(aTmpHTML != null)
         {
          needEncoding = aTmpHTML.Value;
          break;
         }
        }
       } 

       break;
      }
     }

     if(!memberFound) 
      curObject = null;
    }

    if(curObject == null) 
     return null;

    if(needEncoding && !disableHtmlEncode)
    {
     return HttpUtility.HtmlEncode(curObject.ToString());
    }
    else
    {
     return curObject.ToString();
    }
   }
   catch(Exception)
   {
   }
   return null;
  }

  /// <summary>
  /// Returns null when the loader has no script for the activity or has not finished its first pass
  /// yet.
  /// </summary>
  private Script GetScript(string activityId)
  {
   Script script = null;
   lock(m_Sync)
   {
    m_Scripts.TryGetValue(activityId, out script);
   }
   return script;
  }

  private void SetCustomerId(string ContactId, string CustomerId)
  {
   if(!String.IsNullOrEmpty(ContactId) && !String.IsNullOrEmpty(CustomerId))
   {
    SetCustomerId cu = new SetCustomerId();
    cu.ContactId = ContactId;
    cu.CustomerId = CustomerId;
    cu.ServerId = String.Empty;
    cu.SiteId = String.Empty;

    m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, ContactId, "@@StatEvent", cu);
   }
  }

  public override void ProcessRequest(IHttpRequest request)
  {      
   string secondActivityId = null;
   string secondPageId = null;
   string connection = null;
   string connectionType = null;
   string contactInfoQuery = null;
   string httpCallAddress = null;
   bool nohistory = false;

   string connection4history = null;

   string customerIdForHistory = null;

   string agentId = null;
   string contactId = null;

   string hostname = null;
   // The hostname comes from a reverse DNS lookup of the client address. It falls back to the
   // address text when the lookup throws or returns null, and stays null for endpoints that are
   // not IP.
   IPEndPoint ep = request.ClientChannel.ClientEndPoint as IPEndPoint;
   if(ep != null)
   {
    IPHostEntry entry = null;
    try
    {
     entry = Dns.GetHostEntry(ep.Address);
    }
    catch {}
    if(entry != null)
    {
     hostname = entry.HostName;
    }
    else
    {
     hostname = ep.Address.ToString();
    }
   }

   string localFilePath = m_StaticFilesPath;

   // Check if this is a nsp file
   Uri uri = request.Url;
   string nestedCall = null;
   string triggerquali = null;
   bool  closeScript = false;
   ContactInformation contactInfo = null;

   // Uri.Segments starts with "/", so from index 2 the first path segment is skipped:
   // "/app/dir/x.nsp" gives files path plus "dir\" plus "x.nsp".
   for(int i = 2;i < uri.Segments.Length;i++)
   {
    localFilePath = Path.Combine(localFilePath, uri.Segments[i].Replace('/', '\\'));
   }

   // Names without a dot are rejected, including URLs ending in "/", whose GetFileName result is
   // empty.
   if(Path.GetFileName(localFilePath).IndexOf('.') < 0)
   {
    request.Reject(404);
    return;
   }

   // ".nsp" is matched anywhere in the file name, ignoring case.
   if(Path.GetFileName(localFilePath).IndexOf(".nsp", StringComparison.OrdinalIgnoreCase) >= 0)
   {
    List<string> history = null;
    // The session carries the visited-URL history, contact information and agent/contact ids
    // between requests; without a session, history stays null.
    if(request.Session != null)
    {
      object o = null;
      request.Session.TryGetValue("ScHistory", out o);
      if(o != null)
      {
       history = o as List<string>;
      }
      if(history == null) 
      {
       history = new List<string>();
       request.Session["ScHistory"] = history;
      }
      o = null;
      request.Session.TryGetValue("ScContactInfo", out o);
      contactInfo = o as ContactInformation;
      o = null;
      request.Session.TryGetValue("ScAgentId", out o);
      agentId = o as string;
      o = null;
      request.Session.TryGetValue("ScContactId", out o);
      contactId = o as string;
    }

    Script script = null;
    string pageId = null;

    ScriptPage page = null;
    // Get the current activity id
    string activityId = null;

    // Prepare text
    string fileName = localFilePath;

    if(!File.Exists(fileName))
    {
     request.Reject(404);
     return;
    }

    // The page is read from disk on each request.
    string sText = File.ReadAllText(fileName);

    // Prepare
    string strDate = DateTime.UtcNow.ToString("r");
    // Date and Expires are both set to the current UTC time in RFC 1123 format, together with
    // no-cache, so browsers refetch the page.
    request.Response.Headers.Add("content-type", "text/html; charset=utf-8");
    request.Response.Headers.Add("accept-charset", "utf-8");
    request.Response.Headers.Add("Date", strDate);
    request.Response.Headers.Add("Cache-Control", "no-cache");
    request.Response.Headers.Add("Expires", strDate);

    //embedded <%@...%>
    if(sText.StartsWith("<%@"))
    {
     // The header must open the file. It is split on spaces, so values cannot contain spaces, and
     // keys are matched case-sensitively. A lone "NoHistory" without a value also enables it.
     int endIndex = sText.IndexOf("%>", 2);
     if (endIndex > 0)
     {
      foreach (string strPair in sText.Substring("<%@".Length, endIndex - "<%@".Length).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
      {
       string[] strPairArray = strPair.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
       if (strPairArray.Length >= 2)
       {
        if (strPairArray[0].Equals("SearchPage"))
        {
        }
        else if (strPairArray[0].Equals("HistoryConnection"))
        {
         connection4history = strPairArray[1];
         // Underscores stand for spaces in connection strings, since spaces would split the header
         // pair.
         connection4history = connection4history.Replace('_', ' ');
         Trace.WriteLine(String.Format("Contact history connection is {0}", connection4history));
        }
        else if (strPairArray[0].Equals("Connection"))
        {
         connection = strPairArray[1];
         connection = connection.Replace('_', ' ');
        }
        else if (strPairArray[0].Equals("ConnectionType"))
        {
         connectionType = strPairArray[1];
        }
        else if (strPairArray[0].Equals("ContactInfoQuery"))
        {
         // The query text is unescaped so it can carry spaces and other characters as %XX.
         contactInfoQuery = Uri.UnescapeDataString(strPairArray[1]);
        }
        else if (strPairArray[0].Equals("HttpCallAddress"))
        {
         httpCallAddress = strPairArray[1];
        }
        else if (strPairArray[0].Equals("OneResultPage"))
        {
         secondPageId = strPairArray[1];
        }
        else if (strPairArray[0].Equals("MultiResultsPage"))
        {
         secondActivityId = strPairArray[1];
        }
        else if (strPairArray[0].Equals("NoHistory"))
        {
         nohistory = Boolean.Parse(strPairArray[1]);
        }
       }
       else
       {
        if (strPairArray[0].Equals("NoHistory"))
        {
         nohistory = true;
        } 
       }
      }
      // The header is removed from the rendered output; an unclosed header is left in the text and
      // only logged.
      sText = sText.Substring(endIndex + "%>".Length);
     }
     else
     {
      Monitoring.Log("Invalid nsp file content (unclosed nsp header)", "CrBaseScript");
     }
    }

    // Execute query if needed
    string queryValue = null;
    // Waits up to 5 seconds for the body, which is read as CR/LF-separated name=value lines rather
    // than '&' pairs.
    if(request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
    {
     if(request.WaitForCompletion(5000) && request.RawData != null)
     {
      bool _IsUtf8 = false;

      string[] sParams = Encoding.UTF8.GetString(request.RawData).Split('\r', '\n');
      foreach(string sParam in sParams)
      {
       string[] pairs = sParam.TrimEnd('\r', '\n').Split(new char[] {'='}, 2);
       if(pairs.Length > 1)
       {
        if(pairs[0].Equals("ContactInfoQuery", StringComparison.OrdinalIgnoreCase))
        {
         queryValue = pairs[1];
        }
        else if (pairs[0].Equals("_Internal_"))
        {
         _IsUtf8 = pairs[1].Equals("é");
        }
       }
      }

      // If the "_Internal_" field does not equal a fixed accented character after UTF-8 decoding,
      // the body is decoded again as ISO-8859-1 and its ContactInfoQuery value replaces the first
      // one.
      if (!_IsUtf8)
      {
       sParams = Encoding.GetEncoding("iso-8859-1").GetString(request.RawData).Split('\r', '\n');
       foreach(string sParam in sParams)
       {
        string[] pairs = sParam.TrimEnd('\r', '\n').Split(new char[] {'='}, 2);
        if(pairs.Length > 1)
        {
         if(pairs[0].Equals("ContactInfoQuery", StringComparison.OrdinalIgnoreCase))
         {
          queryValue = pairs[1];
         }
         else if (pairs[0].Equals("_Internal_"))
         {
          _IsUtf8 = pairs[1].Equals("é");
         }
        }
       }
      }
     }
 
     // The lookup runs only when both the posted value and the page's ContactInfoQuery header
     // exist.
     if(queryValue != null && contactInfoQuery != null)
     {
      IDbConnection conn = null;
      IDbCommand icmd = null;
      IDataReader dataReader = null;
      
      try
      {
       //build connection
       if(connectionType.Contains("sql"))
       {
        conn = new System.Data.SqlClient.SqlConnection();
       }
       else if(connectionType.Contains("oracle"))
       {
        conn = new System.Data.OracleClient.OracleConnection();
       }
       else if(connectionType.Contains("oledb"))
       {
        conn = new System.Data.OleDb.OleDbConnection();
       }
       else if(connectionType.Contains("odbc"))
       {
        conn = new System.Data.Odbc.OdbcConnection();
       }

       conn.ConnectionString = connection;
       conn.Open();

       icmd = conn.CreateCommand();
       icmd.CommandText = contactInfoQuery;
       IDbDataParameter queryParameter = icmd.CreateParameter();
       // The posted value is bound as a parameter named "@ContactInfoQuery", or without "@" for
       // Oracle, rather than being spliced into the SQL text.
       queryParameter.ParameterName = (connectionType.Contains("oracle") ? "" : "@") + "ContactInfoQuery";
       queryParameter.Value = queryValue;
       icmd.Parameters.Add(queryParameter);
       
       Monitoring.Log(String.Format("Executing: {0}", icmd.CommandText), "CrBaseScript", MonitoringLevel.Debug);
       dataReader = icmd.ExecuteReader();
      

       contactInfo = new ContactInformation();
       Type t = contactInfo.GetType();
       // Reads at most 50 rows. Only the first row is also copied onto public properties whose
       // names match column names, ignoring case; a failing set is traced and skipped.
       while(dataReader.Read() && contactInfo.Data.Count < 50)
       {
        NameValueCollection nvc = new NameValueCollection();
        if(contactInfo.Data.Count == 0)
        {
         for(int i = 0;i < dataReader.FieldCount;i++)
         {
          string propName = dataReader.GetName(i);
          Trace.WriteLine(String.Format("Reflection call to {0}", propName));
          
          try
          {
           PropertyInfo pInfo = t.GetProperty(propName, 
                                              BindingFlags.SetProperty|
                                              BindingFlags.IgnoreCase|
                                              BindingFlags.Instance|
                                              BindingFlags.Public);
           if(pInfo != null)
           {
            if(dataReader.GetValue(i) != DBNull.Value)
            {
      pInfo.SetValue(contactInfo, dataReader.GetValue(i), null);
            }
            else
            {
             pInfo.SetValue(contactInfo, null, null);
            }
           }
          }
          catch(Exception set_ex)
          {
           Trace.WriteLine(set_ex.ToString());
          }
          object v = dataReader.GetValue(i);
          // DBNull and null both become null entries, so each row keeps one entry per column.
          if(v == null || v == DBNull.Value)
          {
           nvc.Add(dataReader.GetName(i), null);
          }
          else
          {
           nvc.Add(dataReader.GetName(i), v.ToString());
          }
         }
        }
        else
        {
         for(int i = 0;i < dataReader.FieldCount;i++)
         {
          object v = dataReader.GetValue(i);
          if(v == null || v == DBNull.Value)
          {
           nvc.Add(dataReader.GetName(i), null);
          }
          else
          {
           nvc.Add(dataReader.GetName(i), v.ToString());
          }
         }       
        }
        contactInfo.Data.Add(nvc);
       }

       // With no rows, null is stored in the session, clearing any earlier contact information.
       if(contactInfo.Data.Count == 0) 
        contactInfo = null;

       if(request.Session != null)
       {
        if(!request.Session.ContainsKey("ScContactInfo"))
        {
         request.Session.Add("ScContactInfo", contactInfo);
        }
        else
        {
         request.Session["ScContactInfo"] = contactInfo;
        }
       }


       if(contactInfo != null)
       {
        // One row sets the customer id and redirects to OneResultPage; several rows redirect to
        // MultiResultsPage; zero rows fall through and render this page.
        if(contactInfo.Data.Count == 1)
        {
         try
         {
          SetCustomerId(contactId, contactInfo.Id);
         }
         catch(Exception setcust_ex)
         {
          Monitoring.Log(setcust_ex.ToString(), "CrBaseScript");
         }
         request.Redirect(secondPageId);
         return;
        }
        else
        {
         request.Redirect(secondActivityId);
         return;
        }
       }
      }
      catch(Exception ex)
      {
       Monitoring.Log(ex.ToString(), "CrBaseScript");
      }
      finally
      {
       // Reader and connection are closed on every path, including redirects and exceptions.
       if(dataReader != null)
        dataReader.Close();
       if(conn != null)
        conn.Close();
      }
     }
    }

    if(!String.IsNullOrEmpty(uri.Query))
    {
     // Parameters are recognised by prefix, so "Backup=1" also counts as Back.
     string[] Params = uri.Query.Split(new string[]{"?", "&"}, StringSplitOptions.RemoveEmptyEntries);
     bool backFlag = false;

     for(int i = 0;i < Params.Length;i++)
     {
      if(Params[i].StartsWith("Back"))
      {
       // Back drops the newest history entry when more than one exists and rebinds uri to the new
       // last entry. For example, [A,B,C] becomes [A,B] with uri B, and the second parameter pass
       // then reads B's AcId and PgId.
       if(history != null)
       {
        if(history.Count > 1)
        {
         history.RemoveAt(history.Count - 1);
        }
        uri = new Uri(history[history.Count - 1]);
        backFlag = true;
       }
      }
      else if(Params[i].StartsWith("RequireHttpCall"))
      {
       // Get the value
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length == 2)
       {
        nestedCall = Uri.UnescapeDataString(pValue[1]);
       }
       else
       {
        Monitoring.Log(String.Format("Invalid parameter while trying to execute externat http call ({0})", uri.Query), "CrBaseScript");
       }
      }
      else if(Params[i].StartsWith("RequireQualification"))
      {
       // Get the value
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length == 2)
       {
        triggerquali = Uri.UnescapeDataString(pValue[1]);
       }
       else
       {
        Monitoring.Log(String.Format("Invalid parameter while trying to set qualification ({0})", uri.Query), "CrBaseScript");
       }
       // RequireQualificationAndClose also starts with RequireQualification, so it takes this
       // branch and sets closeScript as well.
       closeScript = Params[i].StartsWith("RequireQualificationAndClose");
      }
      else if(Params[i].StartsWith("CustomerIdForHistory"))
      {
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length == 2)
       {
        customerIdForHistory = Uri.UnescapeDataString(pValue[1]);
        Trace.WriteLine(String.Format("CustomerIdForHistory is {0}", customerIdForHistory));
       }
       else
       {
        Monitoring.Log(String.Format("Invalid parameter while trying to execute CustomerIdForHistory ({0})", uri.Query), "CrBaseScript");
       }
      }
     }

     // History
     if(!backFlag && !nohistory)
     {
      // The history grows by the current URL unless going back or NoHistory is set, and is capped
      // at 50 by dropping the oldest.
      history.Add(uri.ToString());
      if(history.Count > 50)
       history.RemoveAt(0);
     }
  
     // Check other parameters
     Params = uri.Query.Split(new string[]{"?", "&"}, StringSplitOptions.RemoveEmptyEntries);
     for(int i = 0;i < Params.Length;i++)
     {
      if(Params[i].StartsWith("AcId"))
      {
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length >= 2)
       {  
        activityId = pValue[1];
        // Looks the activity up in the map published by the loader thread.
        script = GetScript(activityId);
       }
      }
      else if(Params[i].StartsWith("PgId"))
      {
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length >= 2)
       {  
        pageId = pValue[1];
       }
      }
      else if(Params[i].StartsWith("AgId"))
      {
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length >= 2)
       {  
        agentId = pValue[1];
        // Agent and contact ids are persisted so later requests without AgId or CtId still have
        // them.
        if(request.Session != null)
        {
         if(request.Session.ContainsKey("ScAgentId"))
         {
          request.Session["ScAgentId"] = agentId;
         }
         else
         {
          request.Session.Add("ScAgentId", agentId);
         }
        }
        else
        {
         Monitoring.Log("No session available when trying to store the agent id", "CrBaseScript", MonitoringLevel.Assertion);
        }
       }
      }
      else if(Params[i].StartsWith("CtId"))
      {
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length >= 2)
       {  
        contactId = pValue[1];
        if(request.Session != null)
        {
         if(request.Session.ContainsKey("ScContactId"))
         {
          request.Session["ScContactId"] = contactId;
         }
         else
         {
          request.Session.Add("ScContactId", contactId);
         }
        }
        else
        {
         Monitoring.Log("No session available when trying to store the contact id", "CrBaseScript", MonitoringLevel.Assertion);
        }
       }
      }
      else if(Params[i].StartsWith("Selected"))
      {
       string[] pValue = Params[i].Split(new char[] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
       if(pValue.Length >= 2)
       {  
        string sValue = pValue[1];
        int iValue = -1;
        try
        {
         // An unparsable index leaves -1, which skips the selection below.
         iValue = Int32.Parse(sValue);
        }
        catch 
        {
        }

        // Selected : redirect on the already known contact information sets
        if(iValue >= 0 && !String.IsNullOrEmpty(secondPageId) && contactInfo != null)
        {
         contactInfo.SelectOne(iValue);
         SetCustomerId(contactId, contactInfo.Id);
         request.Redirect(secondPageId);
         return;
        }
       }
      }
     }
    }

    if(script != null) 
    {
     // Without PgId the script restarts at its first page and history is cut down to the newest
     // entry only.
     if(String.IsNullOrEmpty(pageId))
     {
      if(history != null && !nohistory)
      {
       while(history.Count > 1)
       {
        history.RemoveAt(0);
       }
      }

      if(script.Pages.Count > 0)
      {
       page = script.Pages[0];
      }
     }
     else
     {
      // Page ids are compared exactly; if none matches, page stays null and CurrentPage tags can
      // still fall back to ScriptHelper.
      foreach(ScriptPage scriptPage in script.Pages)
      {
       if(scriptPage.Id.Equals(pageId))
       {
        page = scriptPage;
        break;
       }
      }
     }
    }

    if(!String.IsNullOrEmpty(nestedCall))
    {
     // Do external call
     // <%=ContactInfo.Data.FieldName%>
     // <%=ContactInfo.HomePhoneNumber%>
     // <%=ContactInfo.Id%>

     nestedCall = ReplaceTags(nestedCall, page, contactInfo, uri, activityId, true, string.Empty, hostname, null);
     Monitoring.Log(String.Format("RequireHttpCall url : {0}", nestedCall), "CrBaseScript");
     HttpWebResponse response = null;
     Stream responseStream = null;
     StreamReader readStream = null;
     string responseFromServer = null;
     try
     {  
      // Calls go only to the scheme, host and port of the page's own HttpCallAddress
      if(httpCallAddress == null || Uri.Compare(new Uri(nestedCall), new Uri(httpCallAddress), UriComponents.SchemeAndServer, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) != 0)
      {
       throw new InvalidOperationException(String.Format("{0} is not on the page's HttpCallAddress", nestedCall));
      }
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(nestedCall);
      req.KeepAlive = false;
      req.Method="GET";
      response = req.GetResponse() as HttpWebResponse;
      responseStream = response.GetResponseStream();
      readStream = new StreamReader(responseStream);
      responseFromServer = readStream.ReadToEnd();
     }
     catch(Exception re_ex)
     {
      Trace.WriteLine(re_ex.ToString());
     }
     finally
     {
      if(readStream != null)
       readStream.Close();
      if(responseStream != null)
       responseStream.Close();
      if(response != null)
       response.Close();
     }

     // The response body is only logged; it is null when the call was refused or failed.
     Monitoring.Log(String.Format("RequireHttpCall response : {0}", responseFromServer), "CrBaseScript");
    }

    if(!String.IsNullOrEmpty(triggerquali))
    {
     ContactQualification qualification = null;

     // The stored qualification's fields are copied into a per-contact record from the agent and
     // sent as a "@@StatEvent" through the dispatcher; both ids are required.
     Qualification referenceQualification = m_AdminAccess.GetQualification(triggerquali);
     if(referenceQualification != null)
     {
      if(!String.IsNullOrEmpty(agentId) && !String.IsNullOrEmpty(contactId))
      {
       qualification = new ContactQualification();
       qualification.Argued = referenceQualification.Argued;
       qualification.ContactId = contactId;
       qualification.ContactQualificationId = referenceQualification.Id;
       qualification.OriginatorId = agentId;
       qualification.OriginatorType = OriginatorType.User;
       qualification.Positive = referenceQualification.Positive;
       qualification.SystemMapping = referenceQualification.SystemMapping;
       qualification.Action = referenceQualification.Action;
       qualification.ServerId = "";
       qualification.SiteId = "";

       m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", qualification);
      }
      else
      {
       Monitoring.Log("Could not trigger qualification due to invalid active contact id or invalid agent id", "", MonitoringLevel.Error);
      }
     }
     else
     {
      Monitoring.Log("Could not trigger qualification due to invalid agent session object or invalid qualification", "", MonitoringLevel.Error);
     }
    }

    // History text is fetched only when the page header names a HistoryConnection and the query
    // gives CustomerIdForHistory; the activity's campaign id selects the history.
    if( connection4history != null && customerIdForHistory != null)
    {
      string outhist = string.Empty;
      Trace.WriteLine(String.Format("Retrieving activity {0}", activityId));
      IActivity activity = null;
      activity = m_AdminAccess.GetActivity(activityId);
      if(activity != null)
      {
        string campId = activity.CampaignId;

        if(campId != null)
        {
          outhist = ContactHistory.getHistory(connection4history, campId, customerIdForHistory);
        }
        else
        {
          Trace.WriteLine("CampId is null");
        }
      }
      else
      {
        Trace.WriteLine("Activity is null");
      }
      // AutoExec renders "CloseScript()" only after RequireQualificationAndClose.
      request.Response.SendText(ReplaceTags(sText, page, contactInfo, uri, activityId, false, closeScript? "CloseScript()" : string.Empty, hostname, outhist));
    }
    else
    {
      request.Response.SendText(ReplaceTags(sText, page, contactInfo, uri, activityId, false, closeScript? "CloseScript()" : string.Empty, hostname, null));
    }

    return;
   }
   else
   {
    // The static processor is built on first use from the path and settings read in Load.
    if(m_StaticFilesProcessor == null) m_StaticFilesProcessor = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);
    m_StaticFilesProcessor.ProcessRequest(request);
   }
  }
  #endregion
 }
}
