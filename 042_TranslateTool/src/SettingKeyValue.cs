using System.ComponentModel;

namespace TranslateTool
{
    /// <summary>
    /// One entry of the window's Settings: a language and whether its column shows (true at first).
    /// A change tells the Settings, whose indexer the column visibilities are bound to.
    /// </summary>
    public class SettingKeyValue : INotifyPropertyChanged
    {
        private readonly Settings m_Owner;
        private bool m_Value = true;

        public SettingKeyValue(Settings owner, string key)
        {
            m_Owner = owner;
            Key = key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; private set; }

        public bool Value
        {
            get { return m_Value; }
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                m_Owner.FirePropertyChanged("Item[]");
            }
        }
    }
}
