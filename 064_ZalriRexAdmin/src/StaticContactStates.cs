using System;

namespace ZalriRex.Admin
{
#if false // Repeats the StaticContactStates of StaticOtherEnums.cs; kept out of the build.
    /// <summary>
    /// Static definition table. Defines contact states.
    /// </summary>
    [Serializable]
    [ZalriRex.Data.DBSerializable(Description = "Static definition table. Defines contact states.", TableName = "EnumContactStates")]
    public class StaticContactStates
    {
        /// <summary>
        /// Instanciates a new contact state.
        /// </summary>
        /// <param name="val">Int value of contact states</param>
        public StaticContactStates(ZalriRex.ContactState val)
        {
            // The id is the integer value of ContactState, so reordering or renumbering that enum
            // changes stored keys.
            this.m_Id = (int)val;
            // The text comes from a non-public static resource named "ContactState" plus the
            // member name. A missing resource makes this call throw.
            this.m_Description = typeof(ZalriRex.Admin.Resources).InvokeMember(
                typeof(ZalriRex.ContactState).Name + val.ToString(),
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic,
                null, null, null).ToString();
        }

        #region Properties

        private int m_Id;
        /// <summary>
        /// Gets or sets the contact state unique identifier.
        /// </summary>
        [ZalriRex.Data.DBPrimaryKeyField]
        [ZalriRex.Data.DBSerializableField(Description = "Contact state unique identifier.", Nullable = false)]
        public int Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        /// <summary>
        /// Not nullable and limited to 50 characters, so every resource text must fit.
        /// </summary>
        private string m_Description;
        /// <summary>
        /// Gets or sets the contact state description.
        /// </summary>
        [ZalriRex.Data.DBSerializableField(Length = 50, Description = "Contact state description or name.", Nullable = false)]
        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

        #endregion
    }
#endif
}
