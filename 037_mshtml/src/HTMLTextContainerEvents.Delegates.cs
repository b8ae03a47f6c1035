using System.Runtime.InteropServices;

namespace mshtml 
{

    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmousedownEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmouseenterEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmouseleaveEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmousemoveEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmouseoutEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmouseoverEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmouseupEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onmousewheelEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmoveEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onmoveendEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onmovestartEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onpageEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onpasteEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onpropertychangeEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onreadystatechangeEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onresizeEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onresizeendEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onresizestartEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onrowenterEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onrowexitEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onrowsdeleteEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onrowsinsertedEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onscrollEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onselectEventHandler();


    /// <summary>
    /// Supporting delegate type
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onselectstartEventHandler();
}
