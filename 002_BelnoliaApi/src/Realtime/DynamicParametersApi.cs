/*
 * Turns a contact's custom parameter values into DynamicParameterValue objects. The values arrive
 * as a NameValueCollection keyed by parameter id, and each one is enriched with its definition
 * from the admin API. Definitions are cached in one dictionary shared by every call on the
 * instance. LoadDefinitions fills it and must run before any lookup, so the recursive getter calls
 * it first. Public entry points either fetch the collection and language from the dispatcher by
 * contact id or take them directly, then build values for all keys or for the children of one
 * parent. Children are found by scanning cached definitions whose ParentId matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Belnolia.Api.Admin.Models;
using Belnolia.Api.Realtime.Models;
using Belnolia.Api.Diagnostics;
using static Belnolia.Api.Diagnostics.Tracers;

namespace Belnolia.Api.Realtime
{
    /// <summary>
    /// Implements interface to variables and custom parameters interface at contact level
    /// </summary>
    public class DynamicParametersApi : IDynamicParametersApi
    {
        /// <summary>
        /// Parent application
        /// </summary>
        protected ApiApplication m_ApiApp;

        /// <summary>
        /// Parameter definition dictionary
        /// </summary>
        protected Dictionary<string, DynamicParameterDefinition> Definitions;

        /// <summary>
        /// Constructor
        /// </summary>
        public DynamicParametersApi(ApiApplication apiApplication)
        {
            // Definitions stays null until the first lookup, then grows with the keys of each
            // contact this instance sees.
            this.m_ApiApp = apiApplication;
        }

        /// <summary>
        /// Loads definitions for parameters of the contact DB
        /// </summary>
        /// <param name="parameters"></param>
        private void LoadDefinitions(NameValueCollection parameters)
        {
            // Definitions are loaded once per key; keys that a later collection adds are loaded
            // on that call.
            if (Definitions == null || parameters.AllKeys.Any(K => !Definitions.ContainsKey(K)))
            {
                // The admin API is only reached when at least one key is missing from the cache.
                var AdminApi = this.m_ApiApp.ApiManager.AdminApi;

                // The dictionary is created once, sized by the first collection; later calls only
                // add to it.
                Definitions = Definitions ?? new Dictionary<string, DynamicParameterDefinition>(parameters.Count);
                foreach (string Key in parameters.AllKeys)
                {
                    // The Any check above passes as soon as one key is missing, so keys already
                    // cached must be skipped here or Add would throw on a duplicate.
                    if (Definitions.ContainsKey(Key)) continue;
                    System.Diagnostics.Trace.WriteLine("Loading defintion " + Key, "API trace");
                    // The definition is fetched by the collection key itself.
                    var Definition = AdminApi.GetDynamicParameterDefinition(Key, true);

                    if (Definition == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Defintion is null", "API trace");
                        // A stub definition with just the id keeps every key present in the cache,
                        // so later indexing never misses for keys already loaded.
                        Definition = new DynamicParameterDefinition()
                        {
                            Id = Key
                        };
                    }
                    System.Diagnostics.Trace.WriteLine("Definition code " + Definition.ShortCode, "API trace");
                    // Every key of the collection, found or stubbed, is cached under that exact
                    // key.
                    Definitions.Add(Key, Definition);
                }
            }
        }

        /// <summary>
        /// Builds the value for one parameter id of the collection, or returns null when the id is
        /// neither a key nor resolvable to one, or when its definition's parent is not a key. With
        /// includeChildren set, it recurses into each cached definition whose ParentId equals the
        /// resolved id.
        /// </summary>
        private DynamicParameterValue GetDynamicParameterValue(NameValueCollection parameters, string parameterId, string language, bool includeChildren)
        {
            DynamicParameterValue value = null;

            LoadDefinitions(parameters);
            var AdminApi = this.m_ApiApp.ApiManager.AdminApi;
            // When the id is not a key of the collection, it is passed as the second argument of
            // the three-argument lookup. A definition found that way supplies the real key used
            // below.
            if (parameters[parameterId] == null)
            {
                var def = AdminApi.GetDynamicParameterDefinition(null, parameterId, true);
                if (def != null)
                {
                    parameterId = def.Id;
                    // The guard prevents a duplicate Add when the resolved id was already cached.
                    if (!Definitions.ContainsKey(parameterId))
                    {
                        Definitions.Add(parameterId, def);
                    }
                }
            }

            // Only ids present in the collection produce a value; otherwise null is returned.
            if (parameters[parameterId] != null)
            {
                var aaccess = this.m_ApiApp.AdminAccess;
                // Every key of the contact's values has been loaded into the cache above.
                var definition = Definitions[parameterId];
                // A NameValueCollection key holding several values returns them joined by commas.
                var rawvalue = (parameters[parameterId] ?? "").ToString();
                if (definition == null)
                {
                    System.Diagnostics.Trace.WriteLine("Definition is not found", "API trace");
                    value = new DynamicParameterValue()
                    {
                        ParameterId = parameterId,
                        ParameterRawValue = rawvalue,
                        ParameterValue = rawvalue
                    };
                }
                else if ((string.IsNullOrWhiteSpace(definition.ParentId)) || (parameters.AllKeys.Contains(definition.ParentId)))
                {
                    // This branch is reached only when the definition has no parent or its parent
                    // is also a key of the collection. Otherwise value stays null, so parameters
                    // whose parent is absent yield null.
                    if (definition.Type == DynamicParameterType.SubstitutedText)
                    {
                        // For substituted text, the display value is the result of CheckPath for
                        // the raw text and language.
                        rawvalue = aaccess.CheckPath(rawvalue, language);
                    }
                    else if (definition.Type == DynamicParameterType.PlanningStatus)
                    {
                        // A planning status is reduced to a flag checked against the current local
                        // time. For example, raw value "X" whose planning is closed now gives
                        // ParameterValue "0" while ParameterRawValue stays "X".
                        if (aaccess.IsPlanningClosed(rawvalue, DateTime.Now))
                        {
                            rawvalue = "0";
                        }
                        else
                        {
                            rawvalue = "1";
                        }
                    }
                    // The raw value is re-read from the collection, so it keeps the unconverted
                    // text, while ParameterValue carries the converted one.
                    value = new DynamicParameterValue()
                    {
                        ParameterId = parameterId,
                        ParameterCode = definition.ShortCode ?? "",
                        ParameterName = definition.Name,
                        ParameterType = definition.Type,
                        ParameterRawValue = (parameters[parameterId] ?? "").ToString(),
                        ParameterValue = rawvalue
                    };

                    if (includeChildren)
                    {
                        List<DynamicParameterValue> children = new List<DynamicParameterValue>(10);

                        // The selector yields the key of every cached definition whose parent is
                        // this id, and null for the rest; the nulls are skipped below.
                        foreach (string childId in Definitions.Select(
                            D =>
                            {
                                if (D.Value.ParentId == parameterId)
                                {
                                    return D.Key;
                                }
                                return null;
                            }))
                        {
                            if (childId != null)
                            {
                                children.Add(GetDynamicParameterValue(parameters, childId, language, true));
                            }
                        }
                        // ParameterDetails is left unset rather than empty when no child was
                        // found.
                        if (children.Count > 0)
                        {
                            value.ParameterDetails = children;
                        }
                    }


                }
            }

            return value;
        }

        /// <summary>
        /// Gets the value of a given contact custom parameter
        /// </summary>
        /// <param name="contactId">Contact id</param>
        /// <param name="parentId">Parameter id</param>
        /// <param name="includeChildren">Include subparameters to hierarchies</param>
        /// <returns><see cref="DynamicParameterValue"/></returns>
        public DynamicParameterValue GetContactDynamicParameter(string contactId, string parentId, bool includeChildren)
        {
            // Two fields are requested in order, so context[0] is the parameter collection and
            // context[1] the language.
            dynamic[] context = m_ApiApp.Dispatcher.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contactId, new string[] { "@@DynamicParameters", "@@Language" });

            // Check if contact is available
            if (context == null)
            {
                RealtimeContacts.TraceEvent(TraceEventType.Warning, Events.KeyNotFound, "Contact {0} not found", contactId);
                return null;
            }

            NameValueCollection DParams = context[0] as NameValueCollection;
            // Only the text before the first space is kept, so "fr extra" gives "fr". A null
            // language field gives a null Language.
            string Language = context[1]?.ToString().Split(' ')[0];
            // A contact without a parameter collection yields null.
            if (DParams == null)
            {
                return null;
            }
            // Here parentId names the parameter itself, not a parent; its children are included
            // only on request.
            var result = GetDynamicParameterValue(DParams, parentId, Language, includeChildren);

            // Trace
            RealtimeContacts.TraceData(TraceEventType.Information, Events.DataRetrieved, contactId, result);

            // Return
            return result;
        }

        /// <summary>
        /// Lists all custom parameters of a given contact
        /// </summary>
        /// <param name="contactId">Contact id</param>
        /// <returns><see cref="DynamicParameterValue"/></returns>
        public IEnumerable<DynamicParameterValue> ListContactDynamicParameters(string contactId)
        {
			// The contact is fetched the same way as in GetContactDynamicParameter.
			var context = m_ApiApp.Dispatcher.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contactId, new string[] {"@@DynamicParameters", "@@Language"});

			if (context == null)
			{
				RealtimeContacts.TraceEvent(TraceEventType.Warning, Events.KeyNotFound, "Contact {0} not found", contactId);
				return null;
			}

			var dynamicParameters = context[0] as NameValueCollection;
			var language = context[1]?.ToString().Split(' ')[0];

			if (dynamicParameters == null)
            {
                return null;
            }

			// The result holds one entry per key, in AllKeys order, without children.
			List<DynamicParameterValue> result = new List<DynamicParameterValue>(dynamicParameters.Count);

			foreach (string paramId in dynamicParameters.AllKeys)
			{
				// Each id is already a key, so the alias lookup inside the getter is skipped.
				result.Add(GetDynamicParameterValue(dynamicParameters, paramId, language, false));
			}

            RealtimeContacts.TraceData(TraceEventType.Information, Events.DataRetrieved, contactId, result);
            return result;
        }

        /// <summary>
        /// Internal call to list contact custom parameters
        /// </summary>
        public IEnumerable<DynamicParameterValue> ListContactDynamicParameters(NameValueCollection DParams, string Language)
        {
            // This overload takes the collection and language directly instead of fetching them by
            // contact id.
            System.Collections.Generic.List<DynamicParameterValue> result;

            if (DParams == null)
            {
                return null;
            }
            else
            {
                result = new List<DynamicParameterValue>(DParams.Count);

                foreach (string paramId in DParams.AllKeys)
                {
                    result.Add(GetDynamicParameterValue(DParams, paramId, Language, false));
                }
            }

            // Input pairs and result pairs are traced inside a try with an empty catch, so any
            // trace failure is swallowed and the result is still returned.
            try
            {
                List<string> res0 = new List<string>();
                foreach (string paramId in DParams.Keys) res0.Add(paramId + "=" + DParams[paramId]);
                List<string> res1 = new List<string>();
                // A null entry in result throws here, which skips the trace through the catch.
                foreach (var v in result) res1.Add(v.ParameterName + "=" + v.ParameterRawValue);
                RealtimeContacts.TraceData(TraceEventType.Information, Events.DataRetrieved, string.Join(",", res0), string.Join(",", res1));
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Lists parameters for a given contact custome parameter id and all descendants
        /// </summary>
        /// <param name="contactId">Contact id</param>
        /// <param name="parentId">Parameter id</param>
        /// <param name="includeChildren">Include subparameters when parent is a group of choice parameter</param>
        /// <returns><see cref="DynamicParameterValue"/></returns>
        public IEnumerable<DynamicParameterValue> ListContactDynamicParameters(string contactId, string parentId, bool includeChildren)
        {
			// The contact is fetched, then the children of parentId are listed instead of the
			// parameter itself.
			var context = m_ApiApp.Dispatcher.GetItemData(ZalriRex.Dispatcher.DispatcherItemTypes.Contact, contactId, new string[] { "@@DynamicParameters", "@@Language" });

			if (context == null)
			{
				RealtimeContacts.TraceEvent(TraceEventType.Warning, Events.KeyNotFound, "Contact {0} not found", contactId);
				return null;
			}

			var dynamicParameters = context[0] as NameValueCollection;
			var language = context[1]?.ToString().Split(' ')[0];

			if (dynamicParameters == null)
			{
				return null;
			}

			List<DynamicParameterValue> result = new List<DynamicParameterValue>(dynamicParameters.Count);

			// The cache must be loaded before the child scan below, which reads only cached
			// definitions.
			LoadDefinitions(dynamicParameters);
            var AdminApi = this.m_ApiApp.ApiManager.AdminApi;
            // As in the getter, a parentId that is not a key is resolved through the admin API to
            // its real id.
            if (dynamicParameters[parentId] == null)
            {
                var def = AdminApi.GetDynamicParameterDefinition(null, parentId, true);
                if (def != null)
                {
                    parentId = def.Id;
                    if (!Definitions.ContainsKey(parentId))
                    {
                        Definitions.Add(parentId, def);
                    }
                }
            }

            // Get list of child definitions, in other words where ParentId matches parameterIf
            foreach (string paramId in Definitions
                .Where(D => D.Value.ParentId == parentId && D.Key != null)
                .Select(D => D.Key))
			{
				// Children come from the whole cache, which may hold definitions seen for other
				// contacts. A child whose key this contact lacks adds a null entry.
				result.Add(GetDynamicParameterValue(dynamicParameters, paramId, language, includeChildren));
			}

            // Trace
            RealtimeContacts.TraceData(TraceEventType.Information, Events.DataRetrieved, contactId, result);

			// The list is empty when no cached definition names parentId as its parent.
			return result;
		}

		/// <summary>
		/// Internal call to list contact custom parameters
		/// </summary>
		public IEnumerable<DynamicParameterValue> ListContactDynamicParameters(NameValueCollection DParams, string Language, string parentId, bool includeChildren)
        {
            // This overload repeats the child listing for a collection and language passed in
            // directly.
            System.Collections.Generic.List<DynamicParameterValue> result;

            if (DParams == null)
            {
                return null;
            }
            else
            {
                result = new List<DynamicParameterValue>(DParams.Count);

                // The cache is loaded first so that the parent resolution and child scan see this
                // collection's keys.
                LoadDefinitions(DParams);
                var AdminApi = this.m_ApiApp.ApiManager.AdminApi;
                // A parentId that is not a key is resolved to its real id, and its definition is
                // cached.
                if (DParams[parentId] == null)
                {
                    var def = AdminApi.GetDynamicParameterDefinition(null, parentId, true);
                    if (def != null)
                    {
                        parentId = def.Id;
                        if (!Definitions.ContainsKey(parentId))
                        {
                            Definitions.Add(parentId, def);
                        }
                    }
                }

                // Get list of child definitions, in other words where ParentId matches parameterIf
                foreach (string paramId in Definitions
                    .Where(D => D.Value.ParentId == parentId && D.Key != null)
                    .Select(D => D.Key))
                {
                    // Each child is built recursively, with includeChildren passed down through
                    // the hierarchy.
                    result.Add(GetDynamicParameterValue(DParams, paramId, Language, includeChildren));
                }
            }

            // Tracing again pairs each input key with its value and each result name with its raw
            // value, and any exception is swallowed.
            try
            {
                List<string> res0 = new List<string>();
                foreach (string paramId in DParams.Keys) res0.Add(paramId + "=" + DParams[paramId]);
                List<string> res1 = new List<string>();
                foreach (var v in result) res1.Add(v.ParameterName + "=" + v.ParameterRawValue);
                RealtimeContacts.TraceData(TraceEventType.Information, Events.DataRetrieved, string.Join(",", res0), string.Join(",", res1));
            }
            catch
            {
            }

            // The result may be empty, and it may hold null entries for children missing from the
            // collection.
            return result;
        }


    }
}
