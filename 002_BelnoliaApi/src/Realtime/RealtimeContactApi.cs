/*
 * Turns a contact's values in the dispatcher into typed models and writes changes back. The read
 * methods request a fixed list of item names in one GetItemData call, pick each value by its
 * name's ToIndex, parse the space-separated skill and language entries, and build Contact or
 * ContactIvr objects. The update methods put only the properties that the incoming data reports as
 * modified into name/value pairs, push them, and then call the matching read method so the caller
 * gets the stored state. Other methods read and write free metadata keys, trigger qualification,
 * and look up the contact's activity in AdminAccess to report its planning and opening hours.
 * Every call goes through the one ApiApplication reference set in the constructor.
 */
using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;
using Belnolia.Api.Realtime.Models;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belnolia.Api.Realtime
{
    /// <summary>
    /// Implementation of the <see cref="IRealtimeContactApi"/> interface, using the <see cref="DispatcherClient"/> and the <see cref="AdminAccess"/> to retreive and modify contact values
    /// </summary>
    public class RealtimeContactApi : IRealtimeContactApi
    {
        /// <summary>
        /// The reference to the API to encapsulate
        /// </summary>
        protected ApiApplication m_ApiApp;

        /// <inheritdoc/>
        public RealtimeContactApi(ApiApplication apiApplication)
        {
            // The stored application supplies both the Dispatcher and the AdminAccess used by
            // every method, so nothing here works until this reference is set.
            m_ApiApp = apiApplication;
        }


        /// <inheritdoc/>
        public Contact GetContact(string contactId)
        {
            // Every member of LegacyAtAtNaming is requested in enumeration order. Values are later
            // picked out with ToIndex, so the code relies on ToIndex matching each name's position
            // in this array.
            List<string> itemIds = new List<string>();
            foreach (LegacyAtAtNaming val in Enum.GetValues(typeof(LegacyAtAtNaming)))
            {
                itemIds.Add(val.ToName());
            }
            // A null reply means the dispatcher returned nothing for this contact, and the method
            // then returns null instead of an empty Contact.
            object[] contactValues = m_ApiApp.Dispatcher.GetItemData(DispatcherItemTypes.Call, contactId, itemIds.ToArray());

            if (contactValues == null)
                return null;

            // `as string` yields null when the value is missing or is not a string, and the block
            // below then leaves the skill list empty.
            var rawSkills = contactValues[LegacyAtAtNaming.Skills.ToIndex()] as string;
            var skills = new List<SkillOrLanguage>();
            if (rawSkills != null)
            {
                // The raw value is a flat list of tokens read three at a time: id, initial level,
                // and final level, where the final level may carry a decrease duration in
                // parentheses. Example: "sales 5 3(10) support 2 2" gives sales 5→3 over 10 and
                // support 2→2 with duration 0.
                string[] skillparts = rawSkills.Split(' ');
                // A single token cannot form a triple, so a value with no space is ignored.
                if (skillparts.Length > 1)
                {
                    // Each step advances three tokens. If the token count is not a multiple of
                    // three, the last group reaches past the array end, throws, and is dropped by
                    // the empty catch.
                    for (int i = 0; i < skillparts.Length; i += 3)
                    {
                        try
                        {
                            // A group whose first token is empty, as a leading space produces,
                            // adds no entry.
                            if (!string.IsNullOrEmpty(skillparts[i]))
                            {
                                if (skillparts[i + 2].Contains("("))
                                {
                                    // Splitting "3(10)" on both parentheses and dropping empty
                                    // pieces gives ["3","10"], so levels[0] is the final level and
                                    // levels[1] is the decrease duration.
                                    string[] levels = skillparts[i + 2].Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                                    skills.Add(new SkillOrLanguage()
                                    {
                                        Id = skillparts[i],
                                        InitialLevel = float.Parse(skillparts[i + 1]),
                                        FinalLevel = float.Parse(levels[0]),
                                        DecreaseDuration = float.Parse(levels[1])
                                    });
                                }
                                else
                                {
                                    // Without parentheses the third token is the final level, and
                                    // the duration is stored as 0 rather than left unset.
                                    skills.Add(new SkillOrLanguage()
                                    {
                                        Id = skillparts[i],
                                        InitialLevel = float.Parse(skillparts[i + 1]),
                                        FinalLevel = float.Parse(skillparts[i + 2]),
                                        DecreaseDuration = 0
                                    });
                                }
                            }
                        }
                        catch { }
                    }
                }

            }


            // Languages are stored in the same triple format as skills and are parsed the same
            // way.
            var rawLanguages = contactValues[LegacyAtAtNaming.Language.ToIndex()] as string;
            var languages = new List<SkillOrLanguage>();
            if (rawLanguages != null)
            {
                string[] languageparts = rawLanguages.Split(' ');
                if (languageparts.Length > 1)
                {
                    for (int i = 0; i < languageparts.Length; i += 3)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(languageparts[i]))
                            {
                                if (languageparts[i + 2].Contains("("))
                                {
                                    string[] levels = languageparts[i + 2].Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                                    languages.Add(new SkillOrLanguage()
                                    {
                                        Id = languageparts[i],
                                        InitialLevel = float.Parse(languageparts[i + 1]),
                                        FinalLevel = float.Parse(levels[0]),
                                        DecreaseDuration = float.Parse(levels[1])
                                    });
                                }
                                else
                                {
                                    languages.Add(new SkillOrLanguage()
                                    {
                                        Id = languageparts[i],
                                        InitialLevel = float.Parse(languageparts[i + 1]),
                                        FinalLevel = float.Parse(languageparts[i + 2]),
                                        DecreaseDuration = 0
                                    });
                                }
                            }
                        }
                        catch { }
                    }
                }
            }


            // Language holds the raw language string as received, while Languages holds the parsed
            // entries built from that same value.
            return new Contact()
            {
                ContactId = contactId,
                Language = contactValues[LegacyAtAtNaming.Language.ToIndex()] as string,
                Skills = skills.ToArray(),
                Languages = languages.ToArray()
            };
        }


        /// <inheritdoc/>
        public Contact UpdateContact(string contactId, ContactData data)
        {
            // Only properties named in GetModifiedProperties are written. A field the caller did
            // not touch keeps its stored value even if the data object holds a default for it.
            IEnumerable<string> modified = data.GetModifiedProperties();
            var prop = new Dictionary<string, string>();
            if (modified.Contains("Skills"))
            {
                var skills = new List<string>();
                foreach (var skill in data.Skills)
                {
                    // Each entry is formatted as "id initial final" with "(duration)" appended
                    // when a duration is set. The result is the triple format GetContact parses,
                    // e.g. Id "sales", 5, 3, duration 10 gives "sales 5 3(10)". Both string.Format
                    // and float.Parse use the current culture.
                    skills.Add(string.Format("{0} {1} {2}{3}", skill.Id, skill.InitialLevel, skill.FinalLevel, skill.DecreaseDuration.HasValue ? "(" + skill.DecreaseDuration.ToString() + ")" : string.Empty));
                }
                // The entries are joined with single spaces, so an empty Skills list writes an
                // empty string and clears the stored skills.
                prop.Add(LegacyAtAtNaming.Skills.ToName(), string.Join(" ", skills));
            }
            if (modified.Contains("Languages"))
            {
                var languages = new List<string>();
                foreach (var language in data.Languages)
                {
                    languages.Add(string.Format("{0} {1} {2}{3}", language.Id, language.InitialLevel, language.FinalLevel, language.DecreaseDuration.HasValue ? "(" + language.DecreaseDuration.ToString() + ")" : string.Empty));
                }
                prop.Add(LegacyAtAtNaming.Language.ToName(), string.Join(" ", languages));
            }

            // Dictionary Keys and Values enumerate in matching order, so the two arrays stay
            // paired name to value. SetItemData is still called when nothing was modified and the
            // dictionary is empty.
            if (!m_ApiApp.Dispatcher.SetItemData(DispatcherItemTypes.Call, contactId, prop.Keys.ToArray(), prop.Values.ToArray()))
                return null;

            // After a successful write the contact is read back, so the result shows the stored
            // values, including any entry that did not parse.
            return GetContact(contactId);
        }

        /// <inheritdoc/>
        public ContactIvr GetContactIvr(string contactId)
        {
            // CRIVR names come first and x-cr names are appended after them. Both sets are read
            // with ToIndex, so the code relies on those indexes matching this combined order.
            List<string> itemIds = new List<string>();
            foreach (LegacyCRIVIRNaming val in Enum.GetValues(typeof(LegacyCRIVIRNaming)))
            {
                itemIds.Add(val.ToName());
            }
            foreach (LegacyXCRNaming val in Enum.GetValues(typeof(LegacyXCRNaming)))
            {
                itemIds.Add(val.ToName());
            }
            object[] contactValues = m_ApiApp.Dispatcher.GetItemData(DispatcherItemTypes.Call, contactId, itemIds.ToArray());

            if (contactValues == null)
                return null;

            // Failed TryParse calls leave value, waitDuration and profit at 0, so a missing field
            // and an explicit zero look the same to the caller.
            int.TryParse(contactValues[LegacyCRIVIRNaming.CRIVRpositive.ToIndex()] as string, out int value);
            float.TryParse(contactValues[LegacyCRIVIRNaming.CRIVRwait.ToIndex()] as string, out float waitDuration);
            float.TryParse(contactValues[LegacyCRIVIRNaming.CRIVRprof.ToIndex()] as string, out float profit);
            // State stays Unkown only when the stored value is not an integer. Any integer that
            // parses is cast to IvrState, whether or not it names a member.
            var ivrState = IvrState.Unkown;
            if (int.TryParse(contactValues[LegacyCRIVIRNaming.CRIVRstate.ToIndex()] as string, out int tmpIvrState))
                ivrState = (IvrState)tmpIvrState;

            // The skill and language blocks below repeat the triple parsing from GetContact on the
            // CRIVR fields.
            var rawSkills = contactValues[LegacyCRIVIRNaming.CRIVRskills.ToIndex()] as string;
            var skills = new List<SkillOrLanguage>();
            if (rawSkills != null)
            {
                string[] skillparts = rawSkills.Split(' ');
                if (skillparts.Length > 1)
                {
                    for (int i = 0; i < skillparts.Length; i += 3)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(skillparts[i]))
                            {
                                if (skillparts[i + 2].Contains("("))
                                {
                                    string[] levels = skillparts[i + 2].Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                                    skills.Add(new SkillOrLanguage()
                                    {
                                        Id = skillparts[i],
                                        InitialLevel = float.Parse(skillparts[i + 1]),
                                        FinalLevel = float.Parse(levels[0]),
                                        DecreaseDuration = float.Parse(levels[1])
                                    });
                                }
                                else
                                {
                                    skills.Add(new SkillOrLanguage()
                                    {
                                        Id = skillparts[i],
                                        InitialLevel = float.Parse(skillparts[i + 1]),
                                        FinalLevel = float.Parse(skillparts[i + 2]),
                                        DecreaseDuration = 0
                                    });
                                }
                            }
                        }
                        catch { }
                    }
                }

            }

            var rawLanguages = contactValues[LegacyCRIVIRNaming.CRIVRlan.ToIndex()] as string;
            var languages = new List<SkillOrLanguage>();
            if (rawLanguages != null)
            {
                string[] languageparts = rawLanguages.Split(' ');
                if (languageparts.Length > 1)
                {
                    for (int i = 0; i < languageparts.Length; i += 3)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(languageparts[i]))
                            {
                                if (languageparts[i + 2].Contains("("))
                                {
                                    string[] levels = languageparts[i + 2].Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                                    languages.Add(new SkillOrLanguage()
                                    {
                                        Id = languageparts[i],
                                        InitialLevel = float.Parse(languageparts[i + 1]),
                                        FinalLevel = float.Parse(levels[0]),
                                        DecreaseDuration = float.Parse(levels[1])
                                    });
                                }
                                else
                                {
                                    languages.Add(new SkillOrLanguage()
                                    {
                                        Id = languageparts[i],
                                        InitialLevel = float.Parse(languageparts[i + 1]),
                                        FinalLevel = float.Parse(languageparts[i + 2]),
                                        DecreaseDuration = 0
                                    });
                                }
                            }
                        }
                        catch { }
                    }
                }
            }

            IVRCallbackSettings callback = null;
            // A Callback object is built as soon as any one of the four callback fields is
            // present. The others stay null, so a partial callback can be returned.
            if (contactValues[LegacyCRIVIRNaming.CRIVRcallbackNr.ToIndex()] as string != null
                || contactValues[LegacyCRIVIRNaming.CRIVRcallbackDate.ToIndex()] as string != null
                || contactValues[LegacyCRIVIRNaming.CRIVRcallbackTime.ToIndex()] as string != null
                || contactValues[LegacyCRIVIRNaming.CRIVRenqueue.ToIndex()] != null)
            {
                // Only the presence of the enqueue field is checked, so UseEnqueuedCallback is
                // either true or null and never false.
                bool? useEnqueuedCallback = null;
                if (contactValues[LegacyCRIVIRNaming.CRIVRenqueue.ToIndex()] != null)
                {
                    useEnqueuedCallback = true;
                }

                callback = new IVRCallbackSettings()
                {
                    DestinationNumber = contactValues[LegacyCRIVIRNaming.CRIVRcallbackNr.ToIndex()] as string,
                    Date = contactValues[LegacyCRIVIRNaming.CRIVRcallbackDate.ToIndex()] as string,
                    Time = contactValues[LegacyCRIVIRNaming.CRIVRcallbackTime.ToIndex()] as string,
                    UseEnqueuedCallback = useEnqueuedCallback
                };
            }

            PlanningSettings planning = null;
            // Planning settings exist only when the planning field is present. Without it, the
            // closed-action fields are not read even if they are stored.
            if (contactValues[LegacyCRIVIRNaming.CRIVRplanning.ToIndex()] != null)
            {
                planning = new PlanningSettings()
                {
                    Planning = contactValues[LegacyCRIVIRNaming.CRIVRplanning.ToIndex()] as string,
                    ClosedAction = (contactValues[LegacyCRIVIRNaming.CRIVRclosedActionType.ToIndex()] != null)
                        ? (PlanningOverflowAction?)Enum.Parse(typeof(PlanningOverflowAction), contactValues[LegacyCRIVIRNaming.CRIVRclosedActionType.ToIndex()] as string)
                        : null,
                    ActionParameter = contactValues[LegacyCRIVIRNaming.CRIVRclosedActionParam.ToIndex()] as string,
                    RerouteMessage = contactValues[LegacyCRIVIRNaming.CRIVRclosedActionRerouteParam.ToIndex()] as string
                };
            }

            IvrOverflowSettings overflow = null;
            if (contactValues[LegacyCRIVIRNaming.CRIVRoverflow.ToIndex()] != null)
            {
                overflow = new IvrOverflowSettings()
                {
                    ForceOverflow = Boolean.Parse(contactValues[LegacyCRIVIRNaming.CRIVRoverflow.ToIndex()].ToString()),
                    OverflowAction = (contactValues[LegacyCRIVIRNaming.CRIVRoverflowActionType.ToIndex()] != null)
                        ? (PlanningOverflowAction?)Enum.Parse(typeof(PlanningOverflowAction), contactValues[LegacyCRIVIRNaming.CRIVRoverflowActionType.ToIndex()] as string)
                        : null,
                    ActionParameter = contactValues[LegacyCRIVIRNaming.CRIVRoverflowActionParam.ToIndex()] as string,
                    RerouteMessage = contactValues[LegacyCRIVIRNaming.CRIVRoverflowActionRerouteParam.ToIndex()] as string
                };
            }

            return new ContactIvr()
            {
                ContactId = contactId,
                Value = value,
                Queue = contactValues[LegacyCRIVIRNaming.CRIVRqueue.ToIndex()] as string,
                Voicemail = contactValues[LegacyCRIVIRNaming.CRIVRVoicemail.ToIndex()] as string,
                DtmfActivatedOverflow = contactValues[LegacyCRIVIRNaming.CRIVRlqd.ToIndex()] as string,
                Activity = contactValues[LegacyCRIVIRNaming.CRIVRactivity.ToIndex()] as string,
                WaitMusic = contactValues[LegacyCRIVIRNaming.CRIVRmusic.ToIndex()] as string,
                HangupCall = (contactValues[LegacyCRIVIRNaming.CRIVRdrop.ToIndex()] != null) ? true : (bool?)null,
                HangupAllowed = (contactValues[LegacyCRIVIRNaming.CRIVRletdrop.ToIndex()] != null) ? true : (bool?)null,
                Callback = callback,
                CheckPlanning = planning,
                Overflow = overflow,
                Profit = profit,
                WaitDuration = waitDuration,
                State = ivrState,
                Skills = skills.ToArray(),
                Languages = languages.ToArray(),
                Parameters = new IvrParameters()
                {
                    ActivityLanguage = contactValues[LegacyXCRNaming.actlan.ToIndex()] as string,
                    CallId = contactValues[LegacyXCRNaming.cid.ToIndex()] as string,
                    CarrierCode = contactValues[LegacyXCRNaming.prov.ToIndex()] as string,
                    Channel = contactValues[LegacyXCRNaming.mon.ToIndex()] as string,
                    Activity = contactValues[LegacyXCRNaming.act.ToIndex()] as string,
                    Ani = contactValues[LegacyXCRNaming.ani.ToIndex()] as string,
                    Dnis = contactValues[LegacyXCRNaming.dnis.ToIndex()] as string,
                    AccountCode = contactValues[LegacyXCRNaming.acc.ToIndex()] as string,
                    IvrConfig = contactValues[LegacyXCRNaming.ivrcfg.ToIndex()] as string,
                    Language = contactValues[LegacyXCRNaming.lan.ToIndex()] as string,
                    Ivr = contactValues[LegacyXCRNaming.ivr.ToIndex()] as string,
                    PreviousActivity = contactValues[LegacyXCRNaming.prevact.ToIndex()] as string,
                    RelatedContactId = contactValues[LegacyXCRNaming.prevcon.ToIndex()] as string
                }
            };
        }

        /// <inheritdoc/>
        public ContactIvr UpdateContactIvr(string contactId, ContactIvrData data)
        {
            // Each modified property maps to one CRIVR name. The dictionary would throw on a
            // duplicate key, so each name must be added at most once.
            IEnumerable<string> modified = data.GetModifiedProperties();

            var prop = new Dictionary<string, string>();
            if (modified.Contains("Queue"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRqueue.ToName(), data.Queue);
            }
            if (modified.Contains("Voicemail"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRVoicemail.ToName(), data.Voicemail);
            }
            if (modified.Contains("Value"))
            {
                // A cleared Value is written as "0", which GetContactIvr reads back as 0, the same
                // as an unparseable value.
                if (data.Value.HasValue)
                    prop.Add(LegacyCRIVIRNaming.CRIVRpositive.ToName(), data.Value.Value.ToString());
                else
                    prop.Add(LegacyCRIVIRNaming.CRIVRpositive.ToName(), "0");
            }
            if (modified.Contains("LogEntry"))
            {
                // LogEntry is written to CRIVRmenu, a field GetContactIvr never reads back into
                // the result.
                prop.Add(LegacyCRIVIRNaming.CRIVRmenu.ToName(), data.LogEntry);
            }
            if (modified.Contains("DtmfActivatedOverflow"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRlqd.ToName(), data.DtmfActivatedOverflow);
            }
            if (modified.Contains("Activity"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRactivity.ToName(), data.Activity);
            }
            if (modified.Contains("WaitMusic"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRmusic.ToName(), data.WaitMusic);
            }
            if (modified.Contains("HangupCall"))
            {
                // True writes "1" and false or unset writes null. Since reads go by presence, a
                // null here is expected to come back as null, not false.
                if (data.HangupCall.HasValue && data.HangupCall.Value)
                    prop.Add(LegacyCRIVIRNaming.CRIVRdrop.ToName(), "1");
                else
                    prop.Add(LegacyCRIVIRNaming.CRIVRdrop.ToName(), null);
            }
            if (modified.Contains("HangupAllowed"))
            {
                if (data.HangupAllowed.HasValue && data.HangupAllowed.Value)
                    prop.Add(LegacyCRIVIRNaming.CRIVRletdrop.ToName(), "1");
                else
                    prop.Add(LegacyCRIVIRNaming.CRIVRletdrop.ToName(), null);
            }
            if (modified.Contains("Callback.DestinationNumber"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRcallbackNr.ToName(), data.Callback.DestinationNumber);
            }
            if (modified.Contains("Callback.Date"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRcallbackDate.ToName(), data.Callback.Date);
            }
            if (modified.Contains("Callback.Time"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRcallbackTime.ToName(), data.Callback.Time);
            }
            if (modified.Contains("Callback.UseEnqueuedCallback"))
            {
                // The enqueue flag follows the same rule as the hangup flags: "1" for true, null
                // otherwise.
                if (data.Callback.UseEnqueuedCallback.HasValue && data.Callback.UseEnqueuedCallback.Value)
                    prop.Add(LegacyCRIVIRNaming.CRIVRenqueue.ToName(), "1");
                else
                    prop.Add(LegacyCRIVIRNaming.CRIVRenqueue.ToName(), null);
            }
            if (modified.Contains("Profit"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRprof.ToName(), data.Profit.ToString());
            }
            if (modified.Contains("WaitDuration"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRwait.ToName(), data.WaitDuration.ToString());
            }
            if (modified.Contains("State"))
            {
                // Only Completed is written. Every other state is ignored even when State is
                // flagged as modified.
                switch (data.State)
                {
                    case IvrState.Completed:
                        // Update both state and end
                        prop.Add(LegacyCRIVIRNaming.CRIVRend.ToName(), "1");   // Backward compatibility
                        // State is written as its integer value, which GetContactIvr parses back
                        // and casts to IvrState.
                        prop.Add(LegacyCRIVIRNaming.CRIVRstate.ToName(), ((int)IvrState.Completed).ToString());
                        break;
                    default:
                        break;
                }
            }
            if (modified.Contains("Skills"))
            {
                var skills = new List<string>();
                foreach (var skill in data.Skills)
                {
                    // Skills and languages are written in the same triple format that
                    // GetContactIvr parses.
                    skills.Add(string.Format("{0} {1} {2}{3}", skill.Id, skill.InitialLevel, skill.FinalLevel, skill.DecreaseDuration.HasValue ? "(" + skill.DecreaseDuration.ToString() + ")" : string.Empty));
                }
                prop.Add(LegacyCRIVIRNaming.CRIVRskills.ToName(), string.Join(" ", skills));
            }
            if (modified.Contains("Languages"))
            {
                var languages = new List<string>();
                foreach (var language in data.Languages)
                {
                    languages.Add(string.Format("{0} {1} {2}{3}", language.Id, language.InitialLevel, language.FinalLevel, language.DecreaseDuration.HasValue ? "(" + language.DecreaseDuration.ToString() + ")" : string.Empty));
                }
                prop.Add(LegacyCRIVIRNaming.CRIVRlan.ToName(), string.Join(" ", languages));
            }
            if (modified.Contains("CheckPlanning.Planning"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRplanning.ToName(), data.CheckPlanning.Planning);
            }
            if (modified.Contains("CheckPlanning.ClosedAction"))
            {
                // ClosedAction is written as the enum's integer text. It must have a value when
                // flagged as modified, because .Value on an empty nullable throws.
                prop.Add(LegacyCRIVIRNaming.CRIVRclosedActionType.ToName(), ((int)data.CheckPlanning.ClosedAction.Value).ToString());
            }
            if (modified.Contains("CheckPlanning.ActionParameter"))
            {
                // The null-conditional writes null when the parameter is unset.
                prop.Add(LegacyCRIVIRNaming.CRIVRclosedActionParam.ToName(), data.CheckPlanning.ActionParameter?.ToString());
            }
            if (modified.Contains("CheckPlanning.RerouteMessage"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRclosedActionRerouteParam.ToName(), data.CheckPlanning.RerouteMessage?.ToString());
            }
            if (modified.Contains("Overflow.ForceOverflow"))
            {
                // ForceOverflow is written with ToString, and GetContactIvr reads it back with
                // Boolean.Parse.
                prop.Add(LegacyCRIVIRNaming.CRIVRoverflow.ToName(), data.Overflow.ForceOverflow.ToString());
            }
            if (modified.Contains("Overflow.OverflowAction"))
            {
                // OverflowAction has the same precondition as ClosedAction: it needs a value when
                // flagged as modified.
                prop.Add(LegacyCRIVIRNaming.CRIVRoverflowActionType.ToName(), ((int)data.Overflow.OverflowAction.Value).ToString());
            }
            if (modified.Contains("Overflow.ActionParameter"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRoverflowActionParam.ToName(), data.Overflow.ActionParameter?.ToString());
            }
            if (modified.Contains("Overflow.RerouteMessage"))
            {
                prop.Add(LegacyCRIVIRNaming.CRIVRoverflowActionRerouteParam.ToName(), data.Overflow.RerouteMessage?.ToString());
            }

            // Unlike UpdateContact, which calls SetItemData with paired arrays, these pairs are
            // sent through UpdateContactProperties as one dictionary. A false result makes the
            // method return null without re-reading.
            if (!m_ApiApp.Dispatcher.UpdateContactProperties(contactId, prop))
                return null;

            return GetContactIvr(contactId);
        }

        /// <inheritdoc/>
        public IEnumerable<ContactMetadata> GetContactMetadataList(string contactId)
        {
            try
            {
                // ListItemData returns every item on the contact, and a null reply is passed
                // through as null.
                IDispatcherData[] IData = m_ApiApp.Dispatcher.ListItemData(DispatcherItemTypes.Call, contactId);
                if (IData == null)
                    return null;

                var dataList = new Dictionary<string, object>();
                foreach (IDispatcherData data in IData)
                {
                    // Keys starting with "@@", "CRIVR" or "x-cr-" are left out, so only free
                    // metadata keys remain. Setting by indexer means a repeated key keeps its last
                    // value.
                    if (!data.Key.StartsWith("@@") && !data.Key.StartsWith("CRIVR") && !data.Key.StartsWith("x-cr-"))
                        dataList[data.Key] = data.Value;
                }
                // Select is lazy, so the ContactMetadata objects are created when the caller
                // enumerates the result. The source dictionary is already complete at that point.
                return dataList.Select((z) => { return new ContactMetadata() { Key = z.Key, Value = z.Value }; });
            }
            catch { return null; }
        }

        /// <inheritdoc/>
        public ContactMetadata GetContactMetadataItem(string contactId, string key)
        {
            try
            {
                // A missing key and a key stored with a null value both return null, so the caller
                // cannot tell them apart.
                var val = m_ApiApp.Dispatcher.GetItemData(DispatcherItemTypes.Call, contactId, key);
                if (val == null)
                    return null;

                return new ContactMetadata() { Key = key, Value = val };
            }
            catch { return null; }
        }

        /// <inheritdoc/>
        public ContactMetadata UpdateContactMetadataItem(string contactId, string key, object value)
        {
            try
            {
                // A false result from SetItemData and any exception both give null.
                if (!m_ApiApp.Dispatcher.SetItemData(DispatcherItemTypes.Call, contactId, key, value))
                    return null;

                // The returned object repeats the inputs instead of reading the value back from
                // the dispatcher.
                return new ContactMetadata() { Key = key, Value = value };
            }
            catch { return null; }
        }

        /// <inheritdoc/>
        public void QualifyContact(string contactId, ContactQualificationRequest data)
        {
            // The request object is handed to the dispatcher under the "@@SetQualification"
            // trigger. This method has no result and no catch, so failures propagate.
            m_ApiApp.Dispatcher.TriggerItem(DispatcherItemTypes.Call, contactId, "@@SetQualification", data);
        }

        /// <inheritdoc/>
        public OpeninHoursStatus GetOpeningHoursStatus(string contactId, DateTime? currentTime)
        {
            try
            {
                // With no time given, the local current time is used. A given time is treated as
                // UTC whatever its Kind and then converted to local time, so on a server at UTC+2
                // a supplied 08:00 is checked as 10:00.
                DateTime time = DateTime.Now;
                if (currentTime.HasValue)
                    time = DateTime.SpecifyKind(currentTime.Value, DateTimeKind.Utc).ToLocalTime();
                var activityId = m_ApiApp.Dispatcher.GetItemData(DispatcherItemTypes.Call, contactId, "@@ActivityId") as string;
                // CheckPlanning returns an action only when the activity is closed at that time,
                // and a null action is treated as open below.
                ZalriRex.Admin.ClosedAction action = m_ApiApp.AdminAccess.CheckPlanning(activityId, time);

                OpeninHoursStatus ret = new OpeninHoursStatus();

                // The planning summary is filled in only when the activity has a planning. If
                // GetPlanning returns null, reading Description throws and the method returns
                // null.
                var planningId = m_ApiApp.AdminAccess.GetPlanningFromActivity(activityId);
                if (planningId != null)
                {
                    var planning = m_ApiApp.AdminAccess.GetPlanning(planningId);
                    ret.Planning = new Admin.Models.PlanningSummary() { Id = planningId, Description = planning.Description };
                }

                if (action != null)
                {
                    ret.IsOpen = false;
                    ret.Action = new Models.ClosedAction()
                    {
                        Action = (Admin.Models.OverflowAction)action.ActionType,
                        Param = action.Param,
                        RerouteParam = action.RerouteParam,
                        PreprocessorParams = action.PreprocessorParams
                    };
                }
                else
                {
                    ret.IsOpen = true;
                }
                return ret;
            }
            catch { return null; }
        }

        /// <inheritdoc/>
        public PlanningDetails GetPlanningDetails(string contactId)
        {
            try
            {
                var activityId = m_ApiApp.Dispatcher.GetItemData(DispatcherItemTypes.Call, contactId, "@@ActivityId") as string;
                // A contact whose activity has no planning reaches GetPlanning with a null id, and
                // the method returns null either when the plan is null or when that call throws.
                var planningId = m_ApiApp.AdminAccess.GetPlanningFromActivity(activityId);
                ZalriRex.Admin.Planning plan = m_ApiApp.AdminAccess.GetPlanning(planningId);
                if (plan == null)
                    return null;

                PlanningDetails ret = new PlanningDetails();
                ret.Planning = new Admin.Models.PlanningSummary() { Id = planningId, Description = plan.Description };
                ret.TimeSpans = new List<ShortPlanningTimeSpan>();
                // Each time span is reduced to its id, start time and closed flag.
                foreach (ZalriRex.Admin.PlanningTimeSpan ts in plan.PlanningTimeSpans)
                {
                    ret.TimeSpans.Add(new ShortPlanningTimeSpan() { Id = ts.Id, Begin = ts.StartTime, Closed = ts.Closed });
                }

                ret.SpecialDays = new List<ShortPlanningSpecialDay>();
                foreach (ZalriRex.Admin.SpecialDay sd in plan.SpecialDays)
                {
                    // Special days keep their date parts, their open range as OpenBegin and
                    // OpenEnd, and their closed flag.
                    ret.SpecialDays.Add(new ShortPlanningSpecialDay() { Id = sd.Id, Description = sd.Description, Day = sd.Day, Month = sd.Month, Year = sd.Year, OpenBegin = sd.StartRange, OpenEnd = sd.EndRange, Closed = sd.Closed });
                }
                return ret;
            }
            catch { return null; }
        }
    }
}
