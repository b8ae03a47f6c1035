/*
 * Presents audio settings in a WPF dialog. The window exposes an AudioEndpointControl, the minimum
 * input and output levels, the input and output device lists, and translated choices for automatic
 * gain and echo cancellation. Every settable property raises PropertyChanged so that bound
 * controls refresh. Two converters serve the XAML: one turns a gain mode into the visibility of an
 * extra-gain control, and the other reads or writes one endpoint setting, picked by the converter
 * parameter. ConvertBack writes through the endpoint saved by the latest Convert call, so a write
 * only takes effect after a read has run on the same converter instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using ZDK_NET;

namespace Belnolia.Client.Softphone
{
    using System.Globalization;

    /// <summary>
    /// Interaction logic for ConfigurationDialog.xaml
    /// </summary>
    public partial class ConfigurationDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts null, so converters bound to AudioEndpointControl get null until a caller assigns
        /// an endpoint.
        /// </summary>
        ZDK_NET.AudioEndpointControl m_AudioEndpointControl = null;
        public ZDK_NET.AudioEndpointControl AudioEndpointControl
        {
            get
            {
                return m_AudioEndpointControl;
            }
            set
            {
                m_AudioEndpointControl = value;
                // Notifying here makes every binding that converts this endpoint read its settings
                // again from the new instance.
                FirePropertyChanged("AudioEndpointControl");
            }
        }

        double m_MinOutputLevel = 0.0;
        public double MinOutputLevel
        {
            get { return m_MinOutputLevel; }
            set { m_MinOutputLevel = value; FirePropertyChanged("MinOutputLevel"); }
        }

        double m_MinInputLevel = 0.0;
        public double MinInputLevel
        {
            get { return m_MinInputLevel; }
            set { m_MinInputLevel = value; FirePropertyChanged("MinInputLevel"); }
        }

        /// <summary>
        /// Static, so it is set up before any instance field initializer calls Translate while
        /// building the option lists below.
        /// </summary>
        private static Belnolia.TranslationContext TranslationContext = new Belnolia.TranslationContext("TaltaNoConfigDialog");

        private static string Translate(string text)
        {
            return TranslationContext.Translate(text);
        }

        /// <summary>
        /// Each tuple pairs an automatic gain mode with its translated label. The labels are
        /// translated once, when the dialog instance is created.
        /// </summary>
        private List<Tuple<AutomaticGainControlType, string>> m_AutomaticGainOptions = new List<Tuple<AutomaticGainControlType, string>>()
        {
            new Tuple<AutomaticGainControlType,string>(AutomaticGainControlType.Off, Translate("Off")),
            new Tuple<AutomaticGainControlType,string>(AutomaticGainControlType.SoftwareAnalog, Translate("SoftwareAnalog")),
            new Tuple<AutomaticGainControlType,string>(AutomaticGainControlType.SoftwareDigitalV1, Translate("SoftwareDigitalV1")),
            new Tuple<AutomaticGainControlType,string>(AutomaticGainControlType.SoftwareDigitalV2, Translate("SoftwareDigitalV2")),
            new Tuple<AutomaticGainControlType,string>(AutomaticGainControlType.SoftwareHybrid, Translate("SoftwareHybrid")),
            new Tuple<AutomaticGainControlType,string>(AutomaticGainControlType.Hardware,Translate("Hardware"))
        };

        public List<Tuple<AutomaticGainControlType, string>> AutomaticGainOptions
        {
            get
            {
                return m_AutomaticGainOptions;
            }
        }

        /// <summary>
        /// Pairs each echo cancellation mode with a translated label, built the same way as the
        /// gain options.
        /// </summary>
        private List<Tuple<EchoCancellationType, string>> m_EchoCancellationTypes = new List<Tuple<EchoCancellationType, string>>()
        {
            new Tuple<EchoCancellationType,string>(EchoCancellationType.Off,Translate("Off")),
            new Tuple<EchoCancellationType,string>(EchoCancellationType.Software, Translate("Software")),
            new Tuple<EchoCancellationType,string>(EchoCancellationType.Hardware,Translate("Hardware"))
        };
        public List<Tuple<EchoCancellationType, string>> EchoCancellationTypes
        {
            get
            {
                return m_EchoCancellationTypes;
            }
        }

        /// <summary>
        /// The text direction comes from the current culture and is set before InitializeComponent
        /// builds the controls.
        /// </summary>
        public ConfigurationDialog()
        {
            if (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult to true makes ShowDialog
            // return true.
            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false.
            Close();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChanged(string propertyName)
        {
            // Skips raising the event when nothing has subscribed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private List<Tuple<string, string>> m_OutputDevices = null;
        public List<Tuple<string, string>> OutputDevices
        {
            get
            {
                return m_OutputDevices;
            }
            set
            {
                m_OutputDevices = value;
                FirePropertyChanged("OutputDevices");
            }
        }
        private List<Tuple<string, string>> m_InputDevices = null;
        public List<Tuple<string, string>> InputDevices
        {
            get
            {
                return m_InputDevices;
            }
            set
            {
                m_InputDevices = value;
                FirePropertyChanged("InputDevices");
            }
        }
    }

    /// <summary>
    /// Shows or hides a control from an integer gain mode.
    /// </summary>
    public class AdditionalFixedGainConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Mode stays 0 when the value is null or is not a boxed int, because the failed cast
            // is caught. The result is then Collapsed.
            int mode = 0;
            try
            {
                mode = (int) value;
            }
            catch
            {
            }

            // Only the raw values 3 and 4 give Visible. For example, 2 gives Collapsed.
            if (mode == 3 || mode == 4)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new System.NotSupportedException();
        }
    }

    public class AudioEndpointControlConverter : IValueConverter
    {
        /// <summary>
        /// Shared by every binding that uses this converter instance, so the last Convert decides
        /// which endpoint ConvertBack writes to.
        /// </summary>
        private AudioEndpointControl m_AudioEndpointControl = null;

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Saved even when the cast gives null. A non-null value of another type then
                // throws on the first call, and the catch turns that into null.
                m_AudioEndpointControl = value as AudioEndpointControl;
                if (value != null && parameter != null)
                {
                    // output device
                    if (parameter.Equals("CurrentOutputDevice"))
                    {
                        // Returns the device name, and ConvertBack uses that name to look the
                        // device up again.
                        return m_AudioEndpointControl.GetCurrentOutputDevice().Name;
                    }
                    // input device
                    if (parameter.Equals("CurrentInputDevice"))
                    {
                        return m_AudioEndpointControl.GetCurrentInputDevice().Name;
                    }
                    // automatic gain
                    if (parameter.Equals("AutomaticGain"))
                    {
                        // The mode goes back to the binding as the enum value itself.
                        return m_AudioEndpointControl.GetAutomaticGainControlMode();
                    }
                    if (parameter.Equals("AutomaticGainAdditionalGain"))
                    {
                        // Returns the extra gain that goes with the current mode.
                        return m_AudioEndpointControl.GetAutomaticGainControlGain();
                    }
                }
            }
            catch
            {
            }
            // Returned for a null value or parameter, an unknown parameter, or any exception.
            return null;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (m_AudioEndpointControl != null && parameter != null)
                {
                    // output device
                    if (parameter.Equals("CurrentOutputDevice"))
                    {
                        // The selected value must be the device name. GetDeviceByName turns it
                        // back into a device.
                        m_AudioEndpointControl.SetCurrentOutputDevice(m_AudioEndpointControl.GetDeviceByName(value as string));
                    }
                    // input device
                    else if (parameter.Equals("CurrentInputDevice"))
                    {
                        m_AudioEndpointControl.SetCurrentInputDevice(m_AudioEndpointControl.GetDeviceByName(value as string));
                    }
                    // automatic gain
                    else if (parameter.Equals("AutomaticGain"))
                    {
                        // The setter takes both mode and gain, so the current gain is read and
                        // passed back unchanged.
                        m_AudioEndpointControl.SetAutomaticGainControlMode((AutomaticGainControlType)value, m_AudioEndpointControl.GetAutomaticGainControlGain());
                    }
                    else if (parameter.Equals("AutomaticGainAdditionalGain"))
                    {
                        // The value is expected as a boxed double, for example from a slider, and
                        // is narrowed to float. For example, 6.5 becomes 6.5f, and the current
                        // mode is kept.
                        m_AudioEndpointControl.SetAutomaticGainControlMode(m_AudioEndpointControl.GetAutomaticGainControlMode(), (float)(double)value);
                    }
                }
            }
            catch
            {
            }
            // The binding source gets the endpoint object, not the edited value. Exceptions are
            // swallowed, so a failed write leaves the endpoint unchanged without any error.
            return m_AudioEndpointControl;
        }
    }

}
