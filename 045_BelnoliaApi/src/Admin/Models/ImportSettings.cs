/*
 * Describes a delimited-file import: where the file is and how to parse it (encoding, separator,
 * string delimiter, decimal separator, header row). It holds a per-column list that maps file
 * columns to campaign fields. It also holds options for the imported records: tag, activity,
 * dial-attempt limit, phone-number rewriting, preferred agents and source number format.
 * ImportResult carries the counts and sequence values returned for an import, with nullable
 * workflow counterparts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// FieldsImportSettings holds one of these per column. TargetField is nullable, so a column can
    /// be listed without naming a target.
    /// </summary>
    public class FieldImportSettings
    {
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The column name")]
        public string ColumnName { get; set; }

        [DataMember(Order = 1, IsRequired = true)]
        [Description("The column data type")]
        public DBType DataType { get; set; }

        /// <summary>
        /// The initializer sets false at construction, and DefaultValue only records that value as
        /// metadata.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if the column is related to a phone number (for phone number handling purpose)")]
        [DefaultValue(false)]
        public bool IsPhoneNumber { get; set; } = false;


        [DataMember(Order = 3, IsRequired = false)]
        [Description("Specifies the target field in campaign's data. Null value indicate that the field must not be imported.")]
        public Identifier? TargetField { get; set; }
    }

    public class ImportSettings
    {
        #region General settings
        /// <summary>
        /// This required Uri names an uploaded file rather than carrying the file contents.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("An upload reference used to specify the csv file to import")]
        public Uri FileReference { get; set; }

        /// <summary>
        /// It is optional and unset by default, and nothing in this class chooses an encoding when
        /// it is null.
        /// </summary>
        [DataMember(Order = 1, IsRequired = false)]
        [Description("Specifies how the file is encoded")]
        public string FileEncoding { get; set; }


        /// <summary>
        /// Unlike DefaultValue, these initializers give a new instance real values: a comma
        /// separator, a double-quote delimiter, a dot decimal separator and a header row.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]
        [Description("Specifies the character used as column seprator")]
        [DefaultValue(',')]
        public char Separator { get; set; } = ',';

        [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true)]
        [Description("Specifies the character used as string delimiter")]
        [DefaultValue('"')]
        public char StringDelimiter { get; set; } = '"';
        [DataMember(Order = 4, IsRequired = false, EmitDefaultValue = true)]
        [Description("Specifies the character used as decimal separator")]
        [DefaultValue('.')]
        public char DecimalSeparator { get; set; } = '.';

        [DataMember(Order = 5, IsRequired = false, EmitDefaultValue = true)]
        [Description("Specifies if first row contains header names")]
        [DefaultValue(true)]
        public bool FirstRowContainsHeader { get; set; } = true;
        #endregion

        #region Target fields
        [DataMember(Order = 6, IsRequired = true)]
        [Description("Describes fields in the file to be imported")]
        public List<FieldImportSettings> FieldsImportSettings { get; set; }
        #endregion
        [DataMember(Order = 7, IsRequired = false)]
        [Description("Specifies a tag associated with this import")]
        public string ImportTag { get; set; }

        [DataMember(Order = 8, IsRequired = false)]
        [Description("Specifies the activity associated with this import")]
        public Identifier? Activity { get; set; }

        /// <summary>
        /// It is nullable, so leaving it out is distinct from giving zero.
        /// </summary>
        [DataMember(Order = 9, IsRequired = false)]
        [Description("Specifies the maximum number of attemps that should be allowed to imported records")]
        public int? MaxDialAttempts { get; set; }
        
        [DataMember(Order = 10, IsRequired = false, EmitDefaultValue = true)]
        [Description("Specifies if non numeric characters must be removed from phone destinations")]
        [DefaultValue(false)]
        public bool RemoveNonNumeric { get; set; } = false;

        /// <summary>
        /// PrefixToRemove and PrefixToAdd are independent optional strings, and this class does not
        /// order or combine them with RemoveNonNumeric.
        /// </summary>
        [DataMember(Order = 11, IsRequired = false)]
        [Description("Specifies a prefix to remove from phone destinations")]
        public string PrefixToRemove { get; set; }

        [DataMember(Order = 12, IsRequired = false)]
        [Description("Specifies a prefix to be added to phone destination")]
        public string PrefixToAdd { get; set; }

        /// <summary>
        /// This is an optional list of agent identifiers, and the type allows both null and an
        /// empty list.
        /// </summary>
        [DataMember(Order = 13, IsRequired = false)]        
        [Description("The list of agents to be used as preferred agents for the imported records")]
        public List<Identifier> PreferredAgents { get; set; }

        [DataMember(Order = 14, IsRequired = false)]
        [Description("The number format of phone numbers in file to import")]
        public Identifier? SourceNumberFormat { get; set; }
    }

    /// <summary>
    /// RecordsAdded and Sequence are required ints. The workflow counts are nullable and optional,
    /// so they can be absent from a result.
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents import result")]
    public class ImportResult
    {
        [DataMember(Order = 0, IsRequired = true)]
        [Description("Data filter settings (to identify the affected records)")]
        public int RecordsAdded { get; set; }

        [DataMember(Order = 1, IsRequired = true)]
        [Description("Data filter settings (to identify the affected records)")]
        public int Sequence { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        [Description("Data filter settings (to identify the affected records)")]
        public int? WorkflowRecordsAdded { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        [Description("Data filter settings (to identify the affected records)")]
        public int? WorkflowSequence { get; set; }
    }
}
