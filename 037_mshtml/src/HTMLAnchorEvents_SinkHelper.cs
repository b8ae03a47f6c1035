/*
 * Takes each anchor event as a call to a method of the mshtml.HTMLAnchorEvents interface and
 * passes it on to the delegate field for that event, if one is set. When the field is null, void
 * events are dropped and bool events return false; otherwise a bool event returns whatever the
 * delegate returns. The internal constructor sets the cookie field to zero and every delegate
 * field to null, so a new instance ignores all events until delegates are assigned. The event
 * methods share only these fields, and they can be called in any order.
 */
namespace mshtml
{
[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public sealed partial class HTMLAnchorEvents_SinkHelper : mshtml.HTMLAnchorEvents
{
    /// <summary>
    /// A void event has no result to report, so when no delegate is stored the call ends without
    /// doing anything.
    /// </summary>
    public void ondragleave()
    {
        // The null check is needed because invoking a null delegate throws NullReferenceException.
        // An exception thrown inside the delegate is not caught here and goes back to whoever
        // raised ondragleave.
        if (m_ondragleaveDelegate != null) m_ondragleaveDelegate();
    }
    /// <summary>
    /// A bool event passes the delegate's answer back to the caller. If several handlers are
    /// combined into one multicast delegate, only the last handler's return value comes back. For
    /// example, handlers returning true and then false give false.
    /// </summary>
    public bool ondrop()
    {
        if (m_ondropDelegate != null) return m_ondropDelegate();
        // This default applies when no handler is stored. A handler that returns false gives the
        // same result, so the caller cannot tell "no handler" apart from "handler answered false".
        return false;
    }
    public bool onbeforecut()
    {
        // This follows the same rule as ondrop: the delegate's result when a handler is set, and
        // false otherwise.
        if (m_onbeforecutDelegate != null) return m_onbeforecutDelegate();
        return false;
    }
    public bool oncut()
    {
        if (m_oncutDelegate != null) return m_oncutDelegate();
        return false;
    }
    public bool onbeforecopy()
    {
        if (m_onbeforecopyDelegate != null) return m_onbeforecopyDelegate();
        return false;
    }
    public bool oncopy()
    {
        if (m_oncopyDelegate != null) return m_oncopyDelegate();
        return false;
    }
    public bool onbeforepaste()
    {
        if (m_onbeforepasteDelegate != null) return m_onbeforepasteDelegate();
        return false;
    }
    public bool onpaste()
    {
        if (m_onpasteDelegate != null) return m_onpasteDelegate();
        return false;
    }
    /// <summary>
    /// The context-menu event is bool, so a stored handler's true or false is returned to the
    /// caller unchanged.
    /// </summary>
    public bool oncontextmenu()
    {
        if (m_oncontextmenuDelegate != null) return m_oncontextmenuDelegate();
        return false;
    }
    /// <summary>
    /// The row events (delete and insert) are void, so a missing handler simply makes them do
    /// nothing.
    /// </summary>
    public void onrowsdelete()
    {
        if (m_onrowsdeleteDelegate != null) m_onrowsdeleteDelegate();
    }
    public void onrowsinserted()
    {
        if (m_onrowsinsertedDelegate != null) m_onrowsinsertedDelegate();
    }
    public void oncellchange()
    {
        if (m_oncellchangeDelegate != null) m_oncellchangeDelegate();
    }
    /// <summary>
    /// Ready-state changes arrive with no arguments; the delegate gets nothing it could use to read
    /// the new state.
    /// </summary>
    public void onreadystatechange()
    {
        if (m_onreadystatechangeDelegate != null) m_onreadystatechangeDelegate();
    }
    public void onbeforeeditfocus()
    {
        if (m_onbeforeeditfocusDelegate != null) m_onbeforeeditfocusDelegate();
    }
    public void onlayoutcomplete()
    {
        if (m_onlayoutcompleteDelegate != null) m_onlayoutcompleteDelegate();
    }
    public void onpage()
    {
        if (m_onpageDelegate != null) m_onpageDelegate();
    }
    /// <summary>
    /// In each before/after pair, only the "before" method returns a value. Here that is
    /// onbeforedeactivate, while ondeactivate below is void. Only the first can hand a handler's
    /// answer back.
    /// </summary>
    public bool onbeforedeactivate()
    {
        if (m_onbeforedeactivateDelegate != null) return m_onbeforedeactivateDelegate();
        return false;
    }
    public bool onbeforeactivate()
    {
        if (m_onbeforeactivateDelegate != null) return m_onbeforeactivateDelegate();
        return false;
    }
    public void onmove()
    {
        if (m_onmoveDelegate != null) m_onmoveDelegate();
    }
    /// <summary>
    /// Control selection, move start and resize start all return bool. Their matching end events
    /// (onmoveend, onresizeend) are void.
    /// </summary>
    public bool oncontrolselect()
    {
        if (m_oncontrolselectDelegate != null) return m_oncontrolselectDelegate();
        return false;
    }
    public bool onmovestart()
    {
        if (m_onmovestartDelegate != null) return m_onmovestartDelegate();
        return false;
    }
    public void onmoveend()
    {
        if (m_onmoveendDelegate != null) m_onmoveendDelegate();
    }
    public bool onresizestart()
    {
        if (m_onresizestartDelegate != null) return m_onresizestartDelegate();
        return false;
    }
    public void onresizeend()
    {
        if (m_onresizeendDelegate != null) m_onresizeendDelegate();
    }
    public void onmouseenter()
    {
        if (m_onmouseenterDelegate != null) m_onmouseenterDelegate();
    }
    public void onmouseleave()
    {
        if (m_onmouseleaveDelegate != null) m_onmouseleaveDelegate();
    }
    /// <summary>
    /// Mouse-wheel is the only mouse event in this class that returns a value. Enter, leave, over,
    /// out, move, down and up are all void.
    /// </summary>
    public bool onmousewheel()
    {
        if (m_onmousewheelDelegate != null) return m_onmousewheelDelegate();
        return false;
    }
    public void onactivate()
    {
        if (m_onactivateDelegate != null) m_onactivateDelegate();
    }
    public void ondeactivate()
    {
        if (m_ondeactivateDelegate != null) m_ondeactivateDelegate();
    }
    public void onfocusin()
    {
        if (m_onfocusinDelegate != null) m_onfocusinDelegate();
    }
    public void onfocusout()
    {
        if (m_onfocusoutDelegate != null) m_onfocusoutDelegate();
    }
    public bool onhelp()
    {
        if (m_onhelpDelegate != null) return m_onhelpDelegate();
        return false;
    }
    /// <summary>
    /// onclick, ondblclick and onkeypress return the handler's bool. onkeydown and onkeyup below
    /// are void, so they return nothing.
    /// </summary>
    public bool onclick()
    {
        if (m_onclickDelegate != null) return m_onclickDelegate();
        return false;
    }
    public bool ondblclick()
    {
        if (m_ondblclickDelegate != null) return m_ondblclickDelegate();
        return false;
    }
    public bool onkeypress()
    {
        if (m_onkeypressDelegate != null) return m_onkeypressDelegate();
        return false;
    }
    public void onkeydown()
    {
        if (m_onkeydownDelegate != null) m_onkeydownDelegate();
    }
    public void onkeyup()
    {
        if (m_onkeyupDelegate != null) m_onkeyupDelegate();
    }
    public void onmouseout()
    {
        if (m_onmouseoutDelegate != null) m_onmouseoutDelegate();
    }
    public void onmouseover()
    {
        if (m_onmouseoverDelegate != null) m_onmouseoverDelegate();
    }
    public void onmousemove()
    {
        if (m_onmousemoveDelegate != null) m_onmousemoveDelegate();
    }
    public void onmousedown()
    {
        if (m_onmousedownDelegate != null) m_onmousedownDelegate();
    }
    public void onmouseup()
    {
        if (m_onmouseupDelegate != null) m_onmouseupDelegate();
    }
    /// <summary>
    /// With no delegate stored, select-start returns false, like every other bool event here.
    /// </summary>
    public bool onselectstart()
    {
        if (m_onselectstartDelegate != null) return m_onselectstartDelegate();
        return false;
    }
    public void onfilterchange()
    {
        if (m_onfilterchangeDelegate != null) m_onfilterchangeDelegate();
    }
    public bool ondragstart()
    {
        if (m_ondragstartDelegate != null) return m_ondragstartDelegate();
        return false;
    }
    /// <summary>
    /// onbeforeupdate and onerrorupdate return the handler's result, while onafterupdate between
    /// them is void.
    /// </summary>
    public bool onbeforeupdate()
    {
        if (m_onbeforeupdateDelegate != null) return m_onbeforeupdateDelegate();
        return false;
    }
    public void onafterupdate()
    {
        if (m_onafterupdateDelegate != null) m_onafterupdateDelegate();
    }
    public bool onerrorupdate()
    {
        if (m_onerrorupdateDelegate != null) return m_onerrorupdateDelegate();
        return false;
    }
    /// <summary>
    /// Row exit returns bool and row enter is void, so only leaving a row can report a handler's
    /// answer.
    /// </summary>
    public bool onrowexit()
    {
        if (m_onrowexitDelegate != null) return m_onrowexitDelegate();
        return false;
    }
    public void onrowenter()
    {
        if (m_onrowenterDelegate != null) m_onrowenterDelegate();
    }
    public void ondatasetchanged()
    {
        if (m_ondatasetchangedDelegate != null) m_ondatasetchangedDelegate();
    }
    public void ondataavailable()
    {
        if (m_ondataavailableDelegate != null) m_ondataavailableDelegate();
    }
    public void ondatasetcomplete()
    {
        if (m_ondatasetcompleteDelegate != null) m_ondatasetcompleteDelegate();
    }
    public void onlosecapture()
    {
        if (m_onlosecaptureDelegate != null) m_onlosecaptureDelegate();
    }
    /// <summary>
    /// Property changes reach the delegate with no property name or value, so the handler cannot
    /// tell which property changed.
    /// </summary>
    public void onpropertychange()
    {
        if (m_onpropertychangeDelegate != null) m_onpropertychangeDelegate();
    }
    public void onscroll()
    {
        if (m_onscrollDelegate != null) m_onscrollDelegate();
    }
    public void onfocus()
    {
        if (m_onfocusDelegate != null) m_onfocusDelegate();
    }
    public void onblur()
    {
        if (m_onblurDelegate != null) m_onblurDelegate();
    }
    public void onresize()
    {
        if (m_onresizeDelegate != null) m_onresizeDelegate();
    }
    /// <summary>
    /// ondrag, ondragenter and ondragover return bool. ondragend is void, like ondragleave at the
    /// top of the class.
    /// </summary>
    public bool ondrag()
    {
        if (m_ondragDelegate != null) return m_ondragDelegate();
        return false;
    }
    public void ondragend()
    {
        if (m_ondragendDelegate != null) m_ondragendDelegate();
    }
    public bool ondragenter()
    {
        if (m_ondragenterDelegate != null) return m_ondragenterDelegate();
        return false;
    }
    /// <summary>
    /// This is the last interface method. After it, the class has only its constructor and the
    /// fields it initializes.
    /// </summary>
    public bool ondragover()
    {
        if (m_ondragoverDelegate != null) return m_ondragoverDelegate();
        return false;
    }

    /// <summary>
    /// Because the constructor is internal, only code in the same assembly can create an instance.
    /// </summary>
    internal HTMLAnchorEvents_SinkHelper()
    {
        // The cookie starts at zero, and none of the event methods here read or change it.
        m_dwCookie = 0;
        // Setting these fields to null matches the default value of reference fields. The point is
        // that every event method starts in its no-handler branch.
        m_ondragleaveDelegate = null;
        // Once this runs, calling ondrop on a new instance skips the delegate and returns false.
        m_ondropDelegate = null;
        m_onbeforecutDelegate = null;
        m_oncutDelegate = null;
        m_onbeforecopyDelegate = null;
        m_oncopyDelegate = null;
        m_onbeforepasteDelegate = null;
        m_onpasteDelegate = null;
        m_oncontextmenuDelegate = null;
        m_onrowsdeleteDelegate = null;
        m_onrowsinsertedDelegate = null;
        m_oncellchangeDelegate = null;
        m_onreadystatechangeDelegate = null;
        m_onbeforeeditfocusDelegate = null;
        m_onlayoutcompleteDelegate = null;
        m_onpageDelegate = null;
        m_onbeforedeactivateDelegate = null;
        m_onbeforeactivateDelegate = null;
        m_onmoveDelegate = null;
        m_oncontrolselectDelegate = null;
        m_onmovestartDelegate = null;
        m_onmoveendDelegate = null;
        m_onresizestartDelegate = null;
        m_onresizeendDelegate = null;
        m_onmouseenterDelegate = null;
        m_onmouseleaveDelegate = null;
        m_onmousewheelDelegate = null;
        m_onactivateDelegate = null;
        m_ondeactivateDelegate = null;
        m_onfocusinDelegate = null;
        m_onfocusoutDelegate = null;
        m_onhelpDelegate = null;
        // Once this runs, onclick on a new instance returns false until a click handler is
        // assigned.
        m_onclickDelegate = null;
        m_ondblclickDelegate = null;
        m_onkeypressDelegate = null;
        m_onkeydownDelegate = null;
        m_onkeyupDelegate = null;
        m_onmouseoutDelegate = null;
        m_onmouseoverDelegate = null;
        m_onmousemoveDelegate = null;
        m_onmousedownDelegate = null;
        m_onmouseupDelegate = null;
        m_onselectstartDelegate = null;
        m_onfilterchangeDelegate = null;
        m_ondragstartDelegate = null;
        m_onbeforeupdateDelegate = null;
        m_onafterupdateDelegate = null;
        m_onerrorupdateDelegate = null;
        m_onrowexitDelegate = null;
        m_onrowenterDelegate = null;
        m_ondatasetchangedDelegate = null;
        m_ondataavailableDelegate = null;
        m_ondatasetcompleteDelegate = null;
        m_onlosecaptureDelegate = null;
        m_onpropertychangeDelegate = null;
        m_onscrollDelegate = null;
        m_onfocusDelegate = null;
        m_onblurDelegate = null;
        m_onresizeDelegate = null;
        m_ondragDelegate = null;
        m_ondragendDelegate = null;
        m_ondragenterDelegate = null;
        // This is the last delegate reset. After the constructor, all the event methods in the
        // class are in their no-handler state.
        m_ondragoverDelegate = null;
    }

}
}
