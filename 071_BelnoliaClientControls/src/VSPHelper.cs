/*
 * Exposes a virtualization flag for binding. The value is held in a static field, so every
 * instance reads the same setting, and the setter raises PropertyChanged for IsVirtualizing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Belnolia.Client.Controls
{
        public class VSPHelper : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Static, so a set through one instance changes what all instances return, but only
            /// that instance's PropertyChanged subscribers are notified.
            /// </summary>
            static bool m_IsVirtualizing = false;
            public bool IsVirtualizing
            {
                get
                {
                    return m_IsVirtualizing;
                }
                set
                {
                    m_IsVirtualizing = value;
                    // Raised on every set, even when the new value equals the old one.
                    FirePropertyChanged("IsVirtualizing");
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void FirePropertyChanged(String property)
            {
                if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    
}
