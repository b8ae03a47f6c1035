/*
 * Forwards each event the HTMLButtonElementEvents2 interface defines to one delegate field that
 * belongs to that event, passing the IHTMLEventObj along unchanged. A caller invokes an interface
 * method, that method reads its own field, and if a delegate is stored there it runs it, so the
 * fields are the only state the handlers use and no handler touches another's field. Void handlers
 * only notify, while bool handlers return the delegate's result, or false when none is set. The
 * internal constructor starts every field empty and m_dwCookie at zero, and a delegate stored
 * later takes effect on the next matching call. ClassInterfaceType.None keeps COM from generating
 * a class interface, so the class is seen through the interfaces it implements, and FHidden marks
 * the type as hidden in its type library.
 */
namespace mshtml {

    // This class implements the HTMLButtonElementEvents2 interface.
    // It responds to any events fired by calling user-registered .NET delegates.

    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLButtonElementEvents2_SinkHelper : HTMLButtonElementEvents2 {
        /// <summary>
        /// When m_ondragleaveDelegate is null the event is dropped: nothing runs and, because the
        /// method is void, nothing is reported back to the caller either.
        /// </summary>
        public void ondragleave(mshtml.IHTMLEventObj a)
        {
            if ((m_ondragleaveDelegate != null))
            {
                // The delegate receives the same IHTMLEventObj reference the caller passed in;
                // this method neither inspects it nor wraps it.
                m_ondragleaveDelegate(a);
            }
        }

        /// <summary>
        /// ondrop is one of the drag handlers that return bool, along with ondragstart, ondrag,
        /// ondragenter and ondragover. ondragleave and ondragend are void, so only the former group
        /// can hand a delegate's answer back.
        /// </summary>
        public bool ondrop(mshtml.IHTMLEventObj a)
        {
            // The && short-circuits. With no delegate the result is false and nothing is invoked.
            // With one set, its return value becomes the result, so a delegate returning true
            // makes ondrop return true. If several handlers are combined in the field, C# returns
            // the value of the last one invoked.
            return (m_ondropDelegate != null) && m_ondropDelegate(a);
        }

        public bool onbeforecut(mshtml.IHTMLEventObj a)
        {
            // The clipboard handlers all return bool: onbeforecut, oncut, onbeforecopy, oncopy,
            // onbeforepaste and onpaste. Both the before-stage and the main-stage handler of each
            // pair can report a value.
            return (m_onbeforecutDelegate != null) && m_onbeforecutDelegate(a);
        }

        public bool oncut(mshtml.IHTMLEventObj a)
        {
            return (m_oncutDelegate != null) && m_oncutDelegate(a);
        }

        public bool onbeforecopy(mshtml.IHTMLEventObj a)
        {
            return (m_onbeforecopyDelegate != null) && m_onbeforecopyDelegate(a);
        }

        public bool oncopy(mshtml.IHTMLEventObj a)
        {
            return (m_oncopyDelegate != null) && m_oncopyDelegate(a);
        }

        public bool onbeforepaste(mshtml.IHTMLEventObj a)
        {
            return (m_onbeforepasteDelegate != null) && m_onbeforepasteDelegate(a);
        }

        public bool onpaste(mshtml.IHTMLEventObj a)
        {
            return (m_onpasteDelegate != null) && m_onpasteDelegate(a);
        }

        public bool oncontextmenu(mshtml.IHTMLEventObj a)
        {
            // With no delegate this returns false, the same value a registered delegate returning
            // false gives, so the caller cannot tell the two cases apart.
            return (m_oncontextmenuDelegate != null) && m_oncontextmenuDelegate(a);
        }

        public void onrowsdelete(mshtml.IHTMLEventObj a)
        {
            if ((m_onrowsdeleteDelegate != null))
            {
                // Nothing here catches exceptions, so anything the delegate throws leaves this
                // method directly. The same holds for every other handler in the class.
                m_onrowsdeleteDelegate(a);
            }
        }

        public void onrowsinserted(mshtml.IHTMLEventObj a)
        {
            if ((m_onrowsinsertedDelegate != null))
            {
                m_onrowsinsertedDelegate(a);
            }
        }

        public void oncellchange(mshtml.IHTMLEventObj a)
        {
            if ((m_oncellchangeDelegate != null))
            {
                m_oncellchangeDelegate(a);
            }
        }

        public void onreadystatechange(mshtml.IHTMLEventObj a)
        {
            if ((m_onreadystatechangeDelegate != null))
            {
                m_onreadystatechangeDelegate(a);
            }
        }

        public void onlayoutcomplete(mshtml.IHTMLEventObj a)
        {
            if ((m_onlayoutcompleteDelegate != null))
            {
                m_onlayoutcompleteDelegate(a);
            }
        }

        public void onpage(mshtml.IHTMLEventObj a)
        {
            if ((m_onpageDelegate != null))
            {
                m_onpageDelegate(a);
            }
        }

        public void onmouseenter(mshtml.IHTMLEventObj a)
        {
            if ((m_onmouseenterDelegate != null))
            {
                m_onmouseenterDelegate(a);
            }
        }

        public void onmouseleave(mshtml.IHTMLEventObj a)
        {
            if ((m_onmouseleaveDelegate != null))
            {
                m_onmouseleaveDelegate(a);
            }
        }

        /// <summary>
        /// The activation events split by type: onbeforeactivate and onbeforedeactivate return
        /// bool, while onactivate and ondeactivate are void and can only notify.
        /// </summary>
        public void onactivate(mshtml.IHTMLEventObj a)
        {
            if ((m_onactivateDelegate != null))
            {
                m_onactivateDelegate(a);
            }
        }

        public void ondeactivate(mshtml.IHTMLEventObj a)
        {
            if ((m_ondeactivateDelegate != null))
            {
                m_ondeactivateDelegate(a);
            }
        }

        public bool onbeforedeactivate(mshtml.IHTMLEventObj a)
        {
            return (m_onbeforedeactivateDelegate != null) && m_onbeforedeactivateDelegate(a);
        }

        public bool onbeforeactivate(mshtml.IHTMLEventObj a)
        {
            return (m_onbeforeactivateDelegate != null) && m_onbeforeactivateDelegate(a);
        }

        /// <summary>
        /// onfocusin and onfocusout use different fields from onfocus and onblur further down. A
        /// delegate stored for one pair is never run for the other.
        /// </summary>
        public void onfocusin(mshtml.IHTMLEventObj a)
        {
            if ((m_onfocusinDelegate != null))
            {
                m_onfocusinDelegate(a);
            }
        }

        public void onfocusout(mshtml.IHTMLEventObj a)
        {
            if ((m_onfocusoutDelegate != null))
            {
                m_onfocusoutDelegate(a);
            }
        }

        public void onmove(mshtml.IHTMLEventObj a)
        {
            if ((m_onmoveDelegate != null))
            {
                m_onmoveDelegate(a);
            }
        }

        public bool oncontrolselect(mshtml.IHTMLEventObj a)
        {
            return (m_oncontrolselectDelegate != null) && m_oncontrolselectDelegate(a);
        }

        /// <summary>
        /// onmovestart and onresizestart return bool, but their matching onmoveend and onresizeend
        /// are void, and so is onmove itself.
        /// </summary>
        public bool onmovestart(mshtml.IHTMLEventObj a)
        {
            return (m_onmovestartDelegate != null) && m_onmovestartDelegate(a);
        }

        public void onmoveend(mshtml.IHTMLEventObj a)
        {
            if ((m_onmoveendDelegate != null))
            {
                m_onmoveendDelegate(a);
            }
        }

        public bool onresizestart(mshtml.IHTMLEventObj a)
        {
            return (m_onresizestartDelegate != null) && m_onresizestartDelegate(a);
        }

        public void onresizeend(mshtml.IHTMLEventObj a)
        {
            if ((m_onresizeendDelegate != null))
            {
                m_onresizeendDelegate(a);
            }
        }

        public bool onmousewheel(mshtml.IHTMLEventObj a)
        {
            return (m_onmousewheelDelegate != null) && m_onmousewheelDelegate(a);
        }

        public bool onhelp(mshtml.IHTMLEventObj a)
        {
            return (m_onhelpDelegate != null) && m_onhelpDelegate(a);
        }

        /// <summary>
        /// onclick and ondblclick return bool, while onmousedown and onmouseup below are void. In a
        /// click sequence, only these two handlers pass a delegate's result back.
        /// </summary>
        public bool onclick(mshtml.IHTMLEventObj a)
        {
            return (m_onclickDelegate != null) && m_onclickDelegate(a);
        }

        public bool ondblclick(mshtml.IHTMLEventObj a)
        {
            return (m_ondblclickDelegate != null) && m_ondblclickDelegate(a);
        }

        /// <summary>
        /// onkeypress is the only bool handler of the three key events; onkeydown and onkeyup
        /// return nothing.
        /// </summary>
        public bool onkeypress(mshtml.IHTMLEventObj a)
        {
            return (m_onkeypressDelegate != null) && m_onkeypressDelegate(a);
        }

        public void onkeydown(mshtml.IHTMLEventObj a)
        {
            if ((m_onkeydownDelegate != null))
            {
                m_onkeydownDelegate(a);
            }
        }

        public void onkeyup(mshtml.IHTMLEventObj a)
        {
            if ((m_onkeyupDelegate != null))
            {
                m_onkeyupDelegate(a);
            }
        }

        public void onmouseout(mshtml.IHTMLEventObj a)
        {
            if ((m_onmouseoutDelegate != null))
            {
                m_onmouseoutDelegate(a);
            }
        }

        public void onmouseover(mshtml.IHTMLEventObj a)
        {
            if ((m_onmouseoverDelegate != null))
            {
                m_onmouseoverDelegate(a);
            }
        }

        public void onmousemove(mshtml.IHTMLEventObj a)
        {
            if ((m_onmousemoveDelegate != null))
            {
                m_onmousemoveDelegate(a);
            }
        }

        public void onmousedown(mshtml.IHTMLEventObj a)
        {
            if ((m_onmousedownDelegate != null))
            {
                m_onmousedownDelegate(a);
            }
        }

        public void onmouseup(mshtml.IHTMLEventObj a)
        {
            if ((m_onmouseupDelegate != null))
            {
                m_onmouseupDelegate(a);
            }
        }

        /// <summary>
        /// onselectstart returns bool like the other start-stage handlers, and it gives false
        /// whenever its field is null.
        /// </summary>
        public bool onselectstart(mshtml.IHTMLEventObj a)
        {
            return (m_onselectstartDelegate != null) && m_onselectstartDelegate(a);
        }

        public void onfilterchange(mshtml.IHTMLEventObj a)
        {
            if ((m_onfilterchangeDelegate != null))
            {
                m_onfilterchangeDelegate(a);
            }
        }

        public bool ondragstart(mshtml.IHTMLEventObj a)
        {
            return (m_ondragstartDelegate != null) && m_ondragstartDelegate(a);
        }

        /// <summary>
        /// The update group follows the same split: onbeforeupdate and onerrorupdate return bool
        /// and onafterupdate is void. Likewise onrowexit returns bool while onrowenter is void.
        /// </summary>
        public bool onbeforeupdate(mshtml.IHTMLEventObj a)
        {
            return (m_onbeforeupdateDelegate != null) && m_onbeforeupdateDelegate(a);
        }

        public void onafterupdate(mshtml.IHTMLEventObj a)
        {
            if ((m_onafterupdateDelegate != null))
            {
                m_onafterupdateDelegate(a);
            }
        }

        public bool onerrorupdate(mshtml.IHTMLEventObj a)
        {
            return (m_onerrorupdateDelegate != null) && m_onerrorupdateDelegate(a);
        }

        public bool onrowexit(mshtml.IHTMLEventObj a)
        {
            return (m_onrowexitDelegate != null) && m_onrowexitDelegate(a);
        }

        public void onrowenter(mshtml.IHTMLEventObj a)
        {
            if ((m_onrowenterDelegate != null))
            {
                m_onrowenterDelegate(a);
            }
        }

        public void ondatasetchanged(mshtml.IHTMLEventObj a)
        {
            if ((m_ondatasetchangedDelegate != null))
            {
                m_ondatasetchangedDelegate(a);
            }
        }

        public void ondataavailable(mshtml.IHTMLEventObj a)
        {
            if ((m_ondataavailableDelegate != null))
            {
                m_ondataavailableDelegate(a);
            }
        }

        public void ondatasetcomplete(mshtml.IHTMLEventObj a)
        {
            if ((m_ondatasetcompleteDelegate != null))
            {
                m_ondatasetcompleteDelegate(a);
            }
        }

        public void onlosecapture(mshtml.IHTMLEventObj a)
        {
            if ((m_onlosecaptureDelegate != null))
            {
                m_onlosecaptureDelegate(a);
            }
        }

        /// <summary>
        /// Each handler reads only its own field, so storing or clearing this delegate changes
        /// nothing about how any other event is dispatched.
        /// </summary>
        public void onpropertychange(mshtml.IHTMLEventObj a)
        {
            if ((m_onpropertychangeDelegate != null))
            {
                m_onpropertychangeDelegate(a);
            }
        }

        public void onscroll(mshtml.IHTMLEventObj a)
        {
            if ((m_onscrollDelegate != null))
            {
                m_onscrollDelegate(a);
            }
        }

        public void onfocus(mshtml.IHTMLEventObj a)
        {
            if ((m_onfocusDelegate != null))
            {
                m_onfocusDelegate(a);
            }
        }

        public void onblur(mshtml.IHTMLEventObj a)
        {
            if ((m_onblurDelegate != null))
            {
                m_onblurDelegate(a);
            }
        }

        public void onresize(mshtml.IHTMLEventObj a)
        {
            if ((m_onresizeDelegate != null))
            {
                m_onresizeDelegate(a);
            }
        }

        public bool ondrag(mshtml.IHTMLEventObj a)
        {
            return (m_ondragDelegate != null) && m_ondragDelegate(a);
        }

        public void ondragend(mshtml.IHTMLEventObj a)
        {
            if ((m_ondragendDelegate != null))
            {
                m_ondragendDelegate(a);
            }
        }

        public bool ondragenter(mshtml.IHTMLEventObj a)
        {
            return (m_ondragenterDelegate != null) && m_ondragenterDelegate(a);
        }

        public bool ondragover(mshtml.IHTMLEventObj a)
        {
            return (m_ondragoverDelegate != null) && m_ondragoverDelegate(a);
        }

        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create a helper. Any
        /// delegate stored afterwards replaces the null set here.
        /// </summary>
        internal HTMLButtonElementEvents2_SinkHelper()
        {
            // m_dwCookie starts at zero, and the constructor assigns it nothing else.
            m_dwCookie = 0;
            // Every delegate field is set to null, the same as the runtime default for reference
            // fields. A new helper therefore ignores every event, returning false from each bool
            // handler, until a field is assigned.
            m_ondragleaveDelegate = null;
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
            m_onlayoutcompleteDelegate = null;
            m_onpageDelegate = null;
            m_onmouseenterDelegate = null;
            m_onmouseleaveDelegate = null;
            m_onactivateDelegate = null;
            m_ondeactivateDelegate = null;
            m_onbeforedeactivateDelegate = null;
            m_onbeforeactivateDelegate = null;
            m_onfocusinDelegate = null;
            m_onfocusoutDelegate = null;
            m_onmoveDelegate = null;
            m_oncontrolselectDelegate = null;
            m_onmovestartDelegate = null;
            m_onmoveendDelegate = null;
            m_onresizestartDelegate = null;
            m_onresizeendDelegate = null;
            m_onmousewheelDelegate = null;
            m_onhelpDelegate = null;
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
            // This is the last field cleared. The nulls are assigned in the same order the
            // handlers appear above, one per handler.
            m_ondragoverDelegate = null;
        }
    }
}
