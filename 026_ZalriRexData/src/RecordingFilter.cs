/*
 * Maps one row of the RecordingFilters table to an object: the attributes name the table and
 * describe each column, and the class only holds values. Each row is keyed by the pair UserId then
 * ObjectId and carries three boolean flags.
 */
using System;
using System.Data;

namespace ZalriRex.Data
{
    [DBSerializable(TableName = "RecordingFilters")]
    public class RecordingFilter
    {
        private string _UserId;
        private string _ObjectId;
        private bool _IsWritable;
        private bool _IsPower;
        private bool _IsFull;

        public RecordingFilter()
        {
        }

        /// <summary>
        /// Ordinal 0 puts UserId first in the composite key, and the binary collation makes key
        /// matches case-sensitive.
        /// </summary>
        [DBPrimaryKeyField(Ordinal = 0)]
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN")]
        public string UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }
        
        [DBPrimaryKeyField(Ordinal = 1)]
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN")]
        public string ObjectId
        {
            get { return _ObjectId; }
            set { _ObjectId = value; }
        }

        /// <summary>
        /// The column allows null, but the property is a plain bool, so a new object's flag starts
        /// as false.
        /// </summary>
        [DBSerializableField(Nullable = true)]
        public bool IsWritable
        {
            get { return _IsWritable; }
            set { _IsWritable = value; }
        }

        [DBSerializableField(Nullable = true)]
        public bool IsPower
        {
            get { return _IsPower; }
            set { _IsPower = value; }
        }

        [DBSerializableField(Nullable = true)]
        public bool IsFull
        {
            get { return _IsFull; }
            set { _IsFull = value; }
        }

    }
}
