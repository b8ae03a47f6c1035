/*
 * A User owns a name and a PersonalCalendar created with it. Group is a collection of users keyed
 * by UserName, so a user can be looked up by name and adding a second user with the same name
 * throws.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Belnolia.Agenda
{
    public class User
    {
        private string m_UserName;
        private PersonalCalendar m_Calendar;

        public User(string name)
        {
            m_UserName = name;
            m_Calendar = new PersonalCalendar();
        }

        public string UserName
        {
            get
            {
                return m_UserName;
            }
        }

        public PersonalCalendar Calendar
        {
            get
            { return m_Calendar; }
        }
    }

    public class Group : KeyedCollection<string, User>
    {
        public Group(string name)
        {
        }

        protected override string GetKeyForItem(User item)
        {
            return item.UserName;
        }
    }
}
