/*
 * Maps one row of the ReportsFilters table, keyed like the recording filter by UserId then
 * ObjectId as fixed 32-character binary-collated columns, but with no flags, so a row only records
 * the pairing.
 */
using System;
using System.Data;

namespace ZalriRex.Data
{
    [DBSerializable(TableName = "ReportsFilters")]
    public class ReportFilter
    {
        private string _UserId;
        private string _ObjectId;

        public ReportFilter()
        {
        }

        [DBPrimaryKeyField(Ordinal = 0)]
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN")]
        public string UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }
        
        /// <summary>
        /// With ordinal 1, each UserId and ObjectId pair can appear once.
        /// </summary>
        [DBPrimaryKeyField(Ordinal = 1)]
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN")]
        public string ObjectId
        {
            get { return _ObjectId; }
            set { _ObjectId = value; }
        }


    }
}
