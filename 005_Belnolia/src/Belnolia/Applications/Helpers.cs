/*
 * Converts the API's incoming data objects into the admin model objects used by the rest of the
 * application, and adds three small XML helpers. Most entity types have a pair of converters. The
 * creation-data converter copies the fields it handles without a key list. The update-data
 * converter gates most fields on whether their exact, case-sensitive name appears in
 * modifiedProperties. Optional values are unwrapped only when present, and a linked entity becomes
 * a fresh summary holding just its Id and Uri. Nested settings blocks are handed to the settings
 * converters near the end, which return null for null input. The entity converters return an empty
 * object for null input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;

namespace Belnolia.Applications
{
    /// <summary>
    /// Holds only static extension methods and no fields, so no state is carried between calls.
    /// Converters here also call each other as plain static methods, for example when a Team, Agent
    /// or Qualification delegates its settings blocks to ToAddressBookSettings or
    /// ToPostWrapupSettings.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Adapts a value for XML output by turning a boxed bool into the int 1 or 0. For example,
        /// true becomes 1 and false becomes 0. A string, number or any other object is returned as
        /// the same reference, and null stays null.
        /// </summary>
        public static object ToXml(this object obj)
        {
            if (obj == null)
                return null;

            // A bool? that has a value boxes as a plain bool, so it matches here as well. A bool?
            // without a value arrives as null and has already been returned by the check above.
            if (obj is bool)
                return ((bool)obj) ? 1 : 0;

            return obj;
        }



        /// <summary>
        /// Reads an attribute's text without the caller testing for a missing attribute first.
        /// XmlAttributeCollection's string indexer gives null for an absent attribute, so
        /// node.Attributes["x"].SafeValue() yields null instead of throwing a
        /// NullReferenceException.
        /// </summary>
        public static string SafeValue(this XmlAttribute attribute)
        {
            if (attribute == null)
                return null;
            return attribute.Value;
        }

        /// <summary>
        /// Treats a node as empty when the reference is null or the node carries an xsi:nil
        /// attribute. Only the attribute's presence is tested, not its text, so nil="true" and
        /// nil="false" both make this return true.
        /// </summary>
        public static bool IsNull(this XmlNode node)
        {
            if (node == null)
                return true;
            // GetNamedItem matches on local name and namespace URI, so the prefix the document
            // uses for the schema-instance namespace does not matter. A nil attribute in no
            // namespace, or in another one, is not found and the node counts as present. Callers
            // pass element nodes here, because Attributes is null for most other node kinds.
            if (node.Attributes.GetNamedItem("nil", "http://www.w3.org/2001/XMLSchema-instance") != null)
                return true;

            return false;
        }

        /// <summary>
        /// Builds a User from creation data. The eight scalar fields are copied as they are, nulls
        /// included. A null data gives back an empty User rather than null, unlike the settings
        /// converters further down.
        /// </summary>
        public static User ToUser(this UserCreationData data)
        {
            User item = new User();
            if (data != null)
            {
                item.Account = data.Account;
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.ExternalEmployeeId = data.ExternalEmployeeId;
                item.FirstName = data.FirstName;
                item.GroupKey = data.GroupKey;
                item.GuiLanguage = data.GuiLanguage;
                item.LastName = data.LastName;

                // Profile is an optional link. Only when it has a value is a new
                // UserProfileSummary made from its Id and Uri. Otherwise item.Profile keeps
                // whatever a new User starts with.
                if (data.Profile != null && data.Profile.HasValue)
                {
                    item.Profile = new UserProfileSummary()
                    {
                        Id = data.Profile.Value.Id,
                        Uri = data.Profile.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial User for an update by copying a field only when its name is in
        /// modifiedProperties. For example, with ["FirstName","LastName"] only those two are set,
        /// and Account, Description, GroupKey and the others stay at the new User's defaults. A
        /// listed field is copied even when its value is null. Names must match exactly, since
        /// Contains uses the default ordinal string equality, so "firstName" would not select
        /// FirstName. A null modifiedProperties makes Contains throw as soon as data is non-null.
        /// </summary>
        public static User ToUser(this UserData data, IEnumerable<string> modifiedProperties)
        {
            User item = new User();
            if (data != null)
            {
                // Each Contains is a linear scan of the key list, so a list of n keys is walked
                // once per field tested. A lazy sequence passed in is re-enumerated every time.
                if (modifiedProperties.Contains("Account"))
                    item.Account = data.Account;

                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("ExternalEmployeeId"))
                    item.ExternalEmployeeId = data.ExternalEmployeeId;

                if (modifiedProperties.Contains("FirstName"))
                    item.FirstName = data.FirstName;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("GuiLanguage"))
                    item.GuiLanguage = data.GuiLanguage;

                if (modifiedProperties.Contains("LastName"))
                    item.LastName = data.LastName;

                // Profile needs both its key in the list and a present value. A listed Profile
                // whose value is absent leaves item.Profile at its default, the same result as not
                // listing it.
                if (modifiedProperties.Contains("Profile") && data.Profile != null && data.Profile.HasValue)
                {
                    item.Profile = new UserProfileSummary()
                    {
                        Id = data.Profile.Value.Id,
                        Uri = data.Profile.Value.Uri,
                    };
                }
            }
            return item;
        }


        /// <summary>
        /// Builds an Agent from creation data, passing the two settings blocks to the settings
        /// converters below. Those return null for a null block, so item.AddressBookSettings or
        /// item.PostWrapupSettings is null when the matching block is missing from the input.
        /// </summary>
        public static Agent ToAgent(this AgentCreationData data)
        {
            Agent item = new Agent();
            if (data != null)
            {
                item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings);
                item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings);
                item.CallerIdentification = data.CallerIdentification;
                item.SupGroupKey = data.SupGroupKey;

                // data.User is read with no presence test, unlike the optional links elsewhere, so
                // agent creation data is expected to carry a User. Its Id and Uri go into a new
                // UserSummary.
                item.User = new UserSummary()
                {
                    Id = data.User.Id,
                    Uri = data.User.Uri,
                };
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Agent for an update. Settings blocks are converted only when their
        /// parent key is listed. Each one then receives its own sublist of keys for its inner
        /// fields, and CallerIdentification and User follow the usual key test.
        /// </summary>
        public static Agent ToAgent(this AgentData data, IEnumerable<string> modifiedProperties)
        {
            Agent item = new Agent();
            if (data != null)
            {
                // The block's parent key must itself be listed, or nothing in the block is looked
                // at. The inner keys are those starting with "AddressBookSettings." with that
                // prefix cut off. "AddressBookSettings" is 19 characters, so Substring(20) turns
                // "AddressBookSettings.Action" into "Action". A list holding only
                // "AddressBookSettings.Action" without the bare parent key converts nothing here.
                if (modifiedProperties.Contains("AddressBookSettings"))
                    item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings, modifiedProperties.Where(str => str.StartsWith("AddressBookSettings.")).Select(str => str.Substring("AddressBookSettings".Length + 1)));

                // Same scheme with an 18-character prefix, so Substring(19) turns
                // "PostWrapupSettings.WrapupTime" into "WrapupTime". The Where/Select sequence is
                // lazy, so each Contains inside the nested converter re-filters the whole
                // modifiedProperties list. If the block is listed but data.PostWrapupSettings is
                // null, the nested converter returns null and that null is assigned.
                if (modifiedProperties.Contains("PostWrapupSettings"))
                    item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings, modifiedProperties.Where(str => str.StartsWith("PostWrapupSettings.")).Select(str => str.Substring("PostWrapupSettings".Length + 1)));

                if (modifiedProperties.Contains("CallerIdentification"))
                    item.CallerIdentification = data.CallerIdentification;
                
                // The linked user needs its key listed and a present value. When both hold, a
                // fresh UserSummary with only Id and Uri replaces whatever the new Agent holds.
                if (modifiedProperties.Contains("User") && data.User != null && data.User.HasValue)
                {
                    item.User = new UserSummary()
                    {
                        Id = data.User.Value.Id,
                        Uri = data.User.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Copies only Level from agent-skill link data. With null data the returned AgentSkill has
        /// Level at its type's default, and nothing signals that the input was missing.
        /// </summary>
        public static AgentSkill ToAgentSkill(this AgentSkillData data)
        {
            AgentSkill item = new AgentSkill();
            if (data != null)
            {
                item.Level = data.Level;
            }
            return item;
        }

        /// <summary>
        /// Builds a Skill from creation data by copying Description, ExternalData and GroupKey as
        /// they are, nulls included. Null data gives an empty Skill, not null.
        /// </summary>
        public static Skill ToSkill(this SkillCreationData data)
        {
            Skill item = new Skill();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Partial Skill for an update. Each of the three text fields is set only when its exact
        /// name is listed. With an empty key list the result is an empty Skill even when data
        /// carries values.
        /// </summary>
        public static Skill ToSkill(this SkillData data, IEnumerable<string> modifiedProperties)
        {
            Skill item = new Skill();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Copies Level from skill-agent link data, the reverse direction of ToAgentSkill. Null
        /// data yields a SkillAgent with a default Level.
        /// </summary>
        public static SkillAgent ToSkillAgent(this SkillAgentData data)
        {
            SkillAgent item = new SkillAgent();
            if (data != null)
            {
                item.Level = data.Level;
            }
            return item;
        }

        /// <summary>
        /// Copies Level from agent-language link data. A null input still returns a new
        /// AgentLanguage, so callers get an object on every path.
        /// </summary>
        public static AgentLanguage ToAgentLanguage(this AgentLanguageData data)
        {
            AgentLanguage item = new AgentLanguage();
            if (data != null)
            {
                item.Level = data.Level;
            }
            return item;
        }

        /// <summary>
        /// Builds a Language from creation data by copying its three text fields unconditionally.
        /// Null values in data become null fields on the result.
        /// </summary>
        public static Language ToLanguage(this LanguageCreationData data)
        {
            Language item = new Language();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Partial Language for an update. Description, ExternalData and GroupKey are each gated on
        /// their exact name in modifiedProperties. An unlisted field stays at the new Language's
        /// default.
        /// </summary>
        public static Language ToLanguage(this LanguageData data, IEnumerable<string> modifiedProperties)
        {
            Language item = new Language();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Replacement data is handled like creation data: all three text fields are copied with no
        /// key list. A field that is null in the replacement is therefore null in the result,
        /// rather than being left out.
        /// </summary>
        public static Language ToLanguage(this LanguageReplacementData data)
        {
            Language item = new Language();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Copies Level from language-agent link data, mirroring ToAgentLanguage in the other
        /// direction. Null data gives a LanguageAgent with a default Level.
        /// </summary>
        public static LanguageAgent ToLanguageAgent(this LanguageAgentData data)
        {
            LanguageAgent item = new LanguageAgent();
            if (data != null)
            {
                item.Level = data.Level;
            }
            return item;
        }

        /// <summary>
        /// Builds a Pause and derives its pause group from GroupKey instead of taking a group link
        /// from the input. The group Id is the Base64 form of the MD5 hash of the key's bytes, so
        /// equal keys give equal Ids on the same machine, and the key text itself becomes the
        /// group's Description. uriBuilder is used only when GroupKey is non-empty, and must be
        /// non-null then.
        /// </summary>
        public static Pause ToPause(this PauseCreationData data, IApiUriBuilder uriBuilder)
        {
            Pause item = new Pause();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;

                // Only null or "" counts as having no group. A key made of spaces is not empty
                // here and is hashed like any other.
                if (!String.IsNullOrEmpty(data.GroupKey))
                {
                    // A new MD5 instance is created per call. Initialize resets its hashing state,
                    // which on a freshly created instance leaves the result unchanged.
                    System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                    md5.Initialize();
                    // MD5 produces 16 bytes, and Base64 of 16 bytes is always 24 characters ending
                    // in "==". The bytes come from Encoding.Default, whose code page depends on
                    // the runtime and machine. A key with non-ASCII characters can therefore hash
                    // to a different Id under a different Encoding.Default, while plain ASCII keys
                    // encode the same under ASCII-compatible encodings.
                    var hash = Convert.ToBase64String(md5.ComputeHash(Encoding.Default.GetBytes(data.GroupKey)));
                    // Both the Id and the URI are built from the 24-character hash, not from the
                    // raw GroupKey. BuildPauseGroupUri therefore receives the Base64 string, which
                    // may contain '+' or '/'.
                    item.Group = new PauseGroupSummary()
                    {
                        Id = hash,
                        Uri = uriBuilder.BuildPauseGroupUri(hash),
                        Description = data.GroupKey
                    };
                }
                else
                {
                    // Empty keys set Group to null explicitly, so the result states there is no
                    // group rather than relying on a default.
                    item.Group = null;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Pause for an update. Description, ExternalData and GroupKey follow the
        /// key list. The group, however, is derived from data.GroupKey on every non-null call,
        /// whether or not "GroupKey" is listed. uriBuilder must be non-null whenever data.GroupKey
        /// is non-empty.
        /// </summary>
        public static Pause ToPause(this PauseData data, IEnumerable<string> modifiedProperties, IApiUriBuilder uriBuilder)
        {
            Pause item = new Pause();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                // This test reads data.GroupKey directly. With keys ["Description"] and GroupKey
                // "A", item.GroupKey stays unset while item.Group still gets the hash of "A" as Id
                // and "A" as Description. An empty or null GroupKey sets Group to null.
                if (!String.IsNullOrEmpty(data.GroupKey))
                {
                    System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                    md5.Initialize();
                    // Same derivation as in the creation converter, so a pause created with a key
                    // and one updated with the same key name the same group Id.
                    var hash = Convert.ToBase64String(md5.ComputeHash(Encoding.Default.GetBytes(data.GroupKey)));
                    item.Group = new PauseGroupSummary()
                    {
                        Id = hash,
                        Uri = uriBuilder.BuildPauseGroupUri(hash),
                        Description = data.GroupKey
                    };
                }
                else
                {
                    item.Group = null;
                }
            }
            return item;
        }

        /// <summary>
        /// Copies Level from agent-team link data. Null data yields an AgentTeam whose Level is its
        /// type's default.
        /// </summary>
        public static AgentTeam ToAgentTeam(this AgentTeamData data)
        {
            AgentTeam item = new AgentTeam();
            if (data != null)
            {
                item.Level = data.Level;
            }
            return item;
        }

        /// <summary>
        /// Builds a Team from creation data: three text fields, two settings blocks through the
        /// settings converters, and optional cost and links. Each link becomes a new summary with
        /// only Id and Uri.
        /// </summary>
        public static Team ToTeam(this TeamCreationData data)
        {
            Team item = new Team();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
                item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings);
                item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings);
                // Cost is written as the bare value only when present. Otherwise item.Cost keeps
                // the new Team's default.
                if (data.Cost != null && data.Cost.HasValue)
                {
                    item.Cost = data.Cost.Value;
                }
                // Each optional link below follows one pattern: build a summary from Value.Id and
                // Value.Uri only if HasValue, else leave the property as the new Team has it.
                if (data.OwnerUser != null && data.OwnerUser.HasValue)
                {
                    item.OwnerUser = new UserSummary()
                    {
                        Id = data.OwnerUser.Value.Id,
                        Uri = data.OwnerUser.Value.Uri,
                    };
                }
                if (data.PauseGroup != null && data.PauseGroup.HasValue)
                {
                    item.PauseGroup = new PauseGroupSummary()
                    {
                        Id = data.PauseGroup.Value.Id,
                        Uri = data.PauseGroup.Value.Uri,
                    };
                }
                if (data.SecurityContext != null && data.SecurityContext.HasValue)
                {
                    item.SecurityContext = new SecurityContextSummary()
                    {
                        Id = data.SecurityContext.Value.Id,
                        Uri = data.SecurityContext.Value.Uri,
                    };
                }
                if (data.SimpleCampaign != null && data.SimpleCampaign.HasValue)
                {
                    item.SimpleCampaign = new CampaignSummary()
                    {
                        Id = data.SimpleCampaign.Value.Id,
                        Uri = data.SimpleCampaign.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Team for an update. Text fields follow the key list. Settings blocks
        /// are converted with their own stripped key sublists, and cost and links need both a
        /// listed key and a present value.
        /// </summary>
        public static Team ToTeam(this TeamData data, IEnumerable<string> modifiedProperties)
        {
            Team item = new Team();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                // When "AddressBookSettings" is listed, the nested converter runs with only the
                // keys that start with "AddressBookSettings.". If none do, it gets an empty
                // sequence and returns a non-null but empty block, assuming
                // data.AddressBookSettings is non-null.
                if (modifiedProperties.Contains("AddressBookSettings"))
                    item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings, modifiedProperties.Where(str => str.StartsWith("AddressBookSettings.")).Select(str => str.Substring("AddressBookSettings".Length + 1)));

                // A listed "PostWrapupSettings" with no "PostWrapupSettings.*" keys still replaces
                // item.PostWrapupSettings with a new block whose inner fields are all defaults.
                if (modifiedProperties.Contains("PostWrapupSettings"))
                    item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings, modifiedProperties.Where(str => str.StartsWith("PostWrapupSettings.")).Select(str => str.Substring("PostWrapupSettings".Length + 1)));

                // Two tests in sequence: the key decides whether Cost is considered at all, and
                // the value decides whether anything is written. Listing "Cost" with no value
                // leaves Cost at its default.
                if (modifiedProperties.Contains("Cost"))
                {
                    if (data.Cost != null && data.Cost.HasValue)
                    {
                        item.Cost = data.Cost.Value;
                    }
                }
                // The link blocks from here to the end of the method repeat that two-stage test
                // for OwnerUser, PauseGroup, SecurityContext and SimpleCampaign.
                if (modifiedProperties.Contains("OwnerUser"))
                {
                    if (data.OwnerUser != null && data.OwnerUser.HasValue)
                    {
                        item.OwnerUser = new UserSummary()
                        {
                            Id = data.OwnerUser.Value.Id,
                            Uri = data.OwnerUser.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("PauseGroup"))
                {
                    if (data.PauseGroup != null && data.PauseGroup.HasValue)
                    {
                        item.PauseGroup = new PauseGroupSummary()
                        {
                            Id = data.PauseGroup.Value.Id,
                            Uri = data.PauseGroup.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("SecurityContext"))
                {
                    if (data.SecurityContext != null && data.SecurityContext.HasValue)
                    {
                        item.SecurityContext = new SecurityContextSummary()
                        {
                            Id = data.SecurityContext.Value.Id,
                            Uri = data.SecurityContext.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("SimpleCampaign"))
                {
                    if (data.SimpleCampaign != null && data.SimpleCampaign.HasValue)
                    {
                        item.SimpleCampaign = new CampaignSummary()
                        {
                            Id = data.SimpleCampaign.Value.Id,
                            Uri = data.SimpleCampaign.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Copies Level from team-agent link data, the reverse of ToAgentTeam. Null data returns a
        /// TeamAgent with a default Level.
        /// </summary>
        public static TeamAgent ToTeamAgent(this TeamAgentData data)
        {
            TeamAgent item = new TeamAgent();
            if (data != null)
            {
                item.Level = data.Level;
            }
            return item;
        }

        /// <summary>
        /// Builds a Queue from creation data. Seven text fields and the address-book block are
        /// copied first, then optional links become summaries, and optional scalars are unwrapped
        /// one by one. Null data yields an empty Queue.
        /// </summary>
        public static Queue ToQueue(this QueueCreationData data)
        {
            Queue item = new Queue();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
                item.OverflowParam = data.OverflowParam;
                item.OverflowPreprocessorParams = data.OverflowPreprocessorParams;
                item.ShortCode = data.ShortCode;
                item.WaitResource = data.WaitResource;
                // Queues convert only an address-book block here. Wrap-up time and extendability
                // are plain Queue fields set further down, not a post-wrapup settings block.
                item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings);

                // The five links that follow (SecurityContext, OverflowPrompt, OwnerUser,
                // SimpleCampaign, Workflow) are each built only when present, as summaries holding
                // just Id and Uri.
                if (data.SecurityContext != null && data.SecurityContext.HasValue)
                {
                    item.SecurityContext = new SecurityContextSummary()
                    {
                        Id = data.SecurityContext.Value.Id,
                        Uri = data.SecurityContext.Value.Uri,
                    };
                }
                if (data.OverflowPrompt != null && data.OverflowPrompt.HasValue)
                {
                    item.OverflowPrompt = new PromptSummary()
                    {
                        Id = data.OverflowPrompt.Value.Id,
                        Uri = data.OverflowPrompt.Value.Uri,
                    };
                }
                if (data.OwnerUser != null && data.OwnerUser.HasValue)
                {
                    item.OwnerUser = new UserSummary()
                    {
                        Id = data.OwnerUser.Value.Id,
                        Uri = data.OwnerUser.Value.Uri,
                    };
                }
                if (data.SimpleCampaign != null && data.SimpleCampaign.HasValue)
                {
                    item.SimpleCampaign = new CampaignSummary()
                    {
                        Id = data.SimpleCampaign.Value.Id,
                        Uri = data.SimpleCampaign.Value.Uri,
                    };
                }
                if (data.Workflow != null && data.Workflow.HasValue)
                {
                    item.Workflow = new WorkflowSummary()
                    {
                        Id = data.Workflow.Value.Id,
                        Uri = data.Workflow.Value.Uri,
                    };
                }
                // From here every optional scalar is unwrapped only when it has a value. An absent
                // one leaves the field as the new Queue has it.
                if (data.DistributionMethod != null && data.DistributionMethod.HasValue)
                {
                    item.DistributionMethod = data.DistributionMethod.Value;
                }
                if (data.EWTDefaultServiceTime != null && data.EWTDefaultServiceTime.HasValue)
                {
                    item.EWTDefaultServiceTime = data.EWTDefaultServiceTime.Value;
                }
                if (data.HighPriority != null && data.HighPriority.HasValue)
                {
                    item.HighPriority = data.HighPriority.Value;
                }
                if (data.MaxAllowedEWT != null && data.MaxAllowedEWT.HasValue)
                {
                    item.MaxAllowedEWT = data.MaxAllowedEWT.Value;
                }
                if (data.OverflowAction != null && data.OverflowAction.HasValue)
                {
                    item.OverflowAction = data.OverflowAction.Value;
                }
                if (data.OverflowCondition != null && data.OverflowCondition.HasValue)
                {
                    item.OverflowCondition = data.OverflowCondition.Value;
                }
                if (data.OverflowConditionParam != null && data.OverflowConditionParam.HasValue)
                {
                    item.OverflowConditionParam = data.OverflowConditionParam.Value;
                }
                if (data.ProfitEvaluationActive != null && data.ProfitEvaluationActive.HasValue)
                {
                    item.ProfitEvaluationActive= data.ProfitEvaluationActive.Value;
                }
                // The four coefficient fields and the four time fields further down are copied
                // independently. Any one of the eight may be set while its neighbours stay at
                // defaults.
                if (data.ProfitEvaluationCoef0 != null && data.ProfitEvaluationCoef0.HasValue)
                {
                    item.ProfitEvaluationCoef0 = data.ProfitEvaluationCoef0.Value;
                }
                if (data.ProfitEvaluationCoef1 != null && data.ProfitEvaluationCoef1.HasValue)
                {
                    item.ProfitEvaluationCoef1 = data.ProfitEvaluationCoef1.Value;
                }
                if (data.ProfitEvaluationCoef2 != null && data.ProfitEvaluationCoef2.HasValue)
                {
                    item.ProfitEvaluationCoef2 = data.ProfitEvaluationCoef2.Value;
                }
                if (data.ProfitEvaluationCoef3 != null && data.ProfitEvaluationCoef3.HasValue)
                {
                    item.ProfitEvaluationCoef3 = data.ProfitEvaluationCoef3.Value;
                }
                if (data.ProfitEvaluationTime0 != null && data.ProfitEvaluationTime0.HasValue)
                {
                    item.ProfitEvaluationTime0 = data.ProfitEvaluationTime0.Value;
                }
                if (data.ProfitEvaluationTime1 != null && data.ProfitEvaluationTime1.HasValue)
                {
                    item.ProfitEvaluationTime1 = data.ProfitEvaluationTime1.Value;
                }
                if (data.ProfitEvaluationTime2 != null && data.ProfitEvaluationTime2.HasValue)
                {
                    item.ProfitEvaluationTime2 = data.ProfitEvaluationTime2.Value;
                }
                if (data.ProfitEvaluationTime3 != null && data.ProfitEvaluationTime3.HasValue)
                {
                    item.ProfitEvaluationTime3 = data.ProfitEvaluationTime3.Value;
                }
                if (data.WrapupExtendable != null && data.WrapupExtendable.HasValue)
                {
                    item.WrapupExtendable = data.WrapupExtendable.Value;
                }
                if (data.WrapupTime != null && data.WrapupTime.HasValue)
                {
                    item.WrapupTime = data.WrapupTime.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Queue for an update. The flow is the same as ToQueue on creation data,
        /// except that each field first needs its exact name listed. Only the address-book block is
        /// nested, with its own stripped key list.
        /// </summary>
        public static Queue ToQueue(this QueueData data, IEnumerable<string> modifiedProperties)
        {
            Queue item = new Queue();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("OverflowParam"))
                    item.OverflowParam = data.OverflowParam;

                if (modifiedProperties.Contains("OverflowPreprocessorParams"))
                    item.OverflowPreprocessorParams = data.OverflowPreprocessorParams;

                if (modifiedProperties.Contains("ShortCode"))
                    item.ShortCode = data.ShortCode;

                if (modifiedProperties.Contains("WaitResource"))
                    item.WaitResource = data.WaitResource;

                // Same nested handling as for other entities. With "AddressBookSettings" and
                // "AddressBookSettings.AddressBook" listed, the block gets ["AddressBook"] and
                // only its AddressBook link is converted.
                if (modifiedProperties.Contains("AddressBookSettings"))
                    item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings, modifiedProperties.Where(str => str.StartsWith("AddressBookSettings.")).Select(str => str.Substring("AddressBookSettings".Length + 1)));

                // The link and scalar blocks from here to the end follow one shape: the outer test
                // on the key, then the inner test on the value. Both must pass for the Queue field
                // to change from its default.
                if (modifiedProperties.Contains("SecurityContext"))
                {
                    if (data.SecurityContext != null && data.SecurityContext.HasValue)
                    {
                        item.SecurityContext = new SecurityContextSummary()
                        {
                            Id = data.SecurityContext.Value.Id,
                            Uri = data.SecurityContext.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("OverflowPrompt"))
                {
                    if (data.OverflowPrompt != null && data.OverflowPrompt.HasValue)
                    {
                        item.OverflowPrompt = new PromptSummary()
                        {
                            Id = data.OverflowPrompt.Value.Id,
                            Uri = data.OverflowPrompt.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("OwnerUser"))
                {
                    if (data.OwnerUser != null && data.OwnerUser.HasValue)
                    {
                        item.OwnerUser = new UserSummary()
                        {
                            Id = data.OwnerUser.Value.Id,
                            Uri = data.OwnerUser.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("SimpleCampaign"))
                {
                    if (data.SimpleCampaign != null && data.SimpleCampaign.HasValue)
                    {
                        item.SimpleCampaign = new CampaignSummary()
                        {
                            Id = data.SimpleCampaign.Value.Id,
                            Uri = data.SimpleCampaign.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Workflow"))
                {
                    if (data.Workflow != null && data.Workflow.HasValue)
                    {
                        item.Workflow = new WorkflowSummary()
                        {
                            Id = data.Workflow.Value.Id,
                            Uri = data.Workflow.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("DistributionMethod"))
                {
                    if (data.DistributionMethod != null && data.DistributionMethod.HasValue)
                    {
                        item.DistributionMethod = data.DistributionMethod.Value;
                    }
                }
                if (modifiedProperties.Contains("EWTDefaultServiceTime"))
                {
                    if (data.EWTDefaultServiceTime != null && data.EWTDefaultServiceTime.HasValue)
                    {
                        item.EWTDefaultServiceTime = data.EWTDefaultServiceTime.Value;
                    }
                }
                if (modifiedProperties.Contains("HighPriority"))
                {
                    if (data.HighPriority != null && data.HighPriority.HasValue)
                    {
                        item.HighPriority = data.HighPriority.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxAllowedEWT"))
                {
                    if (data.MaxAllowedEWT != null && data.MaxAllowedEWT.HasValue)
                    {
                        item.MaxAllowedEWT = data.MaxAllowedEWT.Value;
                    }
                }
                if (modifiedProperties.Contains("OverflowAction"))
                {
                    if (data.OverflowAction != null && data.OverflowAction.HasValue)
                    {
                        item.OverflowAction = data.OverflowAction.Value;
                    }
                }
                if (modifiedProperties.Contains("OverflowCondition"))
                {
                    if (data.OverflowCondition != null && data.OverflowCondition.HasValue)
                    {
                        item.OverflowCondition = data.OverflowCondition.Value;
                    }
                }
                if (modifiedProperties.Contains("OverflowConditionParam"))
                {
                    if (data.OverflowConditionParam != null && data.OverflowConditionParam.HasValue)
                    {
                        item.OverflowConditionParam = data.OverflowConditionParam.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationActive"))
                {
                    if (data.ProfitEvaluationActive != null && data.ProfitEvaluationActive.HasValue)
                    {
                        item.ProfitEvaluationActive = data.ProfitEvaluationActive.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationCoef0"))
                {
                    if (data.ProfitEvaluationCoef0 != null && data.ProfitEvaluationCoef0.HasValue)
                    {
                        item.ProfitEvaluationCoef0 = data.ProfitEvaluationCoef0.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationCoef1"))
                {
                    if (data.ProfitEvaluationCoef1 != null && data.ProfitEvaluationCoef1.HasValue)
                    {
                        item.ProfitEvaluationCoef1 = data.ProfitEvaluationCoef1.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationCoef2"))
                {
                    if (data.ProfitEvaluationCoef2 != null && data.ProfitEvaluationCoef2.HasValue)
                    {
                        item.ProfitEvaluationCoef2 = data.ProfitEvaluationCoef2.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationCoef3"))
                {
                    if (data.ProfitEvaluationCoef3 != null && data.ProfitEvaluationCoef3.HasValue)
                    {
                        item.ProfitEvaluationCoef3 = data.ProfitEvaluationCoef3.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationTime0"))
                {
                    if (data.ProfitEvaluationTime0 != null && data.ProfitEvaluationTime0.HasValue)
                    {
                        item.ProfitEvaluationTime0 = data.ProfitEvaluationTime0.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationTime1"))
                {
                    if (data.ProfitEvaluationTime1 != null && data.ProfitEvaluationTime1.HasValue)
                    {
                        item.ProfitEvaluationTime1 = data.ProfitEvaluationTime1.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationTime2"))
                {
                    if (data.ProfitEvaluationTime2 != null && data.ProfitEvaluationTime2.HasValue)
                    {
                        item.ProfitEvaluationTime2 = data.ProfitEvaluationTime2.Value;
                    }
                }
                if (modifiedProperties.Contains("ProfitEvaluationTime3"))
                {
                    if (data.ProfitEvaluationTime3 != null && data.ProfitEvaluationTime3.HasValue)
                    {
                        item.ProfitEvaluationTime3 = data.ProfitEvaluationTime3.Value;
                    }
                }
                if (modifiedProperties.Contains("WrapupExtendable"))
                {
                    if (data.WrapupExtendable != null && data.WrapupExtendable.HasValue)
                    {
                        item.WrapupExtendable = data.WrapupExtendable.Value;
                    }
                }
                if (modifiedProperties.Contains("WrapupTime"))
                {
                    if (data.WrapupTime != null && data.WrapupTime.HasValue)
                    {
                        item.WrapupTime = data.WrapupTime.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Campaign from creation data. Eleven text or configuration fields are copied as
        /// given, then seven optional links become summaries, and six optional scalars are
        /// unwrapped when present. Null data gives an empty Campaign.
        /// </summary>
        public static Campaign ToCampaign(this CampaignCreationData data)
        {
            Campaign item = new Campaign();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
                item.DatabaseName = data.DatabaseName;
                item.ExportFields = data.ExportFields;
                item.QuotasTable = data.QuotasTable;
                item.QuotasTimeRelatedField = data.QuotasTimeRelatedField;
                item.SystemTable = data.SystemTable;
                item.UserTable = data.UserTable;
                item.ImportExportPlugin = data.ImportExportPlugin;
                item.CustomConfig = data.CustomConfig;

                // Each link block builds a new summary type matching the link: WorkflowSummary,
                // AppointmentsContextSummary, GDPRProviderSummary, QualificationSummary,
                // NumberFormatSummary, UserSummary, SecurityContextSummary.
                if (data.Workflow != null && data.Workflow.HasValue)
                {
                    item.Workflow = new WorkflowSummary()
                    {
                        Id = data.Workflow.Value.Id,
                        Uri = data.Workflow.Value.Uri,
                    };
                }
                if (data.AppointmentsContext != null && data.AppointmentsContext.HasValue)
                {
                    item.AppointmentsContext = new AppointmentsContextSummary()
                    {
                        Id = data.AppointmentsContext.Value.Id,
                        Uri = data.AppointmentsContext.Value.Uri,
                    };
                }
                if (data.GDPRProvider != null && data.GDPRProvider.HasValue)
                {
                    item.GDPRProvider = new GDPRProviderSummary()
                    {
                        Id = data.GDPRProvider.Value.Id,
                        Uri = data.GDPRProvider.Value.Uri,
                    };
                }
                if (data.Qualifications != null && data.Qualifications.HasValue)
                {
                    item.Qualifications = new QualificationSummary()
                    {
                        Id = data.Qualifications.Value.Id,
                        Uri = data.Qualifications.Value.Uri,
                    };
                }
                if (data.NumberFormat != null && data.NumberFormat.HasValue)
                {
                    item.NumberFormat = new NumberFormatSummary()
                    {
                        Id = data.NumberFormat.Value.Id,
                        Uri = data.NumberFormat.Value.Uri,
                    };
                }
                if (data.OwnerUser != null && data.OwnerUser.HasValue)
                {
                    item.OwnerUser = new UserSummary()
                    {
                        Id = data.OwnerUser.Value.Id,
                        Uri = data.OwnerUser.Value.Uri,
                    };
                }
                if (data.SecurityContext != null && data.SecurityContext.HasValue)
                {
                    item.SecurityContext = new SecurityContextSummary()
                    {
                        Id = data.SecurityContext.Value.Id,
                        Uri = data.SecurityContext.Value.Uri,
                    };
                }
                // Optional scalars from here on are written only when present. An absent one
                // leaves the Campaign default in place.
                if (data.QuotasTimeRelatedFieldIsNow != null && data.QuotasTimeRelatedFieldIsNow.HasValue)
                {
                    item.QuotasTimeRelatedFieldIsNow = data.QuotasTimeRelatedFieldIsNow.Value;
                }
                if (data.Advanced != null && data.Advanced.HasValue)
                {
                    item.Advanced = data.Advanced.Value;
                }
                if (data.AutomaticRecording != null && data.AutomaticRecording.HasValue)
                {
                    item.AutomaticRecording = data.AutomaticRecording.Value;
                }
                if (data.QuotasGranularity != null && data.QuotasGranularity.HasValue)
                {
                    item.QuotasGranularity = data.QuotasGranularity.Value;
                }
                if (data.QuotasMaximumDelay != null && data.QuotasMaximumDelay.HasValue)
                {
                    item.QuotasMaximumDelay = data.QuotasMaximumDelay.Value;
                }
                if (data.QuotasMinimumDelay != null && data.QuotasMinimumDelay.HasValue)
                {
                    item.QuotasMinimumDelay = data.QuotasMinimumDelay.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Campaign for an update. Plain fields need their name listed. Links and
        /// optional scalars need a present value and their name listed, and the key test comes last
        /// in each condition.
        /// </summary>
        public static Campaign ToCampaign(this CampaignData data, IEnumerable<string> modifiedProperties)
        {
            Campaign item = new Campaign();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("DatabaseName"))
                    item.DatabaseName = data.DatabaseName;

                if (modifiedProperties.Contains("ExportFields"))
                    item.ExportFields = data.ExportFields;

                if (modifiedProperties.Contains("QuotasTable"))
                    item.QuotasTable = data.QuotasTable;

                if (modifiedProperties.Contains("QuotasTimeRelatedField"))
                    item.QuotasTimeRelatedField = data.QuotasTimeRelatedField;

                if (modifiedProperties.Contains("SystemTable"))
                    item.SystemTable = data.SystemTable;

                if (modifiedProperties.Contains("UserTable"))
                    item.UserTable = data.UserTable;

                if (modifiedProperties.Contains("ImportExportPlugin"))
                    item.ImportExportPlugin = data.ImportExportPlugin;

                if (modifiedProperties.Contains("CustomConfig"))
                    item.CustomConfig = data.CustomConfig;

                // Because these tests have no side effects, putting the value checks before the
                // key test gives the same result as the nested form used elsewhere. It only skips
                // the list scan when the value is absent.
                if (data.Workflow != null && data.Workflow.HasValue && modifiedProperties.Contains("Workflow"))
                {
                    item.Workflow = new WorkflowSummary()
                    {
                        Id = data.Workflow.Value.Id,
                        Uri = data.Workflow.Value.Uri,
                    };
                }
                if (data.AppointmentsContext != null && data.AppointmentsContext.HasValue && modifiedProperties.Contains("AppointmentsContext"))
                {
                    item.AppointmentsContext = new AppointmentsContextSummary()
                    {
                        Id = data.AppointmentsContext.Value.Id,
                        Uri = data.AppointmentsContext.Value.Uri,
                    };
                }
                if (data.GDPRProvider != null && data.GDPRProvider.HasValue && modifiedProperties.Contains("GDPRProvider"))
                {
                    item.GDPRProvider = new GDPRProviderSummary()
                    {
                        Id = data.GDPRProvider.Value.Id,
                        Uri = data.GDPRProvider.Value.Uri,
                    };
                }
                if (data.Qualifications != null && data.Qualifications.HasValue && modifiedProperties.Contains("Qualifications"))
                {
                    item.Qualifications = new QualificationSummary()
                    {
                        Id = data.Qualifications.Value.Id,
                        Uri = data.Qualifications.Value.Uri,
                    };
                }
                if (data.NumberFormat != null && data.NumberFormat.HasValue && modifiedProperties.Contains("NumberFormat"))
                {
                    item.NumberFormat = new NumberFormatSummary()
                    {
                        Id = data.NumberFormat.Value.Id,
                        Uri = data.NumberFormat.Value.Uri,
                    };
                }
                if (data.OwnerUser != null && data.OwnerUser.HasValue && modifiedProperties.Contains("OwnerUser"))
                {
                    item.OwnerUser = new UserSummary()
                    {
                        Id = data.OwnerUser.Value.Id,
                        Uri = data.OwnerUser.Value.Uri,
                    };
                }
                if (data.SecurityContext != null && data.SecurityContext.HasValue && modifiedProperties.Contains("SecurityContext"))
                {
                    item.SecurityContext = new SecurityContextSummary()
                    {
                        Id = data.SecurityContext.Value.Id,
                        Uri = data.SecurityContext.Value.Uri,
                    };
                }
                // The remaining scalar blocks use the same combined condition. For example,
                // QuotasGranularity is written only when it has a value and "QuotasGranularity" is
                // listed.
                if (data.QuotasTimeRelatedFieldIsNow != null && data.QuotasTimeRelatedFieldIsNow.HasValue && modifiedProperties.Contains("QuotasTimeRelatedFieldIsNow"))
                {
                    item.QuotasTimeRelatedFieldIsNow = data.QuotasTimeRelatedFieldIsNow.Value;
                }
                if (data.Advanced != null && data.Advanced.HasValue && modifiedProperties.Contains("Advanced"))
                {
                    item.Advanced = data.Advanced.Value;
                }
                if (data.AutomaticRecording != null && data.AutomaticRecording.HasValue && modifiedProperties.Contains("AutomaticRecording"))
                {
                    item.AutomaticRecording = data.AutomaticRecording.Value;
                }
                if (data.QuotasGranularity != null && data.QuotasGranularity.HasValue && modifiedProperties.Contains("QuotasGranularity"))
                {
                    item.QuotasGranularity = data.QuotasGranularity.Value;
                }
                if (data.QuotasMaximumDelay != null && data.QuotasMaximumDelay.HasValue && modifiedProperties.Contains("QuotasMaximumDelay"))
                {
                    item.QuotasMaximumDelay = data.QuotasMaximumDelay.Value;
                }
                if (data.QuotasMinimumDelay != null && data.QuotasMinimumDelay.HasValue && modifiedProperties.Contains("QuotasMinimumDelay"))
                {
                    item.QuotasMinimumDelay = data.QuotasMinimumDelay.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a TeamQueue from creation data. Level is copied on every non-null call, but
        /// MinWaitTime and MaxWaitTime also need their names listed. A caller passing an empty list
        /// therefore gets a TeamQueue with only Level set.
        /// </summary>
        public static TeamQueue ToTeamQueue(this TeamQueueCreationData data, IEnumerable<string> modifiedProperties)
        {
            TeamQueue item = new TeamQueue();

            if (data != null)
            {
                item.Level = data.Level;
                // Two-stage test: a listed "MinWaitTime" with no value leaves MinWaitTime at its
                // default, the same as not listing it.
                if (modifiedProperties.Contains("MinWaitTime"))
                {
                    if (data.MinWaitTime != null && data.MinWaitTime.HasValue)
                    {
                        item.MinWaitTime = data.MinWaitTime.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxWaitTime"))
                {
                    if (data.MaxWaitTime != null && data.MaxWaitTime.HasValue)
                    {
                        item.MaxWaitTime = data.MaxWaitTime.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial TeamQueue for an update. Unlike creation data, Level is optional here
        /// and, like the two wait times, needs both a listed name and a present value.
        /// </summary>
        public static TeamQueue ToTeamQueue(this TeamQueueData data, IEnumerable<string> modifiedProperties)
        {
            TeamQueue item = new TeamQueue();

            if (data != null)
            {
                // With ["Level","MaxWaitTime"] and both values present, Level and MaxWaitTime are
                // set and MinWaitTime keeps its default.
                if (modifiedProperties.Contains("Level"))
                {
                    if (data.Level != null && data.Level.HasValue)
                    {
                        item.Level = data.Level.Value;
                    }
                }
                if (modifiedProperties.Contains("MinWaitTime"))
                {
                    if (data.MinWaitTime != null && data.MinWaitTime.HasValue)
                    {
                        item.MinWaitTime = data.MinWaitTime.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxWaitTime"))
                {
                    if (data.MaxWaitTime != null && data.MaxWaitTime.HasValue)
                    {
                        item.MaxWaitTime = data.MaxWaitTime.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a QueueTeam from creation data, mirroring the TeamQueue creation converter. Level
        /// is copied unconditionally, and each wait time is written only when both listed and
        /// present.
        /// </summary>
        public static QueueTeam ToQueueTeam(this QueueTeamCreationData data, IEnumerable<string> modifiedProperties)
        {
            QueueTeam item = new QueueTeam();

            if (data != null)
            {
                item.Level = data.Level;
                if (modifiedProperties.Contains("MinWaitTime"))
                {
                    if (data.MinWaitTime != null && data.MinWaitTime.HasValue)
                    {
                        item.MinWaitTime = data.MinWaitTime.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxWaitTime"))
                {
                    if (data.MaxWaitTime != null && data.MaxWaitTime.HasValue)
                    {
                        item.MaxWaitTime = data.MaxWaitTime.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Partial QueueTeam for an update. Level, MinWaitTime and MaxWaitTime each need their
        /// exact name listed and a present value before they are written.
        /// </summary>
        public static QueueTeam ToQueueTeam(this QueueTeamData data, IEnumerable<string> modifiedProperties)
        {
            QueueTeam item = new QueueTeam();

            if (data != null)
            {
                if (modifiedProperties.Contains("Level"))
                {
                    if (data.Level != null && data.Level.HasValue)
                    {
                        item.Level = data.Level.Value;
                    }
                }
                if (modifiedProperties.Contains("MinWaitTime"))
                {
                    if (data.MinWaitTime != null && data.MinWaitTime.HasValue)
                    {
                        item.MinWaitTime = data.MinWaitTime.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxWaitTime"))
                {
                    if (data.MaxWaitTime != null && data.MaxWaitTime.HasValue)
                    {
                        item.MaxWaitTime = data.MaxWaitTime.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a CampaignField from creation data. Name, GDPRProperty, SourceName, Type and
        /// Quota are copied as given, and Indexed, Unique, Length and Meaning only when they have
        /// values.
        /// </summary>
        public static CampaignField ToCampaignField(this CampaignFieldCreationData data, IEnumerable<string> modifiedProperties)
        {
            CampaignField item = new CampaignField();
            if (data != null)
            {
                item.Name = data.Name;
                item.GDPRProperty = data.GDPRProperty;
                item.SourceName = data.SourceName;
                item.Type = data.Type;
                item.Quota = data.Quota;
                // The four optional fields are independent. A field with Length present but
                // Indexed absent gets Length copied and Indexed left at its default.
                if (data.Indexed != null && data.Indexed.HasValue)
                {
                    item.Indexed = data.Indexed.Value;
                }
                if (data.Unique != null && data.Unique.HasValue)
                {
                    item.Unique = data.Unique.Value;
                }
                if (data.Length != null && data.Length.HasValue)
                {
                    item.Length = data.Length.Value;
                }
                if (data.Meaning != null && data.Meaning.HasValue)
                {
                    item.Meaning = data.Meaning.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial CampaignField for an update. Only GDPRProperty and Meaning are converted on this
        /// path, so other names in modifiedProperties have no effect here.
        /// </summary>
        public static CampaignField ToCampaignField(this CampaignFieldData data, IEnumerable<string> modifiedProperties)
        {
            CampaignField item = new CampaignField();
            if (data != null)
            {
                // GDPRProperty is copied as is once listed, null included. Meaning additionally
                // needs a present value.
                if (modifiedProperties.Contains("GDPRProperty"))
                    item.GDPRProperty = data.GDPRProperty;

                if (modifiedProperties.Contains("Meaning"))
                {
                    if (data.Meaning != null && data.Meaning.HasValue)
                    {
                        item.Meaning = data.Meaning.Value;
                    }
                }
            }
            return item;
        }


        /// <summary>
        /// Builds an OutboundActivity from creation data. Nine plain fields are copied, the
        /// address-book and post-wrapup blocks go through the settings converters, and then six
        /// optional scalars and eleven optional links are handled.
        /// </summary>
        public static OutboundActivity ToOutboundActivity(this OutboundActivityCreationData data)
        {
            OutboundActivity item = new OutboundActivity();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                item.PreprocessorParams = data.PreprocessorParams;
                item.PostprocessorParams = data.PostprocessorParams;
                item.WaitResource = data.WaitResource;
                item.Script = data.Script;
                item.ScriptParams = data.ScriptParams;
                item.ProviderConfigSettings = data.ProviderConfigSettings;
                item.AutomaticRecording = data.AutomaticRecording;
                // Both settings converters return null for a null block, so a creation request
                // without these blocks produces an activity whose settings properties are null.
                item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings);
                item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings);
                if (data.QualificationRequired != null && data.QualificationRequired.HasValue)
                {
                    item.QualificationRequired = data.QualificationRequired.Value;
                }
                if (data.DisableManualQualification != null && data.DisableManualQualification.HasValue)
                {
                    item.DisableManualQualification = data.DisableManualQualification.Value;
                }
                if (data.ListenAllowed != null && data.ListenAllowed.HasValue)
                {
                    item.ListenAllowed = data.ListenAllowed.Value;
                }
                // The optional scalars (QualificationRequired, DisableManualQualification,
                // ListenAllowed, Lines, TimeOffset, HistoryPlaybackAllowed) are each unwrapped
                // only when present.
                if (data.Lines != null && data.Lines.HasValue)
                {
                    item.Lines = data.Lines.Value;
                }
                if (data.TimeOffset != null && data.TimeOffset.HasValue)
                {
                    item.TimeOffset = data.TimeOffset.Value;
                }
                if (data.HistoryPlaybackAllowed != null && data.HistoryPlaybackAllowed.HasValue)
                {
                    item.HistoryPlaybackAllowed = data.HistoryPlaybackAllowed.Value;
                }
                // Links follow. Preprocessor and Postprocessor both become ProcessorSummary, and
                // MusicPrompt and Announce both become PromptSummary, so the summary type alone
                // does not tell which role a link plays.
                if (data.OwnerUser != null && data.OwnerUser.HasValue)
                {
                    item.OwnerUser = new UserSummary()
                    {
                        Id = data.OwnerUser.Value.Id,
                        Uri = data.OwnerUser.Value.Uri,
                    };
                }
                if (data.Preprocessor != null && data.Preprocessor.HasValue)
                {
                    item.Preprocessor = new ProcessorSummary()
                    {
                        Id = data.Preprocessor.Value.Id,
                        Uri = data.Preprocessor.Value.Uri,
                    };
                }
                if (data.Postprocessor != null && data.Postprocessor.HasValue)
                {
                    item.Postprocessor = new ProcessorSummary()
                    {
                        Id = data.Postprocessor.Value.Id,
                        Uri = data.Postprocessor.Value.Uri,
                    };
                }
                if (data.Queue != null && data.Queue.HasValue)
                {
                    item.Queue = new QueueSummary()
                    {
                        Id = data.Queue.Value.Id,
                        Uri = data.Queue.Value.Uri,
                    };
                }
                if (data.PredefinedScript != null && data.PredefinedScript.HasValue)
                {
                    item.PredefinedScript = new ScriptSummary()
                    {
                        Id = data.PredefinedScript.Value.Id,
                        Uri = data.PredefinedScript.Value.Uri,
                    };
                }
                if (data.Workflow != null && data.Workflow.HasValue)
                {
                    item.Workflow = new WorkflowSummary()
                    {
                        Id = data.Workflow.Value.Id,
                        Uri = data.Workflow.Value.Uri,
                    };
                }
                if (data.MusicPrompt != null && data.MusicPrompt.HasValue)
                {
                    item.MusicPrompt = new PromptSummary()
                    {
                        Id = data.MusicPrompt.Value.Id,
                        Uri = data.MusicPrompt.Value.Uri,
                    };
                }
                if (data.Announce != null && data.Announce.HasValue)
                {
                    item.Announce = new PromptSummary()
                    {
                        Id = data.Announce.Value.Id,
                        Uri = data.Announce.Value.Uri,
                    };
                }
                if (data.WaitMusicProcessor != null && data.WaitMusicProcessor.HasValue)
                {
                    item.WaitMusicProcessor = new WaitMusicProcessorSummary()
                    {
                        Id = data.WaitMusicProcessor.Value.Id,
                        Uri = data.WaitMusicProcessor.Value.Uri,
                    };
                }
                if (data.SecurityContext != null && data.SecurityContext.HasValue)
                {
                    item.SecurityContext = new SecurityContextSummary()
                    {
                        Id = data.SecurityContext.Value.Id,
                        Uri = data.SecurityContext.Value.Uri,
                    };
                }
                // Location is converted for outbound activities. The inbound converter below has
                // no Location step.
                if (data.Location != null && data.Location.HasValue)
                {
                    item.Location = new LocationSummary()
                    {
                        Id = data.Location.Value.Id,
                        Uri = data.Location.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial OutboundActivity for an update. Plain fields follow the key list, the
        /// two settings blocks get stripped key sublists, and every scalar and link uses the
        /// key-then-value test.
        /// </summary>
        public static OutboundActivity ToOutboundActivity(this OutboundActivityData data, IEnumerable<string> modifiedProperties)
        {
            OutboundActivity item = new OutboundActivity();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("PreprocessorParams"))
                    item.PreprocessorParams = data.PreprocessorParams;

                if (modifiedProperties.Contains("PostprocessorParams"))
                    item.PostprocessorParams = data.PostprocessorParams;

                if (modifiedProperties.Contains("WaitResource"))
                    item.WaitResource = data.WaitResource;

                if (modifiedProperties.Contains("Script"))
                    item.Script = data.Script;

                if (modifiedProperties.Contains("ScriptParams"))
                    item.ScriptParams = data.ScriptParams;

                if (modifiedProperties.Contains("ProviderConfigSettings"))
                    item.ProviderConfigSettings = data.ProviderConfigSettings;

                if (modifiedProperties.Contains("AutomaticRecording"))
                    item.AutomaticRecording = data.AutomaticRecording;

                // Listing "AddressBookSettings" alone produces a non-null but empty block whenever
                // data.AddressBookSettings is non-null, since no inner key survives the prefix
                // filter.
                if (modifiedProperties.Contains("AddressBookSettings"))
                    item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings, modifiedProperties.Where(str => str.StartsWith("AddressBookSettings.")).Select(str => str.Substring("AddressBookSettings".Length + 1)));

                // The post-wrapup sublist is built from the same modifiedProperties. A key such as
                // "PostWrapupSettings.WrapupTime" reaches the nested converter as "WrapupTime" and
                // does not match the top-level tests here.
                if (modifiedProperties.Contains("PostWrapupSettings"))
                    item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings, modifiedProperties.Where(str => str.StartsWith("PostWrapupSettings.")).Select(str => str.Substring("PostWrapupSettings".Length + 1)));

                // From this point each scalar and link block is skipped unless its exact name is
                // listed. A listed name with no value writes nothing.
                if (modifiedProperties.Contains("QualificationRequired"))
                {
                    if (data.QualificationRequired != null && data.QualificationRequired.HasValue)
                    {
                        item.QualificationRequired = data.QualificationRequired.Value;
                    }
                }
                if (modifiedProperties.Contains("DisableManualQualification"))
                {
                    if (data.DisableManualQualification != null && data.DisableManualQualification.HasValue)
                    {
                        item.DisableManualQualification = data.DisableManualQualification.Value;
                    }
                }
                if (modifiedProperties.Contains("ListenAllowed"))
                {
                    if (data.ListenAllowed != null && data.ListenAllowed.HasValue)
                    {
                        item.ListenAllowed = data.ListenAllowed.Value;
                    }
                }
                if (modifiedProperties.Contains("Lines"))
                {
                    if (data.Lines != null && data.Lines.HasValue)
                    {
                        item.Lines = data.Lines.Value;
                    }
                }
                if (modifiedProperties.Contains("TimeOffset"))
                {
                    if (data.TimeOffset != null && data.TimeOffset.HasValue)
                    {
                        item.TimeOffset = data.TimeOffset.Value;
                    }
                }
                if (modifiedProperties.Contains("HistoryPlaybackAllowed"))
                {
                    if (data.HistoryPlaybackAllowed != null && data.HistoryPlaybackAllowed.HasValue)
                    {
                        item.HistoryPlaybackAllowed = data.HistoryPlaybackAllowed.Value;
                    }
                }
                if (modifiedProperties.Contains("OwnerUser"))
                {
                    if (data.OwnerUser != null && data.OwnerUser.HasValue)
                    {
                        item.OwnerUser = new UserSummary()
                        {
                            Id = data.OwnerUser.Value.Id,
                            Uri = data.OwnerUser.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Preprocessor"))
                {
                    if (data.Preprocessor != null && data.Preprocessor.HasValue)
                    {
                        item.Preprocessor = new ProcessorSummary()
                        {
                            Id = data.Preprocessor.Value.Id,
                            Uri = data.Preprocessor.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Postprocessor"))
                {
                    if (data.Postprocessor != null && data.Postprocessor.HasValue)
                    {
                        item.Postprocessor = new ProcessorSummary()
                        {
                            Id = data.Postprocessor.Value.Id,
                            Uri = data.Postprocessor.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Queue"))
                {
                    if (data.Queue != null && data.Queue.HasValue)
                    {
                        item.Queue = new QueueSummary()
                        {
                            Id = data.Queue.Value.Id,
                            Uri = data.Queue.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("PredefinedScript"))
                {
                    if (data.PredefinedScript != null && data.PredefinedScript.HasValue)
                    {
                        item.PredefinedScript = new ScriptSummary()
                        {
                            Id = data.PredefinedScript.Value.Id,
                            Uri = data.PredefinedScript.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Workflow"))
                {
                    if (data.Workflow != null && data.Workflow.HasValue)
                    {
                        item.Workflow = new WorkflowSummary()
                        {
                            Id = data.Workflow.Value.Id,
                            Uri = data.Workflow.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("MusicPrompt"))
                {
                    if (data.MusicPrompt != null && data.MusicPrompt.HasValue)
                    {
                        item.MusicPrompt = new PromptSummary()
                        {
                            Id = data.MusicPrompt.Value.Id,
                            Uri = data.MusicPrompt.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Announce"))
                {
                    if (data.Announce != null && data.Announce.HasValue)
                    {
                        item.Announce = new PromptSummary()
                        {
                            Id = data.Announce.Value.Id,
                            Uri = data.Announce.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("WaitMusicProcessor"))
                {
                    if (data.WaitMusicProcessor != null && data.WaitMusicProcessor.HasValue)
                    {
                        item.WaitMusicProcessor = new WaitMusicProcessorSummary()
                        {
                            Id = data.WaitMusicProcessor.Value.Id,
                            Uri = data.WaitMusicProcessor.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("SecurityContext"))
                {
                    if (data.SecurityContext != null && data.SecurityContext.HasValue)
                    {
                        item.SecurityContext = new SecurityContextSummary()
                        {
                            Id = data.SecurityContext.Value.Id,
                            Uri = data.SecurityContext.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Location"))
                {
                    if (data.Location != null && data.Location.HasValue)
                    {
                        item.Location = new LocationSummary()
                        {
                            Id = data.Location.Value.Id,
                            Uri = data.Location.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds an InboundActivity from creation data with the same steps as the outbound
        /// creation converter, minus the Location link. The settings blocks are null in the result
        /// when missing from the input.
        /// </summary>
        public static InboundActivity ToInboundActivity(this InboundActivityCreationData data)
        {
            InboundActivity item = new InboundActivity();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                item.PreprocessorParams = data.PreprocessorParams;
                item.PostprocessorParams = data.PostprocessorParams;
                item.WaitResource = data.WaitResource;
                item.Script = data.Script;
                item.ScriptParams = data.ScriptParams;
                item.ProviderConfigSettings = data.ProviderConfigSettings;
                item.AutomaticRecording = data.AutomaticRecording;
                // The settings converters return null for a null block and a new object otherwise.
                // Only a non-null block reaches AddressBook and AddressBookSettings conversion.
                item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings);
                item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings);
                if (data.QualificationRequired != null && data.QualificationRequired.HasValue)
                {
                    item.QualificationRequired = data.QualificationRequired.Value;
                }
                if (data.DisableManualQualification != null && data.DisableManualQualification.HasValue)
                {
                    item.DisableManualQualification = data.DisableManualQualification.Value;
                }
                if (data.ListenAllowed != null && data.ListenAllowed.HasValue)
                {
                    item.ListenAllowed = data.ListenAllowed.Value;
                }
                if (data.Lines != null && data.Lines.HasValue)
                {
                    item.Lines = data.Lines.Value;
                }
                if (data.TimeOffset != null && data.TimeOffset.HasValue)
                {
                    item.TimeOffset = data.TimeOffset.Value;
                }
                if (data.HistoryPlaybackAllowed != null && data.HistoryPlaybackAllowed.HasValue)
                {
                    item.HistoryPlaybackAllowed = data.HistoryPlaybackAllowed.Value;
                }
                if (data.OwnerUser != null && data.OwnerUser.HasValue)
                {
                    item.OwnerUser = new UserSummary()
                    {
                        Id = data.OwnerUser.Value.Id,
                        Uri = data.OwnerUser.Value.Uri,
                    };
                }
                // Preprocessor and Postprocessor are built independently, so either can be present
                // without the other.
                if (data.Preprocessor != null && data.Preprocessor.HasValue)
                {
                    item.Preprocessor = new ProcessorSummary()
                    {
                        Id = data.Preprocessor.Value.Id,
                        Uri = data.Preprocessor.Value.Uri,
                    };
                }
                if (data.Postprocessor != null && data.Postprocessor.HasValue)
                {
                    item.Postprocessor = new ProcessorSummary()
                    {
                        Id = data.Postprocessor.Value.Id,
                        Uri = data.Postprocessor.Value.Uri,
                    };
                }
                if (data.Queue != null && data.Queue.HasValue)
                {
                    item.Queue = new QueueSummary()
                    {
                        Id = data.Queue.Value.Id,
                        Uri = data.Queue.Value.Uri,
                    };
                }
                if (data.PredefinedScript != null && data.PredefinedScript.HasValue)
                {
                    item.PredefinedScript = new ScriptSummary()
                    {
                        Id = data.PredefinedScript.Value.Id,
                        Uri = data.PredefinedScript.Value.Uri,
                    };
                }
                if (data.Workflow != null && data.Workflow.HasValue)
                {
                    item.Workflow = new WorkflowSummary()
                    {
                        Id = data.Workflow.Value.Id,
                        Uri = data.Workflow.Value.Uri,
                    };
                }
                if (data.MusicPrompt != null && data.MusicPrompt.HasValue)
                {
                    item.MusicPrompt = new PromptSummary()
                    {
                        Id = data.MusicPrompt.Value.Id,
                        Uri = data.MusicPrompt.Value.Uri,
                    };
                }
                if (data.Announce != null && data.Announce.HasValue)
                {
                    item.Announce = new PromptSummary()
                    {
                        Id = data.Announce.Value.Id,
                        Uri = data.Announce.Value.Uri,
                    };
                }
                if (data.WaitMusicProcessor != null && data.WaitMusicProcessor.HasValue)
                {
                    item.WaitMusicProcessor = new WaitMusicProcessorSummary()
                    {
                        Id = data.WaitMusicProcessor.Value.Id,
                        Uri = data.WaitMusicProcessor.Value.Uri,
                    };
                }
                if (data.SecurityContext != null && data.SecurityContext.HasValue)
                {
                    item.SecurityContext = new SecurityContextSummary()
                    {
                        Id = data.SecurityContext.Value.Id,
                        Uri = data.SecurityContext.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial InboundActivity for an update. Same gating as the outbound update
        /// converter, with nested settings sublists and two-stage tests for scalars and links.
        /// There is no Location block.
        /// </summary>
        public static InboundActivity ToInboundActivity(this InboundActivityData data, IEnumerable<string> modifiedProperties)
        {
            InboundActivity item = new InboundActivity();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("PreprocessorParams"))
                    item.PreprocessorParams = data.PreprocessorParams;

                if (modifiedProperties.Contains("PostprocessorParams"))
                    item.PostprocessorParams = data.PostprocessorParams;

                if (modifiedProperties.Contains("WaitResource"))
                    item.WaitResource = data.WaitResource;

                if (modifiedProperties.Contains("Script"))
                    item.Script = data.Script;

                if (modifiedProperties.Contains("ScriptParams"))
                    item.ScriptParams = data.ScriptParams;

                if (modifiedProperties.Contains("ProviderConfigSettings"))
                    item.ProviderConfigSettings = data.ProviderConfigSettings;

                if (modifiedProperties.Contains("AutomaticRecording"))
                    item.AutomaticRecording = data.AutomaticRecording;

                // The nested sublist for the address-book block is filtered from the full key list
                // at the point of each Contains call inside the settings converter, not once up
                // front.
                if (modifiedProperties.Contains("AddressBookSettings"))
                    item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings, modifiedProperties.Where(str => str.StartsWith("AddressBookSettings.")).Select(str => str.Substring("AddressBookSettings".Length + 1)));

                if (modifiedProperties.Contains("PostWrapupSettings"))
                    item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings, modifiedProperties.Where(str => str.StartsWith("PostWrapupSettings.")).Select(str => str.Substring("PostWrapupSettings".Length + 1)));

                if (modifiedProperties.Contains("QualificationRequired"))
                {
                    if (data.QualificationRequired != null && data.QualificationRequired.HasValue)
                    {
                        item.QualificationRequired = data.QualificationRequired.Value;
                    }
                }
                if (modifiedProperties.Contains("DisableManualQualification"))
                {
                    if (data.DisableManualQualification != null && data.DisableManualQualification.HasValue)
                    {
                        item.DisableManualQualification = data.DisableManualQualification.Value;
                    }
                }
                if (modifiedProperties.Contains("ListenAllowed"))
                {
                    if (data.ListenAllowed != null && data.ListenAllowed.HasValue)
                    {
                        item.ListenAllowed = data.ListenAllowed.Value;
                    }
                }
                if (modifiedProperties.Contains("Lines"))
                {
                    if (data.Lines != null && data.Lines.HasValue)
                    {
                        item.Lines = data.Lines.Value;
                    }
                }
                if (modifiedProperties.Contains("TimeOffset"))
                {
                    if (data.TimeOffset != null && data.TimeOffset.HasValue)
                    {
                        item.TimeOffset = data.TimeOffset.Value;
                    }
                }
                if (modifiedProperties.Contains("HistoryPlaybackAllowed"))
                {
                    if (data.HistoryPlaybackAllowed != null && data.HistoryPlaybackAllowed.HasValue)
                    {
                        item.HistoryPlaybackAllowed = data.HistoryPlaybackAllowed.Value;
                    }
                }
                // Links from here on each need their exact name listed and a present value, and
                // each yields a fresh summary with only Id and Uri.
                if (modifiedProperties.Contains("OwnerUser"))
                {
                    if (data.OwnerUser != null && data.OwnerUser.HasValue)
                    {
                        item.OwnerUser = new UserSummary()
                        {
                            Id = data.OwnerUser.Value.Id,
                            Uri = data.OwnerUser.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Preprocessor"))
                {
                    if (data.Preprocessor != null && data.Preprocessor.HasValue)
                    {
                        item.Preprocessor = new ProcessorSummary()
                        {
                            Id = data.Preprocessor.Value.Id,
                            Uri = data.Preprocessor.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Postprocessor"))
                {
                    if (data.Postprocessor != null && data.Postprocessor.HasValue)
                    {
                        item.Postprocessor = new ProcessorSummary()
                        {
                            Id = data.Postprocessor.Value.Id,
                            Uri = data.Postprocessor.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Queue"))
                {
                    if (data.Queue != null && data.Queue.HasValue)
                    {
                        item.Queue = new QueueSummary()
                        {
                            Id = data.Queue.Value.Id,
                            Uri = data.Queue.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("PredefinedScript"))
                {
                    if (data.PredefinedScript != null && data.PredefinedScript.HasValue)
                    {
                        item.PredefinedScript = new ScriptSummary()
                        {
                            Id = data.PredefinedScript.Value.Id,
                            Uri = data.PredefinedScript.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Workflow"))
                {
                    if (data.Workflow != null && data.Workflow.HasValue)
                    {
                        item.Workflow = new WorkflowSummary()
                        {
                            Id = data.Workflow.Value.Id,
                            Uri = data.Workflow.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("MusicPrompt"))
                {
                    if (data.MusicPrompt != null && data.MusicPrompt.HasValue)
                    {
                        item.MusicPrompt = new PromptSummary()
                        {
                            Id = data.MusicPrompt.Value.Id,
                            Uri = data.MusicPrompt.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Announce"))
                {
                    if (data.Announce != null && data.Announce.HasValue)
                    {
                        item.Announce = new PromptSummary()
                        {
                            Id = data.Announce.Value.Id,
                            Uri = data.Announce.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("WaitMusicProcessor"))
                {
                    if (data.WaitMusicProcessor != null && data.WaitMusicProcessor.HasValue)
                    {
                        item.WaitMusicProcessor = new WaitMusicProcessorSummary()
                        {
                            Id = data.WaitMusicProcessor.Value.Id,
                            Uri = data.WaitMusicProcessor.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("SecurityContext"))
                {
                    if (data.SecurityContext != null && data.SecurityContext.HasValue)
                    {
                        item.SecurityContext = new SecurityContextSummary()
                        {
                            Id = data.SecurityContext.Value.Id,
                            Uri = data.SecurityContext.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Converts an address-book settings block and returns null for null data, so a parent's
        /// AddressBookSettings becomes null rather than an empty block. Action is copied as is.
        /// </summary>
        public static AddressBookSettings ToAddressBookSettings(this AddressBookSettingsCreationData data)
        {
            AddressBookSettings item = null;
            if (data != null)
            {
                item = new AddressBookSettings();

                item.Action = data.Action;
                // AddressBook is read without a presence test, so a non-null settings block is
                // expected to name an address book. The summary holds only its Id and Uri.
                item.AddressBook = new AddressBookSummary()
                {
                    Id = data.AddressBook.Id,
                    Uri = data.AddressBook.Uri,
                };
            }
            return item;
        }

        /// <summary>
        /// Converts an update block using keys already stripped of their prefix by the parent, so
        /// the tests are on "Action" and "AddressBook". Null data yields null. Any non-null data
        /// yields a new object, even when no inner key is listed.
        /// </summary>
        public static AddressBookSettings ToAddressBookSettings(this AddressBookSettingsData data, IEnumerable<string> modifiedProperties)
        {
            AddressBookSettings item = null;

            if (data != null)
            {
                item = new AddressBookSettings();

                // Here Action is optional and needs a present value, whereas the creation
                // converter copies it directly.
                if (modifiedProperties.Contains("Action"))
                {
                    if (data.Action != null && data.Action.HasValue)
                    {
                        item.Action = data.Action.Value;
                    }
                }
                // AddressBook needs both the bare "AddressBook" key and a value. With keys
                // ["Action"] only, the link stays at its default.
                if (modifiedProperties.Contains("AddressBook"))
                {
                    if (data.AddressBook != null && data.AddressBook.HasValue)
                    {
                        item.AddressBook = new AddressBookSummary()
                        {
                            Id = data.AddressBook.Value.Id,
                            Uri = data.AddressBook.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Converts a post-wrapup block from creation data and returns null for null data.
        /// AutoReadyDelay and WrapupTime are copied only when they have values. WrapupExtendable
        /// and PostWrapupOptions are copied directly.
        /// </summary>
        public static PostWrapupSettings ToPostWrapupSettings(this PostWrapupSettingsCreationData data)
        {
            PostWrapupSettings item = null;
            if (data != null)
            {
                item = new PostWrapupSettings();

                if (data.AutoReadyDelay != null && data.AutoReadyDelay.HasValue)
                {
                    item.AutoReadyDelay = data.AutoReadyDelay.Value;
                }
                // WrapupExtendable is assigned without unwrapping, so whatever form it has in the
                // data is passed through to the settings object.
                item.WrapupExtendable = data.WrapupExtendable;
                if (data.WrapupTime != null && data.WrapupTime.HasValue)
                {
                    item.WrapupTime = data.WrapupTime.Value;
                }
                item.PostWrapupOptions = data.PostWrapupOptions;
            }
            return item;
        }

        /// <summary>
        /// Converts a post-wrapup update block with prefix-stripped keys such as "WrapupTime". Null
        /// data returns null. Non-null data gives a new block in which only listed fields are set.
        /// </summary>
        public static PostWrapupSettings ToPostWrapupSettings(this PostWrapupSettingsData data, IEnumerable<string> modifiedProperties)
        {
            PostWrapupSettings item = null;

            if (data != null)
            {
                item = new PostWrapupSettings();

                if (modifiedProperties.Contains("AutoReadyDelay"))
                {
                    if (data.AutoReadyDelay != null && data.AutoReadyDelay.HasValue)
                    {
                        item.AutoReadyDelay = data.AutoReadyDelay.Value;
                    }
                }
                // WrapupExtendable and PostWrapupOptions need only their key. AutoReadyDelay and
                // WrapupTime also need a present value.
                if (modifiedProperties.Contains("WrapupExtendable"))
                {
                    item.WrapupExtendable = data.WrapupExtendable;
                }
                if (modifiedProperties.Contains("WrapupTime"))
                {
                    if (data.WrapupTime != null && data.WrapupTime.HasValue)
                    {
                        item.WrapupTime = data.WrapupTime.Value;
                    }
                }
                if (modifiedProperties.Contains("PostWrapupOptions"))
                {
                    item.PostWrapupOptions = data.PostWrapupOptions;
                }
            }
            return item;
        }

        /// <summary>
        /// Converts overflow settings from creation data and returns null for null data. Prompt,
        /// PromptStartingLoop, Action and ReroutePrompt are taken only when present, while DTMFs,
        /// Params and PreprocessorParams are copied as given.
        /// </summary>
        public static ActivityOverflowSettings ToActivityOverflowSettings(this ActivityOverflowSettingsCreationData data)
        {
            ActivityOverflowSettings item = null;
            if (data != null)
            {
                item = new ActivityOverflowSettings();
                if (data.Prompt != null && data.Prompt.HasValue)
                {
                    item.Prompt = new PromptSummary()
                    {
                        Id = data.Prompt.Value.Id,
                        Uri = data.Prompt.Value.Uri,
                    };
                }
                // DTMFs, Params and PreprocessorParams are copied by assignment, so a null in the
                // data becomes null on the settings object.
                item.DTMFs = data.DTMFs;
                if (data.PromptStartingLoop != null && data.PromptStartingLoop.HasValue)
                {
                    item.PromptStartingLoop = data.PromptStartingLoop.Value;
                }
                if (data.Action != null && data.Action.HasValue)
                {
                    item.Action = data.Action.Value;
                }
                item.Params = data.Params;
                item.PreprocessorParams = data.PreprocessorParams;
                if (data.ReroutePrompt != null && data.ReroutePrompt.HasValue)
                {
                    item.ReroutePrompt = new PromptSummary()
                    {
                        Id = data.ReroutePrompt.Value.Id,
                        Uri = data.ReroutePrompt.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Converts an overflow settings update block. Null data returns null, and non-null data
        /// yields a new object. Prompt links and optional scalars need a listed key and a present
        /// value, while DTMFs, Params and PreprocessorParams need only their key.
        /// </summary>
        public static ActivityOverflowSettings ToActivityOverflowSettings(this ActivityOverflowSettingsData data, IEnumerable<string> modifiedProperties)
        {
            ActivityOverflowSettings item = null;

            if (data != null)
            {
                item = new ActivityOverflowSettings();

                // Prompt and ReroutePrompt both produce a PromptSummary but are gated on separate
                // names, so either can be updated alone.
                if (modifiedProperties.Contains("Prompt"))
                {
                    if (data.Prompt != null && data.Prompt.HasValue)
                    {
                        item.Prompt = new PromptSummary()
                        {
                            Id = data.Prompt.Value.Id,
                            Uri = data.Prompt.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("DTMFs"))
                {
                    item.DTMFs = data.DTMFs;
                }
                if (modifiedProperties.Contains("PromptStartingLoop"))
                {
                    if (data.PromptStartingLoop != null && data.PromptStartingLoop.HasValue)
                    {
                        item.PromptStartingLoop = data.PromptStartingLoop.Value;
                    }
                }
                if (modifiedProperties.Contains("Action"))
                {
                    if (data.Action != null && data.Action.HasValue)
                    {
                        item.Action = data.Action.Value;
                    }
                }
                if (modifiedProperties.Contains("Params"))
                {
                    item.Params = data.Params;
                }
                if (modifiedProperties.Contains("PreprocessorParams"))
                {
                    item.PreprocessorParams = data.PreprocessorParams;
                }
                if (modifiedProperties.Contains("ReroutePrompt"))
                {
                    if (data.ReroutePrompt != null && data.ReroutePrompt.HasValue)
                    {
                        item.ReroutePrompt = new PromptSummary()
                        {
                            Id = data.ReroutePrompt.Value.Id,
                            Uri = data.ReroutePrompt.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Location from creation data. Description and GroupKey are copied as given,
        /// while Cost and the NumberFormat link are taken only when present.
        /// </summary>
        public static Location ToLocation(this LocationCreationData data)
        {
            Location item = new Location();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                // A missing Cost leaves the new Location's default, which is indistinguishable
                // here from a Cost given as that same value.
                if (data.Cost != null && data.Cost.HasValue)
                {
                    item.Cost = data.Cost.Value;
                }
                if (data.NumberFormat != null && data.NumberFormat.HasValue)
                {
                    item.NumberFormat = new NumberFormatSummary()
                    {
                        Id = data.NumberFormat.Value.Id,
                        Uri = data.NumberFormat.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Partial Location for an update. The two text fields need their key only. Cost and
        /// NumberFormat need their key and a present value.
        /// </summary>
        public static Location ToLocation(this LocationData data, IEnumerable<string> modifiedProperties)
        {
            Location item = new Location();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("Cost"))
                {
                    if (data.Cost != null && data.Cost.HasValue)
                    {
                        item.Cost = data.Cost.Value;
                    }
                }
                if (modifiedProperties.Contains("NumberFormat"))
                {
                    if (data.NumberFormat != null && data.NumberFormat.HasValue)
                    {
                        item.NumberFormat = new NumberFormatSummary()
                        {
                            Id = data.NumberFormat.Value.Id,
                            Uri = data.NumberFormat.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a TransportCost from source and destination costs, each copied only when present.
        /// There is no key list, and null data yields a TransportCost with both costs at defaults.
        /// </summary>
        public static TransportCost ToTransportCost(this TransportCostData data)
        {
            TransportCost item = new TransportCost();

            if (data != null)
            {
                // The two costs are independent. Data with only DestinationCost set gives
                // SourceCost at its default and DestinationCost copied.
                if (data.SourceCost != null && data.SourceCost.HasValue)
                {
                    item.SourceCost = data.SourceCost.Value;
                }
                if (data.DestinationCost != null && data.DestinationCost.HasValue)
                {
                    item.DestinationCost = data.DestinationCost.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Prompt from creation data. Seven text fields are copied as given, and the
        /// optional Language and Parent links become summaries.
        /// </summary>
        public static Prompt ToPrompt(this PromptCreationData data)
        {
            Prompt item = new Prompt();
            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
                item.ShortCode = data.ShortCode;
                item.GenericTextContent = data.GenericTextContent;
                item.AsynchronousTextContent = data.AsynchronousTextContent;
                item.SynchronousTextContent = data.SynchronousTextContent;

                // Language becomes a LanguageSummary, and Parent below becomes a PromptSummary
                // pointing at another prompt, each only when present.
                if (data.Language != null && data.Language.HasValue)
                {
                    item.Language = new LanguageSummary()
                    {
                        Id = data.Language.Value.Id,
                        Uri = data.Language.Value.Uri,
                    };
                }
                if (data.Parent != null && data.Parent.HasValue)
                {
                    item.Parent = new PromptSummary()
                    {
                        Id = data.Parent.Value.Id,
                        Uri = data.Parent.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Partial Prompt for an update. The seven text fields follow the key list, and Language
        /// and Parent need both a listed key and a present value.
        /// </summary>
        public static Prompt ToPrompt(this PromptData data, IEnumerable<string> modifiedProperties)
        {
            Prompt item = new Prompt();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("ShortCode"))
                    item.ShortCode = data.ShortCode;

                if (modifiedProperties.Contains("GenericTextContent"))
                    item.GenericTextContent = data.GenericTextContent;

                if (modifiedProperties.Contains("AsynchronousTextContent"))
                    item.AsynchronousTextContent = data.AsynchronousTextContent;

                if (modifiedProperties.Contains("SynchronousTextContent"))
                    item.SynchronousTextContent = data.SynchronousTextContent;

                if (modifiedProperties.Contains("Language"))
                {
                    if (data.Language != null && data.Language.HasValue)
                    {
                        item.Language = new LanguageSummary()
                        {
                            Id = data.Language.Value.Id,
                            Uri = data.Language.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Parent"))
                {
                    if (data.Parent != null && data.Parent.HasValue)
                    {
                        item.Parent = new PromptSummary()
                        {
                            Id = data.Parent.Value.Id,
                            Uri = data.Parent.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Converts qualification action settings from creation data and returns null for null
        /// data. Action is copied directly, NewActivity becomes an ActivitySummary when present,
        /// and Delay is unwrapped when present.
        /// </summary>
        public static QualificationActionSettings ToActionSettings(this QualificationActionSettingsCreationData data)
        {
            QualificationActionSettings item = null;
            if (data != null)
            {
                item = new QualificationActionSettings();

                // Action is copied without a presence test here. The update converter below treats
                // Action as optional.
                item.Action = data.Action;
                if (data.NewActivity != null && data.NewActivity.HasValue)
                {
                    item.NewActivity = new ActivitySummary()
                    {
                        Id = data.NewActivity.Value.Id,
                        Uri = data.NewActivity.Value.Uri,
                    };
                }
                // Delay is written only when present, so an absent Delay leaves the settings
                // object's default.
                if (data.Delay != null && data.Delay.HasValue)
                {
                    item.Delay = data.Delay.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Converts an action-settings update block whose keys were stripped of "ActionSettings."
        /// by the parent. Null data returns null, and each of Action, NewActivity and Delay needs
        /// its bare name and a present value.
        /// </summary>
        public static QualificationActionSettings ToActionSettings(this QualificationActionSettingsData data, IEnumerable<string> modifiedProperties)
        {
            QualificationActionSettings item = null;

            if (data != null)
            {
                item = new QualificationActionSettings();

                if (modifiedProperties.Contains("Action"))
                {
                    if (data.Action != null && data.Action.HasValue)
                    {
                        item.Action = data.Action.Value;
                    }
                }
                if (modifiedProperties.Contains("NewActivity"))
                {
                    if (data.NewActivity != null && data.NewActivity.HasValue)
                    {
                        item.NewActivity = new ActivitySummary()
                        {
                            Id = data.NewActivity.Value.Id,
                            Uri = data.NewActivity.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Delay"))
                {
                    if (data.Delay != null && data.Delay.HasValue)
                    {
                        item.Delay = data.Delay.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Converts recording persistence settings from creation data and returns null for null
        /// data. FlagToKeep is copied as given, and Percentage is unwrapped only when present.
        /// </summary>
        public static RecordingPersistenceSettings ToRecordingPersistenceSettings(this RecordingPersistenceSettingsCreationData data)
        {
            RecordingPersistenceSettings item = null;

            if (data != null)
            {
                item = new RecordingPersistenceSettings();

                // FlagToKeep is assigned directly on this path, while the update converter below
                // unwraps it only when it has a value.
                item.FlagToKeep = data.FlagToKeep;
                if (data.Percentage != null && data.Percentage.HasValue)
                {
                    item.Percentage = data.Percentage.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Converts a recording-persistence update block with keys stripped of their prefix. Null
        /// data returns null. FlagToKeep and Percentage each need their bare name listed and a
        /// present value.
        /// </summary>
        public static RecordingPersistenceSettings ToRecordingPersistenceSettings(this RecordingPersistenceSettingsData data, IEnumerable<string> modifiedProperties)
        {
            RecordingPersistenceSettings item = null;

            if (data != null)
            {
                item = new RecordingPersistenceSettings();

                if (modifiedProperties.Contains("FlagToKeep"))
                {
                    if (data.FlagToKeep != null && data.FlagToKeep.HasValue)
                    {
                        item.FlagToKeep = data.FlagToKeep.Value;
                    }
                }
                if (modifiedProperties.Contains("Percentage"))
                {
                    if (data.Percentage != null && data.Percentage.HasValue)
                    {
                        item.Percentage = data.Percentage.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Qualification from creation data. Four text fields are copied, four settings
        /// blocks are delegated to their converters, and then optional flags, the display order and
        /// the Parent and Workflow links are set when present.
        /// </summary>
        public static Qualification ToQualification(this QualificationCreationData data)
        {
            Qualification item = new Qualification();

            if (data != null)
            {
                item.CustomValue = data.CustomValue;
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
                // All four settings converters return null for a null block, so any missing block
                // leaves the matching Qualification property null.
                item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings);
                item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings);
                item.ActionSettings = ToActionSettings(data.ActionSettings);
                item.RecordingPersistenceSettings = ToRecordingPersistenceSettings(data.RecordingPersistenceSettings);
                if (data.Argued != null && data.Argued.HasValue)
                {
                    item.Argued = data.Argued.Value;
                }
                if (data.DisplayOrder != null && data.DisplayOrder.HasValue)
                {
                    item.DisplayOrder = data.DisplayOrder.Value;
                }
                if (data.Exportable != null && data.Exportable.HasValue)
                {
                    item.Exportable = data.Exportable.Value;
                }
                if (data.HangupCall != null && data.HangupCall.HasValue)
                {
                    item.HangupCall = data.HangupCall.Value;
                }
                if (data.IgnoreMaximumDialAttempts != null && data.IgnoreMaximumDialAttempts.HasValue)
                {
                    item.IgnoreMaximumDialAttempts = data.IgnoreMaximumDialAttempts.Value;
                }
                // Parent links this qualification to another one through a QualificationSummary
                // holding only Id and Uri.
                if (data.Parent != null && data.Parent.HasValue)
                {
                    item.Parent = new QualificationSummary()
                    {
                        Id = data.Parent.Value.Id,
                        Uri = data.Parent.Value.Uri,
                    };
                }
                if (data.Positive != null && data.Positive.HasValue)
                {
                    item.Positive = data.Positive.Value;
                }
                if (data.PositiveUpdatable != null && data.PositiveUpdatable.HasValue)
                {
                    item.PositiveUpdatable = data.PositiveUpdatable.Value;
                }
                if (data.Workflow != null && data.Workflow.HasValue)
                {
                    item.Workflow = new WorkflowSummary()
                    {
                        Id = data.Workflow.Value.Id,
                        Uri = data.Workflow.Value.Uri,
                    };
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Qualification for an update. Text fields follow the key list, the four
        /// settings blocks receive their own prefix-filtered key sublists, and the scalars and
        /// links use the key-then-value test.
        /// </summary>
        public static Qualification ToQualification(this QualificationData data, IEnumerable<string> modifiedProperties)
        {
            Qualification item = new Qualification();

            if (data != null)
            {
                if (modifiedProperties.Contains("CustomValue"))
                    item.CustomValue = data.CustomValue;

                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                // The nested converters get their own keys with the settings-name prefix removed,
                // so their inner fields match bare names such as "Action" or "WrapupTime".
                if (modifiedProperties.Contains("AddressBookSettings"))
                    item.AddressBookSettings = ToAddressBookSettings(data.AddressBookSettings, modifiedProperties.Where(str => str.StartsWith("AddressBookSettings.")).Select(str => str.Substring("AddressBookSettings".Length + 1)));

                // "PostWrapupSettings" has 18 characters, so Substring(19) turns
                // "PostWrapupSettings.AutoReadyDelay" into "AutoReadyDelay".
                if (modifiedProperties.Contains("PostWrapupSettings"))
                    item.PostWrapupSettings = ToPostWrapupSettings(data.PostWrapupSettings, modifiedProperties.Where(str => str.StartsWith("PostWrapupSettings.")).Select(str => str.Substring("PostWrapupSettings".Length + 1)));

                // "ActionSettings" has 14 characters, so Substring(15) turns
                // "ActionSettings.Delay" into "Delay". The nested converter then tests Action,
                // NewActivity and Delay against these stripped names.
                if (modifiedProperties.Contains("ActionSettings"))
                    item.ActionSettings = ToActionSettings(data.ActionSettings, modifiedProperties.Where(str => str.StartsWith("ActionSettings.")).Select(str => str.Substring("ActionSettings".Length + 1)));

                // "RecordingPersistenceSettings" has 28 characters, so Substring(29) turns
                // "RecordingPersistenceSettings.Percentage" into "Percentage".
                if (modifiedProperties.Contains("RecordingPersistenceSettings"))
                    item.RecordingPersistenceSettings = ToRecordingPersistenceSettings(data.RecordingPersistenceSettings, modifiedProperties.Where(str => str.StartsWith("RecordingPersistenceSettings.")).Select(str => str.Substring("RecordingPersistenceSettings".Length + 1)));

                // The flag, order and link blocks from here to the end each write their field only
                // when the name is listed and a value is present.
                if (modifiedProperties.Contains("Argued"))
                {
                    if (data.Argued != null && data.Argued.HasValue)
                    {
                        item.Argued = data.Argued.Value;
                    }
                }
                if (modifiedProperties.Contains("DisplayOrder"))
                {
                    if (data.DisplayOrder != null && data.DisplayOrder.HasValue)
                    {
                        item.DisplayOrder = data.DisplayOrder.Value;
                    }
                }
                if (modifiedProperties.Contains("Exportable"))
                {
                    if (data.Exportable != null && data.Exportable.HasValue)
                    {
                        item.Exportable = data.Exportable.Value;
                    }
                }
                if (modifiedProperties.Contains("HangupCall"))
                {
                    if (data.HangupCall != null && data.HangupCall.HasValue)
                    {
                        item.HangupCall = data.HangupCall.Value;
                    }
                }
                if (modifiedProperties.Contains("IgnoreMaximumDialAttempts"))
                {
                    if (data.IgnoreMaximumDialAttempts != null && data.IgnoreMaximumDialAttempts.HasValue)
                    {
                        item.IgnoreMaximumDialAttempts = data.IgnoreMaximumDialAttempts.Value;
                    }
                }
                if (modifiedProperties.Contains("Parent"))
                {
                    if (data.Parent != null && data.Parent.HasValue)
                    {
                        item.Parent = new QualificationSummary()
                        {
                            Id = data.Parent.Value.Id,
                            Uri = data.Parent.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Positive"))
                {
                    if (data.Positive != null && data.Positive.HasValue)
                    {
                        item.Positive = data.Positive.Value;
                    }
                }
                if (modifiedProperties.Contains("PositiveUpdatable"))
                {
                    if (data.PositiveUpdatable != null && data.PositiveUpdatable.HasValue)
                    {
                        item.PositiveUpdatable = data.PositiveUpdatable.Value;
                    }
                }
                if (modifiedProperties.Contains("Workflow"))
                {
                    if (data.Workflow != null && data.Workflow.HasValue)
                    {
                        item.Workflow = new WorkflowSummary()
                        {
                            Id = data.Workflow.Value.Id,
                            Uri = data.Workflow.Value.Uri,
                        };
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Resource from creation data. Description, GroupKey, the fifteen component and
        /// connection fields, and SSHSettings are copied as given. Cost, Enabled, the three line
        /// limits and the Location link are taken only when present.
        /// </summary>
        public static Resource ToResource(this ResourceCreationData data)
        {
            Resource item = new Resource();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                if (data.Cost != null && data.Cost.HasValue)
                {
                    item.Cost = data.Cost.Value;
                }
                // The fields from BaseUri through SSHSettings are copied by assignment, nulls
                // included, without any presence test.
                item.BaseUri = data.BaseUri;
                item.UserAgent = data.UserAgent;
                item.HoldMusicPlayer = data.HoldMusicPlayer;
                item.Ringer = data.Ringer;
                item.Announcer = data.Announcer;
                item.QueueLoopPlayer = data.QueueLoopPlayer;
                item.OutboundGateway = data.OutboundGateway;
                item.ExtensionsGateway = data.ExtensionsGateway;
                item.AnsweringMachineDetector = data.AnsweringMachineDetector;
                item.ConferenceBridge = data.ConferenceBridge;
                item.IvrPlayer = data.IvrPlayer;
                item.Monitoring = data.Monitoring;
                item.Recorder = data.Recorder;
                item.RecordingPlayer = data.RecordingPlayer;
                item.SSHSettings = data.SSHSettings;
                if (data.Location != null && data.Location.HasValue)
                {
                    item.Location = new LocationSummary()
                    {
                        Id = data.Location.Value.Id,
                        Uri = data.Location.Value.Uri,
                    };
                }
                // Enabled, MaxLines, MaxOutLines and MaxInLines are unwrapped independently, so
                // any subset may be set.
                if (data.Enabled != null && data.Enabled.HasValue)
                {
                    item.Enabled = data.Enabled.Value;
                }
                if (data.MaxLines != null && data.MaxLines.HasValue)
                {
                    item.MaxLines = data.MaxLines.Value;
                }
                if (data.MaxOutLines != null && data.MaxOutLines.HasValue)
                {
                    item.MaxOutLines = data.MaxOutLines.Value;
                }
                if (data.MaxInLines != null && data.MaxInLines.HasValue)
                {
                    item.MaxInLines = data.MaxInLines.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial Resource for an update. Plain fields need only their key, while Cost, Location,
        /// Enabled and the three line limits need their key and a present value.
        /// </summary>
        public static Resource ToResource(this ResourceData data, IEnumerable<string> modifiedProperties)
        {
            Resource item = new Resource();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                // A listed "Cost" without a value writes nothing, so the update object shows no
                // cost change.
                if (modifiedProperties.Contains("Cost"))
                {
                    if (data.Cost != null && data.Cost.HasValue)
                    {
                        item.Cost = data.Cost.Value;
                    }
                }
                if (modifiedProperties.Contains("BaseUri"))
                    item.BaseUri = data.BaseUri;

                if (modifiedProperties.Contains("UserAgent"))
                    item.UserAgent = data.UserAgent;

                if (modifiedProperties.Contains("HoldMusicPlayer"))
                    item.HoldMusicPlayer = data.HoldMusicPlayer;

                if (modifiedProperties.Contains("Ringer"))
                    item.Ringer = data.Ringer;

                if (modifiedProperties.Contains("Announcer"))
                    item.Announcer = data.Announcer;

                if (modifiedProperties.Contains("QueueLoopPlayer"))
                    item.QueueLoopPlayer = data.QueueLoopPlayer;

                if (modifiedProperties.Contains("OutboundGateway"))
                    item.OutboundGateway = data.OutboundGateway;

                if (modifiedProperties.Contains("ExtensionsGateway"))
                    item.ExtensionsGateway = data.ExtensionsGateway;

                if (modifiedProperties.Contains("AnsweringMachineDetector"))
                    item.AnsweringMachineDetector = data.AnsweringMachineDetector;

                if (modifiedProperties.Contains("ConferenceBridge"))
                    item.ConferenceBridge = data.ConferenceBridge;

                if (modifiedProperties.Contains("IvrPlayer"))
                    item.IvrPlayer = data.IvrPlayer;

                if (modifiedProperties.Contains("Monitoring"))
                    item.Monitoring = data.Monitoring;

                if (modifiedProperties.Contains("Recorder"))
                    item.Recorder = data.Recorder;

                if (modifiedProperties.Contains("RecordingPlayer"))
                    item.RecordingPlayer = data.RecordingPlayer;

                if (modifiedProperties.Contains("SSHSettings"))
                    item.SSHSettings = data.SSHSettings;

                if (modifiedProperties.Contains("Location"))
                {
                    if (data.Location != null && data.Location.HasValue)
                    {
                        item.Location = new LocationSummary()
                        {
                            Id = data.Location.Value.Id,
                            Uri = data.Location.Value.Uri,
                        };
                    }
                }
                if (modifiedProperties.Contains("Enabled"))
                {
                    if (data.Enabled != null && data.Enabled.HasValue)
                    {
                        item.Enabled = data.Enabled.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxLines"))
                {
                    if (data.MaxLines != null && data.MaxLines.HasValue)
                    {
                        item.MaxLines = data.MaxLines.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxOutLines"))
                {
                    if (data.MaxOutLines != null && data.MaxOutLines.HasValue)
                    {
                        item.MaxOutLines = data.MaxOutLines.Value;
                    }
                }
                if (modifiedProperties.Contains("MaxInLines"))
                {
                    if (data.MaxInLines != null && data.MaxInLines.HasValue)
                    {
                        item.MaxInLines = data.MaxInLines.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Carrier from creation data. Six text fields are copied as given, and
        /// DialingDelay is unwrapped only when present.
        /// </summary>
        public static Carrier ToCarrier(this CarrierCreationData data)
        {
            Carrier item = new Carrier();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                item.Prefix = data.Prefix;
                item.RawPluginSettings = data.RawPluginSettings;
                item.Code = data.Code;
                item.DefaultOriginator = data.DefaultOriginator;
                if (data.DialingDelay != null && data.DialingDelay.HasValue)
                {
                    item.DialingDelay = data.DialingDelay.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial Carrier for an update. The six text fields need their name listed, and
        /// DialingDelay needs its name and a present value.
        /// </summary>
        public static Carrier ToCarrier(this CarrierData data, IEnumerable<string> modifiedProperties)
        {
            Carrier item = new Carrier();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("Prefix"))
                    item.Prefix = data.Prefix;

                if (modifiedProperties.Contains("RawPluginSettings"))
                    item.RawPluginSettings = data.RawPluginSettings;

                if (modifiedProperties.Contains("Code"))
                    item.Code = data.Code;

                if (modifiedProperties.Contains("DefaultOriginator"))
                    item.DefaultOriginator = data.DefaultOriginator;

                if (modifiedProperties.Contains("DialingDelay"))
                {
                    if (data.DialingDelay != null && data.DialingDelay.HasValue)
                    {
                        item.DialingDelay = data.DialingDelay.Value;
                    }
                }
            }
            return item;
        }


        /// <summary>
        /// Converts standard answering-machine detection settings and returns null unless
        /// TotalAnalysisDuration is present and greater than zero. For example, a duration of 0 or
        /// -5 gives null, while 2500 gives a settings object with TotalAnalysisDuration 2500 and
        /// the other fields copied when present.
        /// </summary>
        public static AMDStandardDetectionSettings ToAMDStandardDetectionSettings(this AMDStandardDetectionSettingsCreationData data)
        {
            AMDStandardDetectionSettings item = null;

            if (data != null)
            {
                // TotalAnalysisDuration acts as the switch for the whole block. The other seven
                // fields are not read at all unless it passes.
                if (data.TotalAnalysisDuration != null && data.TotalAnalysisDuration.HasValue)
                {
                    if (data.TotalAnalysisDuration.Value > 0)
                    {
                        item = new AMDStandardDetectionSettings();

                        item.TotalAnalysisDuration = data.TotalAnalysisDuration.Value;
                        // Each remaining duration or count is written only when present. An absent
                        // one keeps the new settings object's default.
                        if (data.InitialSilenceDuration != null && data.InitialSilenceDuration.HasValue)
                        {
                            item.InitialSilenceDuration = data.InitialSilenceDuration.Value;
                        }
                        if (data.GreetingDuration != null && data.GreetingDuration.HasValue)
                        {
                            item.GreetingDuration = data.GreetingDuration.Value;
                        }
                        if (data.MaximumNumberOfWords != null && data.MaximumNumberOfWords.HasValue)
                        {
                            item.MaximumNumberOfWords = data.MaximumNumberOfWords.Value;
                        }
                        if (data.MinimumWordDuration != null && data.MinimumWordDuration.HasValue)
                        {
                            item.MinimumWordDuration = data.MinimumWordDuration.Value;
                        }
                        if (data.SilenceTreshold != null && data.SilenceTreshold.HasValue)
                        {
                            item.SilenceTreshold = data.SilenceTreshold.Value;
                        }
                        if (data.AfterGreetingSilenceDuration != null && data.AfterGreetingSilenceDuration.HasValue)
                        {
                            item.AfterGreetingSilenceDuration = data.AfterGreetingSilenceDuration.Value;
                        }
                        if (data.BetweenWordsSilenceDuration != null && data.BetweenWordsSilenceDuration.HasValue)
                        {
                            item.BetweenWordsSilenceDuration = data.BetweenWordsSilenceDuration.Value;
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Update variant of the standard detection converter. It needs TotalAnalysisDuration
        /// present, greater than zero and listed, otherwise it returns null. Each inner field then
        /// also needs its own name listed. The parent passes its full key list, so these names
        /// appear without a prefix.
        /// </summary>
        public static AMDStandardDetectionSettings ToAMDStandardDetectionSettings(this AMDStandardDetectionSettingsData data, IEnumerable<string> modifiedProperties)
        {
            AMDStandardDetectionSettings item = null;

            if (data != null)
            {
                if (data.TotalAnalysisDuration != null && data.TotalAnalysisDuration.HasValue)
                {
                    // With keys ["GreetingDuration"] alone, the result is null even if data
                    // carries a positive TotalAnalysisDuration, because "TotalAnalysisDuration"
                    // itself is not listed.
                    if (data.TotalAnalysisDuration.Value > 0 && modifiedProperties.Contains("TotalAnalysisDuration"))
                    {
                        item = new AMDStandardDetectionSettings();

                        item.TotalAnalysisDuration = data.TotalAnalysisDuration.Value;
                        if (data.InitialSilenceDuration != null && data.InitialSilenceDuration.HasValue && modifiedProperties.Contains("InitialSilenceDuration"))
                        {
                            item.InitialSilenceDuration = data.InitialSilenceDuration.Value;
                        }
                        if (data.GreetingDuration != null && data.GreetingDuration.HasValue && modifiedProperties.Contains("GreetingDuration"))
                        {
                            item.GreetingDuration = data.GreetingDuration.Value;
                        }
                        if (data.MaximumNumberOfWords != null && data.MaximumNumberOfWords.HasValue && modifiedProperties.Contains("MaximumNumberOfWords"))
                        {
                            item.MaximumNumberOfWords = data.MaximumNumberOfWords.Value;
                        }
                        if (data.MinimumWordDuration != null && data.MinimumWordDuration.HasValue && modifiedProperties.Contains("MinimumWordDuration"))
                        {
                            item.MinimumWordDuration = data.MinimumWordDuration.Value;
                        }
                        if (data.SilenceTreshold != null && data.SilenceTreshold.HasValue && modifiedProperties.Contains("SilenceTreshold"))
                        {
                            item.SilenceTreshold = data.SilenceTreshold.Value;
                        }
                        if (data.AfterGreetingSilenceDuration != null && data.AfterGreetingSilenceDuration.HasValue && modifiedProperties.Contains("AfterGreetingSilenceDuration"))
                        {
                            item.AfterGreetingSilenceDuration = data.AfterGreetingSilenceDuration.Value;
                        }
                        if (data.BetweenWordsSilenceDuration != null && data.BetweenWordsSilenceDuration.HasValue && modifiedProperties.Contains("BetweenWordsSilenceDuration"))
                        {
                            item.BetweenWordsSilenceDuration = data.BetweenWordsSilenceDuration.Value;
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Converts ring-duration-based detection settings and returns null unless RingDuration is
        /// present and above zero. For example, RingDuration 0 gives null, and 30 gives an object
        /// with RingDuration 30.
        /// </summary>
        public static AMDRingDurationBasedDetectionSettings ToAMDRingDurationBasedDetectionSettings(this AMDRingDurationBasedDetectionSettingsCreationData data)
        {
            AMDRingDurationBasedDetectionSettings item = null;

            if (data != null)
            {
                if (data.RingDuration != null && data.RingDuration.HasValue)
                {
                    if (data.RingDuration.Value > 0)
                    {
                        item = new AMDRingDurationBasedDetectionSettings();

                        item.RingDuration = data.RingDuration.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Update variant that also needs "RingDuration" in the unprefixed key list. Without it the
        /// result is null whatever the data holds.
        /// </summary>
        public static AMDRingDurationBasedDetectionSettings ToAMDRingDurationBasedDetectionSettings(this AMDRingDurationBasedDetectionSettingsData data, IEnumerable<string> modifiedProperties)
        {
            AMDRingDurationBasedDetectionSettings item = null;

            if (data != null)
            {
                if (data.RingDuration != null && data.RingDuration.HasValue)
                {
                    if (data.RingDuration.Value > 0 && modifiedProperties.Contains("RingDuration"))
                    {
                        item = new AMDRingDurationBasedDetectionSettings();

                        item.RingDuration = data.RingDuration.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds an AnsweringMachineDetector from creation data. Description, GroupKey and Address
        /// are copied as given, both detection blocks go through converters that return null unless
        /// their duration is positive, and the three action fields are unwrapped when present.
        /// </summary>
        public static AnsweringMachineDetector ToAnsweringMachineDetector(this AnsweringMachineDetectorCreationData data)
        {
            AnsweringMachineDetector item = new AnsweringMachineDetector();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                // A standard-detection block with TotalAnalysisDuration 0 yields null here, just
                // as a missing block does.
                item.StandardDetectionSettings = ToAMDStandardDetectionSettings(data.StandardDetectionSettings);
                item.RingDurationBasedDetectionSettings = ToAMDRingDurationBasedDetectionSettings(data.RingDurationBasedDetectionSettings);
                item.Address = data.Address;
                if (data.ActionWhenHuman != null && data.ActionWhenHuman.HasValue)
                {
                    item.ActionWhenHuman = data.ActionWhenHuman.Value;
                }
                if (data.ActionWhenUnsure != null && data.ActionWhenUnsure.HasValue)
                {
                    item.ActionWhenUnsure = data.ActionWhenUnsure.Value;
                }
                if (data.ActionWhenMachine != null && data.ActionWhenMachine.HasValue)
                {
                    item.ActionWhenMachine = data.ActionWhenMachine.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial AnsweringMachineDetector for an update. Description, GroupKey and the
        /// three action fields follow the key list. The two detection blocks and Address are
        /// assigned on every non-null call.
        /// </summary>
        public static AnsweringMachineDetector ToAnsweringMachineDetector(this AnsweringMachineDetectorData data, IEnumerable<string> modifiedProperties)
        {
            AnsweringMachineDetector item = new AnsweringMachineDetector();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                // The nested converters receive the whole modifiedProperties list, not a
                // prefix-filtered one. With keys ["Description"], both detection properties come
                // out null because neither "TotalAnalysisDuration" nor "RingDuration" is listed.
                item.StandardDetectionSettings = ToAMDStandardDetectionSettings(data.StandardDetectionSettings, modifiedProperties);
                item.RingDurationBasedDetectionSettings = ToAMDRingDurationBasedDetectionSettings(data.RingDurationBasedDetectionSettings, modifiedProperties);
                // Address is copied without consulting modifiedProperties, so its value from data
                // is carried over on each update call.
                item.Address = data.Address;
                if (modifiedProperties.Contains("ActionWhenHuman"))
                {
                    if (data.ActionWhenHuman != null && data.ActionWhenHuman.HasValue)
                    {
                        item.ActionWhenHuman = data.ActionWhenHuman.Value;
                    }
                }
                if (modifiedProperties.Contains("ActionWhenUnsure"))
                {
                    if (data.ActionWhenUnsure != null && data.ActionWhenUnsure.HasValue)
                    {
                        item.ActionWhenUnsure = data.ActionWhenUnsure.Value;
                    }
                }
                if (modifiedProperties.Contains("ActionWhenMachine"))
                {
                    if (data.ActionWhenMachine != null && data.ActionWhenMachine.HasValue)
                    {
                        item.ActionWhenMachine = data.ActionWhenMachine.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Processor from creation data. Description, GroupKey, Resource, Editor and
        /// EditorParams are copied as given, and MediaType is unwrapped only when present.
        /// </summary>
        public static Processor ToProcessor(this ProcessorCreationData data)
        {
            Processor item = new Processor();
            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                item.Resource = data.Resource;
                item.Editor = data.Editor;
                item.EditorParams = data.EditorParams;
                if (data.MediaType != null && data.MediaType.HasValue)
                {
                    item.MediaType = data.MediaType.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial Processor for an update. The five plain fields need only their key, and
        /// MediaType needs its key and a present value.
        /// </summary>
        public static Processor ToProcessor(this ProcessorData data, IEnumerable<string> modifiedProperties)
        {
            Processor item = new Processor();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("Resource"))
                    item.Resource = data.Resource;

                if (modifiedProperties.Contains("Editor"))
                    item.Editor = data.Editor;

                if (modifiedProperties.Contains("EditorParams"))
                    item.EditorParams = data.EditorParams;

                if (modifiedProperties.Contains("MediaType"))
                {
                    if (data.MediaType != null && data.MediaType.HasValue)
                    {
                        item.MediaType = data.MediaType.Value;
                    }
                }
            }
            return item;
        }


        /// <summary>
        /// Builds a Planning from creation data by copying Description and GroupKey. Null data
        /// yields an empty Planning.
        /// </summary>
        public static Planning ToPlanning(this PlanningCreationData data)
        {
            Planning item = new Planning();
            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Partial Planning for an update. Description and GroupKey are each copied only when their
        /// exact name is listed.
        /// </summary>
        public static Planning ToPlanning(this PlanningData data, IEnumerable<string> modifiedProperties)
        {
            Planning item = new Planning();
            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Builds a PlanningTimeSpan from creation data. Begin is copied directly, and Closed only
        /// when present.
        /// </summary>
        public static PlanningTimeSpan ToPlanningTimeSpan(this PlanningTimeSpanCreationData data)
        {
            PlanningTimeSpan item = new PlanningTimeSpan();
            if (data != null)
            {
                item.Begin = data.Begin;
                if (data.Closed != null && data.Closed.HasValue)
                {
                    item.Closed = data.Closed.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial PlanningTimeSpan for an update. Begin and Closed each need a present value and
        /// their name listed, so Begin is optional here although creation copies it directly.
        /// </summary>
        public static PlanningTimeSpan ToPlanningTimeSpan(this PlanningTimeSpanData data, IEnumerable<string> modifiedProperties)
        {
            PlanningTimeSpan item = new PlanningTimeSpan();
            if (data != null)
            {
                if (data.Begin != null && data.Begin.HasValue && modifiedProperties.Contains("Begin"))
                {
                    item.Begin = data.Begin.Value;
                }
                if (data.Closed != null && data.Closed.HasValue && modifiedProperties.Contains("Closed"))
                {
                    item.Closed = data.Closed.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a PlanningSpecialDay from creation data. Day, Month, Year, OpenBegin, OpenEnd and
        /// Closed are each copied only when present. No cross-field check is made between Day,
        /// Month and Year.
        /// </summary>
        public static PlanningSpecialDay ToPlanningSpecialDay(this PlanningSpecialDayCreationData data)
        {
            PlanningSpecialDay item = new PlanningSpecialDay();
            if (data != null)
            {
                if (data.Day != null && data.Day.HasValue)
                {
                    item.Day = data.Day.Value;
                }
                if (data.Month != null && data.Month.HasValue)
                {
                    item.Month = data.Month.Value;
                }
                if (data.Year != null && data.Year.HasValue)
                {
                    item.Year = data.Year.Value;
                }
                if (data.OpenBegin != null && data.OpenBegin.HasValue)
                {
                    item.OpenBegin = data.OpenBegin.Value;
                }
                if (data.OpenEnd != null && data.OpenEnd.HasValue)
                {
                    item.OpenEnd = data.OpenEnd.Value;
                }
                if (data.Closed != null && data.Closed.HasValue)
                {
                    item.Closed = data.Closed.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial PlanningSpecialDay for an update. Each of the six fields needs a present value
        /// and its exact name listed, independently of the others.
        /// </summary>
        public static PlanningSpecialDay ToPlanningSpecialDay(this PlanningSpecialDayData data, IEnumerable<string> modifiedProperties)
        {
            PlanningSpecialDay item = new PlanningSpecialDay();
            if (data != null)
            {
                if (data.Day != null && data.Day.HasValue && modifiedProperties.Contains("Day"))
                {
                    item.Day = data.Day.Value;
                }
                if (data.Month != null && data.Month.HasValue && modifiedProperties.Contains("Month"))
                {
                    item.Month = data.Month.Value;
                }
                if (data.Year != null && data.Year.HasValue && modifiedProperties.Contains("Year"))
                {
                    item.Year = data.Year.Value;
                }
                if (data.OpenBegin != null && data.OpenBegin.HasValue && modifiedProperties.Contains("OpenBegin"))
                {
                    item.OpenBegin = data.OpenBegin.Value;
                }
                if (data.OpenEnd != null && data.OpenEnd.HasValue && modifiedProperties.Contains("OpenEnd"))
                {
                    item.OpenEnd = data.OpenEnd.Value;
                }
                if (data.Closed != null && data.Closed.HasValue && modifiedProperties.Contains("Closed"))
                {
                    item.Closed = data.Closed.Value;
                }
            }
            return item;
        }


        /// <summary>
        /// Builds a Phone from creation data. Seven text fields and the optional AssociatedAgent
        /// link come first, then Registration selects which location or gateway links apply. The
        /// three optional flags come last.
        /// </summary>
        public static Phone ToPhone(this PhoneCreationData data)
        {
            Phone item = new Phone();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
                item.ShortCode = data.ShortCode;
                item.Address = data.Address;
                item.CallerIdentification = data.CallerIdentification;
                item.MacAddress = data.MacAddress;
                item.UserAgent = data.UserAgent;
                if (data.AssociatedAgent != null && data.AssociatedAgent.HasValue)
                {
                    item.AssociatedAgent = new AgentSummary()
                    {
                        Id = data.AssociatedAgent.Value.Id,
                        Uri = data.AssociatedAgent.Value.Uri,
                    };
                }
                item.Registration = data.Registration;
                // Integrated sets Location. Gateway sets Resource and Carrier, plus ExternalLine
                // if present. Sip sets Location plus ExternalLine if present. Any other
                // registration value sets none of these. The chosen case reads its links with
                // .Value and no presence test, so creation data is expected to carry the links its
                // registration type uses.
                switch (item.Registration)
                {
                    case (PhoneRegistrationType.Integrated):
                        item.Location = new LocationSummary()
                        {
                            Id = data.Location.Value.Id, 
                            Uri = data.Location.Value.Uri
                        };
                        break;
                    case (PhoneRegistrationType.Gateway):
                        item.Resource = new ResourceSummary()
                        {
                            Id = data.Resource.Value.Id,
                            Uri = data.Resource.Value.Uri,
                        };
                        item.Carrier = new CarrierSummary()
                        {
                            Id = data.Carrier.Value.Id,
                            Uri = data.Carrier.Value.Uri,
                        };
                        if (data.ExternalLine != null && data.ExternalLine.HasValue)
                        {
                            item.ExternalLine = data.ExternalLine.Value;
                        }
                        break;
                    case (PhoneRegistrationType.Sip):
                        item.Location = new LocationSummary() 
                        { 
                            Id = data.Location.Value.Id, 
                            Uri = data.Location.Value.Uri 
                        };
                        if (data.ExternalLine != null && data.ExternalLine.HasValue)
                        {
                            item.ExternalLine = data.ExternalLine.Value;
                        }
                        break;
                }
                // The three flags are handled after the switch, so they apply whatever the
                // registration type.
                if (data.KeepConnected != null && data.KeepConnected.HasValue)
                {
                    item.KeepConnected = data.KeepConnected.Value;
                }
                if (data.IntegratedSoftphone != null && data.IntegratedSoftphone.HasValue)
                {
                    item.IntegratedSoftphone = data.IntegratedSoftphone.Value;
                }
                if (data.AutoAnswer != null && data.AutoAnswer.HasValue)
                {
                    item.AutoAnswer = data.AutoAnswer.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial Phone for an update. Text fields and AssociatedAgent follow the key
        /// list. The registration-dependent links are handled only inside the Registration block,
        /// and the three flags need their key and a present value.
        /// </summary>
        public static Phone ToPhone(this PhoneData data, IEnumerable<string> modifiedProperties)
        {
            Phone item = new Phone();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                if (modifiedProperties.Contains("ShortCode"))
                    item.ShortCode = data.ShortCode;

                if (modifiedProperties.Contains("Address"))
                    item.Address = data.Address;

                if (modifiedProperties.Contains("CallerIdentification"))
                    item.CallerIdentification = data.CallerIdentification;

                if (modifiedProperties.Contains("MacAddress"))
                    item.MacAddress = data.MacAddress;

                if (modifiedProperties.Contains("UserAgent"))
                    item.UserAgent = data.UserAgent;

                if (modifiedProperties.Contains("AssociatedAgent"))
                {
                    if (data.AssociatedAgent != null && data.AssociatedAgent.HasValue)
                    {
                        item.AssociatedAgent = new AgentSummary()
                        {
                            Id = data.AssociatedAgent.Value.Id,
                            Uri = data.AssociatedAgent.Value.Uri,
                        };
                    }
                }
                // Location, Resource, Carrier and ExternalLine are reachable only when
                // "Registration" is listed and present. For example, keys ["Location"] with a
                // Location value but without "Registration" leave item.Location unset.
                if (modifiedProperties.Contains("Registration"))
                {
                    if (data.Registration != null && data.Registration.HasValue)
                    {
                        item.Registration = data.Registration.Value;

                        // The switch uses the newly supplied registration, so only the links for
                        // that type are considered. A Gateway update ignores a listed "Location".
                        switch (item.Registration)
                        {
                            case (PhoneRegistrationType.Integrated):
                                // Unlike the creation path, each link here is optional and needs
                                // both its key and a present value.
                                if (modifiedProperties.Contains("Location"))
                                {
                                    if (data.Location != null && data.Location.HasValue)
                                    {
                                        item.Location = new LocationSummary()
                                        {
                                            Id = data.Location.Value.Id,
                                            Uri = data.Location.Value.Uri,
                                        };
                                    }
                                }
                                break;
                            case (PhoneRegistrationType.Gateway):
                                if (modifiedProperties.Contains("Resource"))
                                {
                                    if (data.Resource != null && data.Resource.HasValue)
                                    {
                                        item.Resource = new ResourceSummary()
                                        {
                                            Id = data.Resource.Value.Id,
                                            Uri = data.Resource.Value.Uri,
                                        };
                                    }
                                }
                                if (modifiedProperties.Contains("Carrier"))
                                {
                                    if (data.Carrier != null && data.Carrier.HasValue)
                                    {
                                        item.Carrier = new CarrierSummary()
                                        {
                                            Id = data.Carrier.Value.Id,
                                            Uri = data.Carrier.Value.Uri,
                                        };
                                    }
                                }
                                if (modifiedProperties.Contains("ExternalLine"))
                                {
                                    if (data.ExternalLine != null && data.ExternalLine.HasValue)
                                    {
                                        item.ExternalLine = data.ExternalLine.Value;
                                    }
                                }
                                break;
                            case (PhoneRegistrationType.Sip):
                                if (modifiedProperties.Contains("Location"))
                                {
                                    if (data.Location != null && data.Location.HasValue)
                                    {
                                        item.Location = new LocationSummary()
                                        {
                                            Id = data.Location.Value.Id,
                                            Uri = data.Location.Value.Uri,
                                        };
                                    }
                                }
                                if (modifiedProperties.Contains("ExternalLine"))
                                {
                                    if (data.ExternalLine != null && data.ExternalLine.HasValue)
                                    {
                                        item.ExternalLine = data.ExternalLine.Value;
                                    }
                                }
                                break;
                        }
                    }
                }
                if (modifiedProperties.Contains("KeepConnected"))
                {
                    if (data.KeepConnected != null && data.KeepConnected.HasValue)
                    {
                        item.KeepConnected = data.KeepConnected.Value;
                    }
                }
                if (modifiedProperties.Contains("IntegratedSoftphone"))
                {
                    if (data.IntegratedSoftphone != null && data.IntegratedSoftphone.HasValue)
                    {
                        item.IntegratedSoftphone = data.IntegratedSoftphone.Value;
                    }
                }
                if (modifiedProperties.Contains("AutoAnswer"))
                {
                    if (data.AutoAnswer != null && data.AutoAnswer.HasValue)
                    {
                        item.AutoAnswer = data.AutoAnswer.Value;
                    }
                }
            }
            return item;
        }


        /// <summary>
        /// Builds a partial Plugin for an update. Settings is copied when listed, and Started needs
        /// its key and a present value. There is no creation-data counterpart in this class.
        /// </summary>
        public static Plugin ToPlugin(this PluginData data, IEnumerable<string> modifiedProperties)
        {
            Plugin item = new Plugin();

            if (data != null)
            {
                // Settings is assigned as given once listed, so a null in data clears it on the
                // returned object.
                if (modifiedProperties.Contains("Settings"))
                    item.Settings = data.Settings;

                if (modifiedProperties.Contains("Started"))
                {
                    if (data.Started != null && data.Started.HasValue)
                    {
                        item.Started = data.Started.Value;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Builds an AddressBook from creation data by copying Description and GroupKey. Null data
        /// yields an empty AddressBook.
        /// </summary>
        public static AddressBook ToAddressBook(this AddressBookCreationData data)
        {
            AddressBook item = new AddressBook();

            if (data != null)
            {
                item.Description = data.Description;
                item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Partial AddressBook for an update. Description and GroupKey are each copied only when
        /// their exact name is listed.
        /// </summary>
        public static AddressBook ToAddressBook(this AddressBookData data, IEnumerable<string> modifiedProperties)
        {
            AddressBook item = new AddressBook();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;
            }
            return item;
        }

        /// <summary>
        /// Builds an AddressBookEntry from creation data. Description, ShortCode, Category,
        /// Sequence and Type are copied as given, then Type decides which target or contact fields
        /// are read. Availability is unwrapped last when present.
        /// </summary>
        public static AddressBookEntry ToAddressBookEntry(this AddressBookEntryCreationData data)
        {
            AddressBookEntry item = new AddressBookEntry();

            if (data != null)
            {
                item.Description = data.Description;
                item.ShortCode = data.ShortCode;
                item.Category = data.Category;
                item.Sequence = data.Sequence;
                item.Type = data.Type;
                // The single Target property receives a different summary type per entry type:
                // AgentSummary for Agent, QueueSummary for Queue, ActivitySummary for
                // LongListeningActivity and TeamSummary for Team. ExternalLine entries take Phone,
                // Email and IMAddress instead, and any other type gets no target at all.
                switch (item.Type)
                {
                    case (AddressBookEntryType.Agent):
                        if (data.Target != null && data.Target.HasValue)
                        {
                            item.Target = new AgentSummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        break;
                    case (AddressBookEntryType.Queue):
                        if (data.Target != null && data.Target.HasValue)
                        {
                            item.Target = new QueueSummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        break;
                    case (AddressBookEntryType.LongListeningActivity):
                        if (data.Target != null && data.Target.HasValue)
                        {
                            item.Target = new ActivitySummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        // ActivityClosedBehavior is read only for LongListeningActivity entries,
                        // so the same value on another type is dropped.
                        if (data.ActivityClosedBehavior != null && data.ActivityClosedBehavior.HasValue)
                        {
                            item.ActivityClosedBehavior = data.ActivityClosedBehavior.Value;
                        }
                        break;
                    // ExternalLine entries copy the three contact strings as given, nulls
                    // included, and no Target is set.
                    case (AddressBookEntryType.ExternalLine):
                        item.Phone = data.Phone;
                        item.Email = data.Email;
                        item.IMAddress = data.IMAddress;
                        break;
                    case (AddressBookEntryType.Team):
                        if (data.Target != null && data.Target.HasValue)
                        {
                            item.Target = new TeamSummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        break;
                }
                if (data.Availability != null && data.Availability.HasValue)
                {
                    item.Availability = data.Availability.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a partial AddressBookEntry for an update. Text fields follow the key list,
        /// Sequence and Type need a listed key and a present value, and the type switch then picks
        /// which target keys to honour.
        /// </summary>
        public static AddressBookEntry ToAddressBookEntry(this AddressBookEntryData data, IEnumerable<string> modifiedProperties)
        {
            AddressBookEntry item = new AddressBookEntry();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ShortCode"))
                    item.ShortCode = data.ShortCode;

                if (modifiedProperties.Contains("Category"))
                    item.Category = data.Category;

                // Sequence and Type are optional here, although the creation converter copies them
                // directly.
                if (data.Sequence != null && data.Sequence.HasValue && modifiedProperties.Contains("Sequence"))
                    item.Sequence = data.Sequence.Value;

                if (data.Type != null && data.Type.HasValue && modifiedProperties.Contains("Type"))
                    item.Type = data.Type.Value;

                // The switch reads item.Type, which was set above only when "Type" was listed and
                // present. Otherwise it holds the new entry's default type, and the branch for
                // that default is the one taken.
                switch (item.Type)
                {
                    case (AddressBookEntryType.Agent):
                        // Target keys are named after the entry type, not "Target": "Agent",
                        // "Queue", "Activity" and "Team". Updating an Agent entry's target
                        // therefore needs "Agent" listed along with a present Target, and "Type"
                        // as well unless the default type is already Agent.
                        if (data.Target != null && data.Target.HasValue && modifiedProperties.Contains("Agent"))
                        {
                            item.Target = new AgentSummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        break;
                    case (AddressBookEntryType.Queue):
                        if (data.Target != null && data.Target.HasValue && modifiedProperties.Contains("Queue"))
                        {
                            item.Target = new QueueSummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        break;
                    case (AddressBookEntryType.LongListeningActivity):
                        // The LongListeningActivity branch checks "Activity" for the target and
                        // "ActivityClosedBehavior" for the behaviour, so either can change alone.
                        if (data.Target != null && data.Target.HasValue && modifiedProperties.Contains("Activity"))
                        {
                            item.Target = new ActivitySummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        if (data.ActivityClosedBehavior != null && data.ActivityClosedBehavior.HasValue && modifiedProperties.Contains("ActivityClosedBehavior"))
                            item.ActivityClosedBehavior = data.ActivityClosedBehavior.Value;
                        break;
                    case (AddressBookEntryType.ExternalLine):
                        // ExternalLine contact fields need only their own names. A listed "Email"
                        // with a null value clears Email on the result.
                        if (modifiedProperties.Contains("Phone"))
                            item.Phone = data.Phone;

                        if (modifiedProperties.Contains("Email"))
                            item.Email = data.Email;

                        if (modifiedProperties.Contains("IMAddress"))
                            item.IMAddress = data.IMAddress;
                        break;
                    case (AddressBookEntryType.Team):
                        if (data.Target != null && data.Target.HasValue && modifiedProperties.Contains("Team"))
                        {
                            item.Target = new TeamSummary()
                            {
                                Id = data.Target.Value.Id,
                                Uri = data.Target.Value.Uri,
                            };
                        }
                        break;
                }
                // Availability is handled after the switch, so it applies to every entry type,
                // provided it is listed and present.
                if (data.Availability != null && data.Availability.HasValue && modifiedProperties.Contains("Availability"))
                {
                    item.Availability = data.Availability.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Builds a Role from creation data. Description, ExternalData and GroupKey are copied as
        /// given, and NoAllowedMeansDenied only when present.
        /// </summary>
        public static Role ToRole(this RoleCreationData data)
        {
            Role item = new Role();

            if (data != null)
            {
                item.Description = data.Description;
                item.ExternalData = data.ExternalData;
                item.GroupKey = data.GroupKey;
                // An absent NoAllowedMeansDenied leaves the new Role's default, since no fallback
                // value is applied here.
                if (data.NoAllowedMeansDenied != null && data.NoAllowedMeansDenied.HasValue)
                {
                    item.NoAllowedMeansDenied = data.NoAllowedMeansDenied.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Partial Role for an update. The three text fields need only their key, and
        /// NoAllowedMeansDenied needs its key and a present value.
        /// </summary>
        public static Role ToRole(this RoleData data, IEnumerable<string> modifiedProperties)
        {
            Role item = new Role();

            if (data != null)
            {
                if (modifiedProperties.Contains("Description"))
                    item.Description = data.Description;

                if (modifiedProperties.Contains("ExternalData"))
                    item.ExternalData = data.ExternalData;

                if (modifiedProperties.Contains("GroupKey"))
                    item.GroupKey = data.GroupKey;

                // Listing "NoAllowedMeansDenied" with no value writes nothing, so the flag keeps
                // the new Role's default.
                if (modifiedProperties.Contains("NoAllowedMeansDenied"))
                {
                    if (data.NoAllowedMeansDenied != null && data.NoAllowedMeansDenied.HasValue)
                    {
                        item.NoAllowedMeansDenied = data.NoAllowedMeansDenied.Value;
                    }
                }
            }
            return item;
        }
    }
}
