using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace Belnolia.Client.Admin.Reusable
{
    /// <summary>
    /// The state of a wizard dialog, its DataContext: the step it is on (counted from 1; Next counts
    /// up), the information line it shows, and the element a check found (SetDone).
    /// </summary>
    public class StepModel : INotifyPropertyChanged
    {
        private int m_CurrentStep = 1;
        private string m_Information;
        private string m_SearchedElement;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public int CurrentStep
        {
            get { return m_CurrentStep; }
            set { m_CurrentStep = value; FirePropertyChanged("CurrentStep"); }
        }

        public string Information
        {
            get { return m_Information; }
            set { m_Information = value; FirePropertyChanged("Information"); }
        }

        public string SearchedElement
        {
            get { return m_SearchedElement; }
            private set { m_SearchedElement = value; FirePropertyChanged("SearchedElement"); }
        }

        public void IncrementStep() { CurrentStep = m_CurrentStep + 1; }

        public void DecrementStep() { CurrentStep = m_CurrentStep - 1; }

        public void ResetStep() { CurrentStep = 1; }

        public void SetDone(string element)
        {
            SearchedElement = element;
            Information = "Done";
        }
    }

    /// <summary>
    /// The outcome of looking an element up: whether it was found, and its text.
    /// </summary>
    public class TryExtractElement
    {
        public TryExtractElement(bool success, string element)
        {
            Success = success;
            Element = element;
        }

        public bool Success { get; private set; }

        public string Element { get; private set; }
    }

    public static class ReusableExtensions
    {
        /// <summary>
        /// The text of the node at the path; "" when there is none.
        /// </summary>
        public static string GetNodeTextOrDefault(this XmlNode node, string path)
        {
            XmlNode found = node == null ? null : node.SelectSingleNode(path);
            return found == null ? string.Empty : found.InnerText;
        }

        /// <summary>
        /// Appends an element per value, named by its key.
        /// </summary>
        public static void AppendChildValues(this XmlNode node, IDictionary<string, string> values)
        {
            XmlDocument document = node as XmlDocument ?? node.OwnerDocument;
            foreach (KeyValuePair<string, string> value in values)
                node.AppendChild(document.CreateElement(value.Key)).InnerText = value.Value ?? string.Empty;
        }

        /// <summary>
        /// The text of a text or password box, read on its window's thread from another one.
        /// </summary>
        public static string GetTextCrossThreaded(this Control control, Dispatcher dispatcher)
        {
            return (string)dispatcher.Invoke(new Func<string>(() => control is PasswordBox ? ((PasswordBox)control).Password : ((TextBox)control).Text));
        }
    }
}
