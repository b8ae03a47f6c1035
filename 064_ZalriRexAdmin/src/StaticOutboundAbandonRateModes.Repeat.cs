using System;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Static definition table. Defines how to interpret outbound abandon rates
    /// </summary>
    [Serializable]
    [ZalriRex.Data.DBSerializable(Description = "Static definition table. Defines how to interpret the abandon rates.", TableName = "EnumOutboundAbandonRateModes")]
    public class StaticOutboundAbandonRateModes
    {
        /// <summary>
        /// Instanciates a new abandon rate mode
        /// </summary>
        /// <param name="val">Abandon rate mode value</param>
        public StaticOutboundAbandonRateModes(ZalriRex.AbandonRateMode val)
        {
            // The id is the enum's integer value, so renumbering AbandonRateMode changes the
            // primary key of existing rows.
            this.m_Id = (int)val;
            // The description is read by reflection from a non-public static resource property
            // named after the enum type plus the member name. Renaming a member without adding the
            // matching resource makes InvokeMember throw.
            this.m_Description = typeof(ZalriRex.Admin.Resources).InvokeMember(
                typeof(ZalriRex.AbandonRateMode).Name + val.ToString(),
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic,
                null, null, null).ToString();
        }

        #region Properties

        /// <summary>
        /// Primary key of the static table. The constructor fills it from the enum value.
        /// </summary>
        private int m_Id;
        /// <summary>
        /// Gets or sets the outbound abandon rate interpretation unique identifier.
        /// </summary>
        [ZalriRex.Data.DBPrimaryKeyField]
        [ZalriRex.Data.DBSerializableField(Description = "Outbound abandon rate interpretation unique identifier.", Nullable = false)]
        public int Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        /// <summary>
        /// Limited to 50 characters in the table and not nullable, so the resource text must fit
        /// and must exist.
        /// </summary>
        private string m_Description;
        /// <summary>
        /// Gets or sets the outbound abandon rate interpretation description.
        /// </summary>
        [ZalriRex.Data.DBSerializableField(Length = 50, Description = "Interpretation description.", Nullable = false)]
        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

        #endregion
    }
}
