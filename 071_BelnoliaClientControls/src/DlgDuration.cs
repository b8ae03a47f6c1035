using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// "Duration": a dialog that edits a duration in seconds as hours, minutes and, when shown,
    /// seconds, milliseconds and a sign. OK sets Duration and closes with DialogResult true.
    /// </summary>
    public class DlgDuration : Window
    {
        private readonly TextBox m_Hours = new TextBox { Width = 40 }, m_Minutes = new TextBox { Width = 30 },
            m_Seconds = new TextBox { Width = 30 }, m_Milliseconds = new TextBox { Width = 40 };
        private readonly CheckBox m_Negative = new CheckBox { Content = "-", VerticalAlignment = VerticalAlignment.Center };

        public DlgDuration()
        {
            Title = "Duration";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            StackPanel fields = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
            fields.Children.Add(m_Negative);
            fields.Children.Add(m_Hours);
            fields.Children.Add(new TextBlock { Text = ":" });
            fields.Children.Add(m_Minutes);
            fields.Children.Add(new TextBlock { Text = ":" });
            fields.Children.Add(m_Seconds);
            fields.Children.Add(new TextBlock { Text = "." });
            fields.Children.Add(m_Milliseconds);
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 70, Margin = new Thickness(5) };
            ok.Click += (s, e) => { Duration = Read(); DialogResult = true; };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, Width = 70, Margin = new Thickness(5) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel all = new StackPanel();
            all.Children.Add(fields);
            all.Children.Add(buttons);
            Content = all;
            Loaded += (s, e) => Show(Duration);
        }

        public bool ShowMilliseconds { get; set; }

        public bool ShowSeconds { get; set; }

        public bool ShowSign { get; set; }

        public decimal Duration { get; set; }

        private void Show(decimal seconds)
        {
            m_Negative.Visibility = ShowSign ? Visibility.Visible : Visibility.Collapsed;
            m_Seconds.Visibility = ShowSeconds ? Visibility.Visible : Visibility.Collapsed;
            m_Milliseconds.Visibility = ShowMilliseconds ? Visibility.Visible : Visibility.Collapsed;
            m_Negative.IsChecked = seconds < 0;
            TimeSpan span = TimeSpan.FromMilliseconds((double)Math.Round(Math.Abs(seconds) * 1000));
            m_Hours.Text = ((int)span.TotalHours).ToString(CultureInfo.CurrentCulture);
            m_Minutes.Text = span.Minutes.ToString("00", CultureInfo.CurrentCulture);
            m_Seconds.Text = span.Seconds.ToString("00", CultureInfo.CurrentCulture);
            m_Milliseconds.Text = span.Milliseconds.ToString("000", CultureInfo.CurrentCulture);
        }

        private decimal Read()
        {
            decimal hours, minutes, seconds = 0, milliseconds = 0;
            decimal.TryParse(m_Hours.Text, out hours);
            decimal.TryParse(m_Minutes.Text, out minutes);
            if (ShowSeconds) decimal.TryParse(m_Seconds.Text, out seconds);
            if (ShowMilliseconds) decimal.TryParse(m_Milliseconds.Text, out milliseconds);
            decimal total = hours * 3600 + minutes * 60 + seconds + milliseconds / 1000;
            return ShowSign && m_Negative.IsChecked == true ? -total : total;
        }
    }
}
