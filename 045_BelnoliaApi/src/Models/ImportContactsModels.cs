/*
 * Serializable data contracts for importing contacts from a delimited source file into a campaign
 * activity and for reporting what an import did. ClassMapping registers them under "ImportInfo"
 * and "ImportAction".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models
{
#pragma warning disable CS1591

    #region Imports

    [Serializable]
    [DataContract]
    public sealed class ImportContactsInfo
    {
        [DataMember] public string CampaignId;
        [DataMember] public string Activityid;
        [DataMember] public string SourceFile;
        [DataMember] public string DecimalSeparator;
        /// <summary>
        /// ColumnsSeparator and StringDelimiter are chars, so an unset instance holds '\0' for
        /// both.
        /// </summary>
        [DataMember] public char ColumnsSeparator;
        [DataMember] public char StringDelimiter;
        [DataMember] public bool FirstRowContainsHeader;
        /// <summary>
        /// A System.Data.DataTable, so its schema and rows are serialized along with the other
        /// fields.
        /// </summary>
        [DataMember] public DataTable SourceTableProperties;
        [DataMember] public System.Collections.Generic.List<string> TargetFields;
        [DataMember] public IEnumerable<string> PreferredAgentAndTeamIds;
        [DataMember] public string ImportTag;
        [DataMember] public int MaxDialAttemps;
        [DataMember] public bool RemoveNonNumeric;
        [DataMember] public string PrefixToRemove;
        [DataMember] public string PrefixToAdd;
        [DataMember] public string SourceNumberFormat;
    }

    [Serializable]
    [DataContract]
    public class ImportContactsAction
    {
        [DataMember]
        public ImportContactsActionType ActionType { get; set; }

        [DataMember]
        public int AddedRecords { get; set; }

        [DataMember]
        public int AddedSequence { get; set; }
    }

    #endregion

#pragma warning restore CS1591
}
