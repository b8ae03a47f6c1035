/*
 * Builds a row of the EnumOutboundAbandonRateModes lookup table from an AbandonRateMode value. The
 * value's integer is the key. Its description is read by reflection from the Resources property
 * named AbandonRateMode plus the member name, which must exist or the constructor throws.
 */
using ZalriRex;
using ZalriRex.Data;
using System;

namespace ZalriRex.Admin
{
    [Serializable]
    [DBSerializableAttribute(Description = "Static definition table. Defines how to interpret the abandon rates.", TableName = "EnumOutboundAbandonRateModes")]
    public class StaticOutboundAbandonRateModes
    {
        private Int32 m_Id;
        private string m_Description;

        [DBPrimaryKeyField]
        [DBSerializableField(Description = "Outbound abandon rate interpretation unique identifier.", Nullable = false)]
        public Int32 Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        [DBSerializableField(Length = 50, Description = "Interpretation description.", Nullable = false)]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public StaticOutboundAbandonRateModes(AbandonRateMode val)
        {
            // Id follows the enum's numbering, so renumbering AbandonRateMode members changes the
            // stored keys.
            m_Id = (int)val;
            m_Description = typeof(Resources).InvokeMember(string.Format("{0}{1}", typeof(AbandonRateMode).Name, val.ToString()), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, null).ToString();
        }
    }
}
