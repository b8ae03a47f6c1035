/*
 * Forwards calls made through the HTMLSelectElementEvents interface to managed delegates held in
 * this instance's fields. Each interface method copies its matching delegate field into a local.
 * It invokes that delegate when it is not null and otherwise does nothing. Methods declared to
 * return bool pass back the delegate's result, or false when no delegate is assigned. The delegate
 * fields are internal and start out null, so code in the same assembly attaches and detaches
 * handlers by assigning them; the methods keep no other state and need no particular call order.
 */
namespace mshtml;

using System.Runtime.InteropServices;

/// <summary>
/// FHidden marks the type as hidden in the type library. ClassInterfaceType.None stops COM interop
/// from generating a class interface, so COM callers reach this object only through the
/// HTMLSelectElementEvents interface it implements.
/// </summary>
[TypeLibType(TypeLibTypeFlags.FHidden)]
[ClassInterface(ClassInterfaceType.None)]
public sealed class HTMLSelectElementEvents_SinkHelper : HTMLSelectElementEvents
{
    #region Methods

    /// <summary>
    /// The field is read once into a local, so the null test and the call use the same reference.
    /// If another thread sets the field to null in between, the call still goes to the delegate
    /// already read instead of throwing NullReferenceException.
    /// </summary>
    public void ondragleave()
    {
        ondragleaveDelegate d = m_ondragleaveDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// With no delegate assigned, default yields false for bool. If the delegate is multicast, only
    /// the value returned by its last handler reaches the caller.
    /// </summary>
    public bool ondrop()
    {
        ondropDelegate d = m_ondropDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// Any exception thrown by the delegate is not caught here; it leaves this method and passes to
    /// whoever raised the event.
    /// </summary>
    public bool onbeforecut()
    {
        onbeforecutDelegate d = m_onbeforecutDelegate;
        return d != null ? d() : default;
    }

    public bool oncut()
    {
        oncutDelegate d = m_oncutDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// The copy events follow the same shape as the cut events above: the handler's bool, or false
    /// when the field is null.
    /// </summary>
    public bool onbeforecopy()
    {
        onbeforecopyDelegate d = m_onbeforecopyDelegate;
        return d != null ? d() : default;
    }

    public bool oncopy()
    {
        oncopyDelegate d = m_oncopyDelegate;
        return d != null ? d() : default;
    }

    public bool onbeforepaste()
    {
        onbeforepasteDelegate d = m_onbeforepasteDelegate;
        return d != null ? d() : default;
    }

    public bool onpaste()
    {
        onpasteDelegate d = m_onpasteDelegate;
        return d != null ? d() : default;
    }

    public bool oncontextmenu()
    {
        oncontextmenuDelegate d = m_oncontextmenuDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// Methods returning void only call the delegate. With none assigned, the call returns at once
    /// and the event has no effect.
    /// </summary>
    public void onrowsdelete()
    {
        onrowsdeleteDelegate d = m_onrowsdeleteDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onrowsinserted()
    {
        onrowsinsertedDelegate d = m_onrowsinsertedDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void oncellchange()
    {
        oncellchangeDelegate d = m_oncellchangeDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// Handlers for void events get no way to pass a value back; anything they compute is discarded
    /// here.
    /// </summary>
    public void onreadystatechange()
    {
        onreadystatechangeDelegate d = m_onreadystatechangeDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onbeforeeditfocus()
    {
        onbeforeeditfocusDelegate d = m_onbeforeeditfocusDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onlayoutcomplete()
    {
        onlayoutcompleteDelegate d = m_onlayoutcompleteDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onpage()
    {
        onpageDelegate d = m_onpageDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// Both activation events return the delegate's bool result, or false when nothing is attached.
    /// </summary>
    public bool onbeforedeactivate()
    {
        onbeforedeactivateDelegate d = m_onbeforedeactivateDelegate;
        return d != null ? d() : default;
    }

    public bool onbeforeactivate()
    {
        onbeforeactivateDelegate d = m_onbeforeactivateDelegate;
        return d != null ? d() : default;
    }

    public void onmove()
    {
        onmoveDelegate d = m_onmoveDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// For example, if m_oncontrolselectDelegate is null, oncontrolselect returns false. Once it
    /// holds a delegate that returns true, it returns true.
    /// </summary>
    public bool oncontrolselect()
    {
        oncontrolselectDelegate d = m_oncontrolselectDelegate;
        return d != null ? d() : default;
    }

    public bool onmovestart()
    {
        onmovestartDelegate d = m_onmovestartDelegate;
        return d != null ? d() : default;
    }

    public void onmoveend()
    {
        onmoveendDelegate d = m_onmoveendDelegate;
        if (d != null)
        {
            d();
        }
    }

    public bool onresizestart()
    {
        onresizestartDelegate d = m_onresizestartDelegate;
        return d != null ? d() : default;
    }

    public void onresizeend()
    {
        onresizeendDelegate d = m_onresizeendDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// Enter and leave return nothing, while onmousewheel below returns a bool. Each method's
    /// signature follows the interface, and each delegate type must return what its method returns.
    /// </summary>
    public void onmouseenter()
    {
        onmouseenterDelegate d = m_onmouseenterDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onmouseleave()
    {
        onmouseleaveDelegate d = m_onmouseleaveDelegate;
        if (d != null)
        {
            d();
        }
    }

    public bool onmousewheel()
    {
        onmousewheelDelegate d = m_onmousewheelDelegate;
        return d != null ? d() : default;
    }

    public void onactivate()
    {
        onactivateDelegate d = m_onactivateDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void ondeactivate()
    {
        ondeactivateDelegate d = m_ondeactivateDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onfocusin()
    {
        onfocusinDelegate d = m_onfocusinDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onfocusout()
    {
        onfocusoutDelegate d = m_onfocusoutDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// onchange is void, so a handler attached here can react to the change but cannot report a
    /// result through this method.
    /// </summary>
    public void onchange()
    {
        onchangeDelegate d = m_onchangeDelegate;
        if (d != null)
        {
            d();
        }
    }

    public bool onhelp()
    {
        onhelpDelegate d = m_onhelpDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// The click, double-click and key-press methods each return their delegate's result. A
    /// multicast delegate with two handlers returning true then false gives false.
    /// </summary>
    public bool onclick()
    {
        onclickDelegate d = m_onclickDelegate;
        return d != null ? d() : default;
    }

    public bool ondblclick()
    {
        ondblclickDelegate d = m_ondblclickDelegate;
        return d != null ? d() : default;
    }

    public bool onkeypress()
    {
        onkeypressDelegate d = m_onkeypressDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// Unlike onkeypress just above, onkeydown and onkeyup are void, so any value a handler
    /// produces is dropped.
    /// </summary>
    public void onkeydown()
    {
        onkeydownDelegate d = m_onkeydownDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onkeyup()
    {
        onkeyupDelegate d = m_onkeyupDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onmouseout()
    {
        onmouseoutDelegate d = m_onmouseoutDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onmouseover()
    {
        onmouseoverDelegate d = m_onmouseoverDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onmousemove()
    {
        onmousemoveDelegate d = m_onmousemoveDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onmousedown()
    {
        onmousedownDelegate d = m_onmousedownDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onmouseup()
    {
        onmouseupDelegate d = m_onmouseupDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// onselectstart gives back false when no delegate is set, the same default as every other bool
    /// method in this class.
    /// </summary>
    public bool onselectstart()
    {
        onselectstartDelegate d = m_onselectstartDelegate;
        return d != null ? d() : default;
    }

    public void onfilterchange()
    {
        onfilterchangeDelegate d = m_onfilterchangeDelegate;
        if (d != null)
        {
            d();
        }
    }

    public bool ondragstart()
    {
        ondragstartDelegate d = m_ondragstartDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// onbeforeupdate and onerrorupdate return the handler's bool, while onafterupdate between them
    /// returns nothing.
    /// </summary>
    public bool onbeforeupdate()
    {
        onbeforeupdateDelegate d = m_onbeforeupdateDelegate;
        return d != null ? d() : default;
    }

    public void onafterupdate()
    {
        onafterupdateDelegate d = m_onafterupdateDelegate;
        if (d != null)
        {
            d();
        }
    }

    public bool onerrorupdate()
    {
        onerrorupdateDelegate d = m_onerrorupdateDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// onrowexit returns a bool but onrowenter below is void, so only the exit handler can pass a
    /// value back.
    /// </summary>
    public bool onrowexit()
    {
        onrowexitDelegate d = m_onrowexitDelegate;
        return d != null ? d() : default;
    }

    public void onrowenter()
    {
        onrowenterDelegate d = m_onrowenterDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void ondatasetchanged()
    {
        ondatasetchangedDelegate d = m_ondatasetchangedDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void ondataavailable()
    {
        ondataavailableDelegate d = m_ondataavailableDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void ondatasetcomplete()
    {
        ondatasetcompleteDelegate d = m_ondatasetcompleteDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onlosecapture()
    {
        onlosecaptureDelegate d = m_onlosecaptureDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// Because the delegate is read fresh on every call, assigning a new handler to the field
    /// affects the next call onward. A call already in progress keeps the delegate it read.
    /// </summary>
    public void onpropertychange()
    {
        onpropertychangeDelegate d = m_onpropertychangeDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onscroll()
    {
        onscrollDelegate d = m_onscrollDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onfocus()
    {
        onfocusDelegate d = m_onfocusDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onblur()
    {
        onblurDelegate d = m_onblurDelegate;
        if (d != null)
        {
            d();
        }
    }

    public void onresize()
    {
        onresizeDelegate d = m_onresizeDelegate;
        if (d != null)
        {
            d();
        }
    }

    /// <summary>
    /// The drag events mix return types: ondrag, ondragenter and ondragover return bool, and
    /// ondragend returns nothing.
    /// </summary>
    public bool ondrag()
    {
        ondragDelegate d = m_ondragDelegate;
        return d != null ? d() : default;
    }

    public void ondragend()
    {
        ondragendDelegate d = m_ondragendDelegate;
        if (d != null)
        {
            d();
        }
    }

    public bool ondragenter()
    {
        ondragenterDelegate d = m_ondragenterDelegate;
        return d != null ? d() : default;
    }

    /// <summary>
    /// ondragover ends the interface methods. It returns false unless m_ondragoverDelegate is set,
    /// in which case it returns that delegate's result.
    /// </summary>
    public bool ondragover()
    {
        ondragoverDelegate d = m_ondragoverDelegate;
        return d != null ? d() : default;
    }
    #endregion

    /// <summary>
    /// Being internal, the constructor keeps code outside this assembly from creating instances. A
    /// new instance has every delegate field null, so each void method does nothing and each bool
    /// method returns false until fields are assigned.
    /// </summary>
    internal HTMLSelectElementEvents_SinkHelper()
    {
    }

    // Fields
    internal int m_dwCookie = 0;
    /// <summary>
    /// Each field holds the handler for the method whose name it contains; assigning null detaches
    /// it. Fields are internal so code in the same assembly can set them directly, with no locking
    /// around reads or writes.
    /// </summary>
    internal ondragleaveDelegate m_ondragleaveDelegate = null;
    internal ondropDelegate m_ondropDelegate = null;
    internal onbeforecutDelegate m_onbeforecutDelegate = null;
    internal oncutDelegate m_oncutDelegate = null;
    internal onbeforecopyDelegate m_onbeforecopyDelegate = null;
    internal oncopyDelegate m_oncopyDelegate = null;
    internal onbeforepasteDelegate m_onbeforepasteDelegate = null;
    internal onpasteDelegate m_onpasteDelegate = null;
    internal oncontextmenuDelegate m_oncontextmenuDelegate = null;
    internal onrowsdeleteDelegate m_onrowsdeleteDelegate = null;
    internal onrowsinsertedDelegate m_onrowsinsertedDelegate = null;
    internal oncellchangeDelegate m_oncellchangeDelegate = null;
    internal onreadystatechangeDelegate m_onreadystatechangeDelegate = null;
    internal onbeforeeditfocusDelegate m_onbeforeeditfocusDelegate = null;
    internal onlayoutcompleteDelegate m_onlayoutcompleteDelegate = null;
    internal onpageDelegate m_onpageDelegate = null;
    internal onbeforedeactivateDelegate m_onbeforedeactivateDelegate = null;
    internal onbeforeactivateDelegate m_onbeforeactivateDelegate = null;
    internal onmoveDelegate m_onmoveDelegate = null;
    internal oncontrolselectDelegate m_oncontrolselectDelegate = null;
    internal onmovestartDelegate m_onmovestartDelegate = null;
    internal onmoveendDelegate m_onmoveendDelegate = null;
    internal onresizestartDelegate m_onresizestartDelegate = null;
    internal onresizeendDelegate m_onresizeendDelegate = null;
    internal onmouseenterDelegate m_onmouseenterDelegate = null;
    internal onmouseleaveDelegate m_onmouseleaveDelegate = null;
    internal onmousewheelDelegate m_onmousewheelDelegate = null;
    internal onactivateDelegate m_onactivateDelegate = null;
    internal ondeactivateDelegate m_ondeactivateDelegate = null;
    internal onfocusinDelegate m_onfocusinDelegate = null;
    internal onfocusoutDelegate m_onfocusoutDelegate = null;
    /// <summary>
    /// m_onchangeDelegate is read only by onchange. Replacing it swaps the whole handler instead of
    /// adding to it, unless the caller combines delegates first.
    /// </summary>
    internal onchangeDelegate m_onchangeDelegate = null;
    internal onhelpDelegate m_onhelpDelegate = null;
    /// <summary>
    /// m_onclickDelegate's result becomes onclick's return value, so the delegate assigned here
    /// decides what the caller gets back.
    /// </summary>
    internal onclickDelegate m_onclickDelegate = null;
    internal ondblclickDelegate m_ondblclickDelegate = null;
    internal onkeypressDelegate m_onkeypressDelegate = null;
    internal onkeydownDelegate m_onkeydownDelegate = null;
    internal onkeyupDelegate m_onkeyupDelegate = null;
    internal onmouseoutDelegate m_onmouseoutDelegate = null;
    internal onmouseoverDelegate m_onmouseoverDelegate = null;
    internal onmousemoveDelegate m_onmousemoveDelegate = null;
    internal onmousedownDelegate m_onmousedownDelegate = null;
    internal onmouseupDelegate m_onmouseupDelegate = null;
    internal onselectstartDelegate m_onselectstartDelegate = null;
    internal onfilterchangeDelegate m_onfilterchangeDelegate = null;
    internal ondragstartDelegate m_ondragstartDelegate = null;
    internal onbeforeupdateDelegate m_onbeforeupdateDelegate = null;
    internal onafterupdateDelegate m_onafterupdateDelegate = null;
    internal onerrorupdateDelegate m_onerrorupdateDelegate = null;
    internal onrowexitDelegate m_onrowexitDelegate = null;
    internal onrowenterDelegate m_onrowenterDelegate = null;
    internal ondatasetchangedDelegate m_ondatasetchangedDelegate = null;
    internal ondataavailableDelegate m_ondataavailableDelegate = null;
    internal ondatasetcompleteDelegate m_ondatasetcompleteDelegate = null;
    internal onlosecaptureDelegate m_onlosecaptureDelegate = null;
    internal onpropertychangeDelegate m_onpropertychangeDelegate = null;
    internal onscrollDelegate m_onscrollDelegate = null;
    internal onfocusDelegate m_onfocusDelegate = null;
    internal onblurDelegate m_onblurDelegate = null;
    internal onresizeDelegate m_onresizeDelegate = null;
    /// <summary>
    /// The bool-returning drag methods take their results from these fields. ondragend's field only
    /// triggers a call.
    /// </summary>
    internal ondragDelegate m_ondragDelegate = null;
    internal ondragendDelegate m_ondragendDelegate = null;
    internal ondragenterDelegate m_ondragenterDelegate = null;
    /// <summary>
    /// Last of the delegate fields. Like the others it starts as null, so ondragover returns false
    /// until a delegate is assigned.
    /// </summary>
    internal ondragoverDelegate m_ondragoverDelegate = null;
}
