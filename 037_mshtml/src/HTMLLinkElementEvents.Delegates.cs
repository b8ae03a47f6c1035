#pragma warning disable 1591

namespace mshtml
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Handlers take no arguments, so any event detail has to be fetched by other means than the
    /// delegate's parameters.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onlosecaptureEventHandler();

     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmousedownEventHandler();

     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmouseenterEventHandler();

     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmouseleaveEventHandler();

     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmousemoveEventHandler();

     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmouseoutEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmouseoverEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmouseupEventHandler();
     /// <summary>
     /// Unlike most handlers here, this one returns a bool, which goes back to whoever raises the
     /// event; the movestart, paste, resizestart, rowexit and selectstart delegates share that
     /// shape.
     /// </summary>
     [ComVisible(false)]
    public delegate bool HTMLLinkElementEvents_onmousewheelEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmoveEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onmoveendEventHandler();
     [ComVisible(false)]
    public delegate bool HTMLLinkElementEvents_onmovestartEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onpageEventHandler();
     [ComVisible(false)]
    public delegate bool HTMLLinkElementEvents_onpasteEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onpropertychangeEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onreadystatechangeEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onresizeEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onresizeendEventHandler();
     [ComVisible(false)]
    public delegate bool HTMLLinkElementEvents_onresizestartEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onrowenterEventHandler();
     [ComVisible(false)]
    public delegate bool HTMLLinkElementEvents_onrowexitEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onrowsdeleteEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onrowsinsertedEventHandler();
     [ComVisible(false)]
    public delegate void HTMLLinkElementEvents_onscrollEventHandler();
     /// <summary>
     /// Keep the return type of each delegate as declared, because a handler has to match its
     /// delegate's signature to be attached.
     /// </summary>
     [ComVisible(false)]
    public delegate bool HTMLLinkElementEvents_onselectstartEventHandler();
}

#pragma warning restore 1591
