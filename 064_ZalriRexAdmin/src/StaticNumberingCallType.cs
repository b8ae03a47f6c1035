using System;

namespace ZalriRex.Admin
{
#if false // Repeats the StaticNumberingCallType of StaticOtherEnums.cs; kept out of the build.
    /// <summary>
    /// Static definition table. Defines numbering call type.
    /// </summary>
    [Serializable]
    [ZalriRex.Data.DBSerializable(Description = "Static definition table. Defines numbering call type.", TableName = "EnumNumberingCallType")]
    public class StaticNumberingCallType
    {
        /// <summary>
        /// Instanciates a new numbering call type
        /// </summary>
        /// <param name="val">Int value of numbering call type</param>
        public StaticNumberingCallType(ZalriRex.NumberingCallType val)
        {
            // The id is the integer value of NumberingCallType and serves as the primary key.
            this.m_Id = (int)val;
            // The text is looked up by reflection under "NumberingCallType" plus the member name.
            // Each enum member needs a matching non-public static resource.
            this.m_Description = typeof(ZalriRex.Admin.Resources).InvokeMember(
                typeof(ZalriRex.NumberingCallType).Name + val.ToString(),
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic,
                null, null, null).ToString();
        }

        #region Properties

        private int m_Id;
        /// <summary>
        /// Gets or sets the numbering call type unique identifier.
        /// </summary>
        [ZalriRex.Data.DBPrimaryKeyField]
        [ZalriRex.Data.DBSerializableField(Description = "Numbering call type unique identifier.", Nullable = false)]
        public int Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        /// <summary>
        /// Not nullable and limited to 50 characters.
        /// </summary>
        private string m_Description;
        /// <summary>
        /// Gets or sets the numbering call type description.
        /// </summary>
        [ZalriRex.Data.DBSerializableField(Length = 50, Description = "Numbering call type description or name.", Nullable = false)]
        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

        #endregion
    }
#endif
}
