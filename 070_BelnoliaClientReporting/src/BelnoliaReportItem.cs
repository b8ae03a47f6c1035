namespace Belnolia.Client.Reporting
{
    /// <summary>
    /// A report of the reporting client, known by its name.
    /// </summary>
    public class BelnoliaReportItem
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The columns a report shows, as DlgSelectColumns lets the user choose them.
    /// </summary>
    public class DisplayList : System.Collections.ObjectModel.ObservableCollection<string>
    {
    }
}
