using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// The Previous / Next / Finish bar of a wizard window. Its steps are the grids of the window's
    /// "AddWizard" grid (the wizard's parent, or a sibling of it of that name, "addWizard" too), in
    /// order, from "Start" to "End": one is shown at a time. Next raises WizardStepChanging and shows
    /// the next step; Finish, on the last step, raises WizardFinished; PreviousClick shows the step
    /// before (windows call it to step back when a check fails).
    /// </summary>
    public class WizardControl : UserControl
    {
        public static readonly RoutedEvent WizardStepChangingEvent =
            EventManager.RegisterRoutedEvent("WizardStepChanging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardControl));

        public static readonly RoutedEvent WizardFinishedEvent =
            EventManager.RegisterRoutedEvent("WizardFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardControl));

        public event RoutedEventHandler WizardStepChanging
        {
            add { AddHandler(WizardStepChangingEvent, value); }
            remove { RemoveHandler(WizardStepChangingEvent, value); }
        }

        public event RoutedEventHandler WizardFinished
        {
            add { AddHandler(WizardFinishedEvent, value); }
            remove { RemoveHandler(WizardFinishedEvent, value); }
        }

        private readonly Button m_Previous = new Button { Content = "< Previous", MinWidth = 75, Margin = new Thickness(3) };
        private readonly Button m_Next = new Button { Content = "Next >", MinWidth = 75, Margin = new Thickness(3) };
        private readonly Button m_Finish = new Button { Content = "Finish", MinWidth = 75, Margin = new Thickness(3) };
        private readonly List<UIElement> m_Steps = new List<UIElement>();
        private int m_Current = -1;

        public WizardControl()
        {
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            bar.Children.Add(m_Previous);
            bar.Children.Add(m_Next);
            bar.Children.Add(m_Finish);
            Content = bar;
            m_Previous.Click += PreviousClick;
            m_Next.Click += (s, e) =>
            {
                RaiseEvent(new RoutedEventArgs(WizardStepChangingEvent, this));
                ShowStep(m_Current + 1);
            };
            m_Finish.Click += (s, e) => RaiseEvent(new RoutedEventArgs(WizardFinishedEvent, this));
            Loaded += (s, e) => { if (m_Current < 0) FindSteps(); };
        }

        public int CurrentStep { get { return m_Current; } }

        public void PreviousClick(object sender, RoutedEventArgs e)
        {
            ShowStep(m_Current - 1);
        }

        private void FindSteps()
        {
            Panel parent = Parent as Panel;
            Panel steps = parent;
            if (parent != null)
                foreach (UIElement child in parent.Children)
                    if (child is Panel && (((Panel)child).Name == "AddWizard" || ((Panel)child).Name == "addWizard"))
                        steps = (Panel)child;
            if (steps != null)
                foreach (UIElement child in steps.Children)
                    if (child is Grid && child != this)
                        m_Steps.Add(child);
            ShowStep(0);
        }

        private void ShowStep(int index)
        {
            if (index < 0 || index >= m_Steps.Count)
                return;
            m_Current = index;
            for (int i = 0; i < m_Steps.Count; i++)
                m_Steps[i].Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
            m_Previous.IsEnabled = index > 0;
            m_Next.IsEnabled = index < m_Steps.Count - 1;
            m_Finish.IsEnabled = index == m_Steps.Count - 1;
        }
    }

    /// <summary>
    /// The client's list box, as the reporting dialog shows the columns in.
    /// </summary>
    public class BelnoliaAdvListBox : ListBox
    {
    }
}
