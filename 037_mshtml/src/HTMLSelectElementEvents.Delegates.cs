/*
 * Declares parameterless delegate types, one for each select-element event listed, which handler
 * methods must match to be attached to those events. None of them passes arguments. Most return
 * nothing, while the ones for mouse wheel, move start, paste, resize start, row exit and select
 * start return a bool to whatever invokes them.
 */
namespace mshtml
{
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    /// <summary>
    /// ComVisible(false), repeated on every delegate here, hides each type from COM registration
    /// and type library export.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onmousemoveEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onmouseoutEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onmouseoverEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onmouseupEventHandler();

    /// <summary>
    /// This returns bool, unlike the void mouse handlers above, so a handler must produce a value.
    /// If several handlers are combined, invoking the multicast delegate gives back only the last
    /// handler's result.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate bool HTMLSelectElementEvents_onmousewheelEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onmoveEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onmoveendEventHandler();

    /// <summary>
    /// Of the three move delegates, only this start one returns a value; the move and move-end
    /// handlers return nothing.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate bool HTMLSelectElementEvents_onmovestartEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onpageEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate bool HTMLSelectElementEvents_onpasteEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onpropertychangeEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onreadystatechangeEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onresizeEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onresizeendEventHandler();

    /// <summary>
    /// As with move, only resize start returns bool, while resize and resize end do not.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate bool HTMLSelectElementEvents_onresizestartEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onrowenterEventHandler();

    /// <summary>
    /// Row exit returns bool but row enter does not, so the handlers for this pair have different
    /// signatures.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate bool HTMLSelectElementEvents_onrowexitEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onrowsdeleteEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onrowsinsertedEventHandler();

    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void HTMLSelectElementEvents_onscrollEventHandler();

    /// <summary>
    /// A method bound to a bool delegate must return exactly bool, because bool is a value type.
    /// Changing any signature in this file breaks every handler bound to it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate bool HTMLSelectElementEvents_onselectstartEventHandler();

}
