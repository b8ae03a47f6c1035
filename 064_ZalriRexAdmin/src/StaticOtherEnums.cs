/*
 * Builds rows for two lookup tables, EnumContactStates and EnumNumberingCallType, from enum
 * values. Each constructor stores the enum's integer value as Id and fetches the Description text
 * by reflection. The text comes from a static non-public property of Resources named after the
 * enum type and member. Each member therefore needs a matching resource, or the constructor
 * throws.
 */
using ZalriRex;
using ZalriRex.Data;
using System;

namespace ZalriRex.Admin
{
    [Serializable]
    [DBSerializableAttribute(Description = "Static definition table. Defines contact states.", TableName = "EnumContactStates")]
    public class StaticContactStates
    {
        private int m_Id;
        private string m_Description;

        [DBPrimaryKeyField]
        [DBSerializableField(Description = "Contact state unique identifier.", Nullable = false)]
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        [DBSerializableField(Length = 50, Description = "Contact state description or name.", Nullable = false)]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public StaticContactStates(ContactState val)
        {
            // The key follows the enum's numbering, so renumbering ContactState members changes
            // the stored Ids.
            m_Id = (int)val;
            // The property name is "ContactState" followed by the member name. InvokeMember with
            // GetProperty reads that property, and ToString turns its value into the description.
            m_Description = typeof(Resources).InvokeMember(string.Format("{0}{1}", typeof(ContactState).Name, val.ToString()), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, null).ToString();
        }
    }

    [Serializable]
    [DBSerializableAttribute(Description = "Static definition table. Defines numbering call type.", TableName = "EnumNumberingCallType")]
    public class StaticNumberingCallType
    {
        private int m_Id;
        private string m_Description;

        [DBPrimaryKeyField]
        [DBSerializableField(Description = "Numbering call type unique identifier.", Nullable = false)]
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        [DBSerializableField(Length = 50, Description = "Numbering call type description or name.", Nullable = false)]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public StaticNumberingCallType(NumberingCallType val)
        {
            m_Id = (int)val;
            // Same lookup as for contact states, with "NumberingCallType" as the prefix of the
            // resource property name.
            m_Description = typeof(Resources).InvokeMember(string.Format("{0}{1}", typeof(NumberingCallType).Name, val.ToString()), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, null).ToString();
        }
    }
}
