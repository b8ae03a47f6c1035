using System;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// The embedded browser of the agent client (WebView2Wrapper), as a browser extension sees it.
    /// </summary>
    public interface IBelnoliaBrowser
    {
        event NavigatingEventHandler Navigating;

        event SourceChangedEventHandler SourceChanged;

        event TitleChangedEventHandler TitleChanged;
    }

    /// <summary>
    /// A plug-in of the embedded browser, created by type name (client setting "BrowserExtension")
    /// with the browser, the client's link and the contact; disposed when the browser detaches.
    /// </summary>
    public interface IBrowserExtension : IDisposable
    {
    }

    public delegate void NavigatingEventHandler(object sender, NavigatingEventArgs e);

    public delegate void SourceChangedEventHandler(object sender, SourceChangedEventArgs e);

    public delegate void TitleChangedEventHandler(object sender, TitleChangedEventArgs e);

    /// <summary>
    /// A navigation about to start; a handler sets Cancel to stop it.
    /// </summary>
    public class NavigatingEventArgs : EventArgs
    {
        public string Uri { get; set; }

        public bool IsUserInitiated { get; set; }

        public bool Cancel { get; set; }
    }

    public class SourceChangedEventArgs : EventArgs
    {
        public string Uri { get; set; }

        public bool IsNewDocument { get; set; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public string Uri { get; set; }

        public string Title { get; set; }
    }
}
