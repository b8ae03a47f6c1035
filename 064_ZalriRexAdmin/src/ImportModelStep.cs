/*
 * Describes one ordered step of an import model, stored in the ImportModelSteps table. Id and
 * Sequence together form the primary key, so one Id can hold many steps told apart by Sequence,
 * and each step carries a command string.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using ZalriRex.Data;
namespace ZalriRex.Admin
{
	[Serializable]
	[DBSerializable("ImportModelSteps", Description = "Defines import model steps" )]
	public class ImportModelStep : AdminObject
	{
		public ImportModelStep() : base() {}
		public ImportModelStep(SerializationInfo info, StreamingContext context) : base(info, context) {}
        #region Properties
        private string m_Id;
        /// <summary>
        /// Declared the same way as ImportModel.Id, so ids compare byte-wise under binary collation
        /// and are padded as char(32).
        /// </summary>
        [DBSerializableField(32, Collate = "Latin1_General_BIN", FieldType = System.Data.SqlDbType.Char, Nullable = false, Description = "Import model unique identifier.")]
		[DBPrimaryKeyField(Ordinal = 0)]
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
		
		private int m_Sequence;
		/// <summary>
		/// Second key column, so a repeated Sequence under the same Id would duplicate the
		/// composite key.
		/// </summary>
		[DBPrimaryKeyField(Ordinal = 1)]
		[DBSerializableField( Description="Sequence order", Nullable = false)]
		public int Sequence
		{
			get { return m_Sequence; }
			set { m_Sequence = value; }
		}

		private string m_Command;
		[DBSerializableField( -1, Description="Import model command." )]
		public string Command
		{
			get { return m_Command; }
			set { m_Command = value; }
		}

		#endregion

		public override bool Equals(object obj)
		{
			return base.Equals (obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
		protected override string FullTypeName
		{
			get 
			{
				return "ZalriRex.Admin.ImportModelStep";
			}
		}
	}
}
