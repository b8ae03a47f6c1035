using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class HTMLDocumentEvents_SinkHelper : HTMLDocumentEvents
    {
        // call the delegate for onfocusin, if not null.
        public void onfocusin()
        {
            // Notifications that return nothing are simply dropped when no handler is attached.
            if (m_onfocusinDelegate != null)
                m_onfocusinDelegate();
        }

        // call the delegate for onfocusout, if not null.
        public void onfocusout()
        {
            if (m_onfocusoutDelegate != null)
                m_onfocusoutDelegate();
        }

        // call the delegate for onactivate, if not null.
        public void onactivate()
        {
            if (m_onactivateDelegate != null)
                m_onactivateDelegate();
        }

        // call the delegate for ondeactivate, if not null.
        public void ondeactivate()
        {
            if (m_ondeactivateDelegate != null)
                m_ondeactivateDelegate();
        }

        // call the delegate for onbeforeactivate, if not null.
        public bool onbeforeactivate()
        {
            // Cancellable notifications hand the handler's own answer straight back to the
            // browser, with no change or default applied.
            if (m_onbeforeactivateDelegate != null)
                return m_onbeforeactivateDelegate();

            // This is the fallback for every cancellable notification: with no handler attached,
            // the browser receives false. Changing this value changes what the browser is told for
            // every document that has no handler attached.
            return false;
        }

        // call the delegate for onbeforedeactivate, if not null.
        public bool onbeforedeactivate()
        {
            // The answer comes from the handler when one is attached, and is false otherwise.
            if (m_onbeforedeactivateDelegate != null)
                return m_onbeforedeactivateDelegate();

            return false;
        }

        // call the delegate for onhelp, if not null.
        public bool onhelp()
        {
            // The answer comes from the handler when one is attached, and is false otherwise.
            if (m_onhelpDelegate != null)
                return m_onhelpDelegate();

            return false;
        }

        // call the delegate for onclick, if not null.
        public bool onclick()
        {
            // Clicks are cancellable. The handler's answer is returned to the browser as given.
            if (m_onclickDelegate != null)
                return m_onclickDelegate();

            return false;
        }

        // call the delegate for ondblclick, if not null.
        public bool ondblclick()
        {
            // Double clicks follow the same rule as single clicks: the handler's answer, or false.
            if (m_ondblclickDelegate != null)
                return m_ondblclickDelegate();

            return false;
        }

        // call the delegate for onkeydown, if not null.
        public void onkeydown()
        {
            if (m_onkeydownDelegate != null)
                m_onkeydownDelegate();
        }

        // call the delegate for onkeyup, if not null.
        public void onkeyup()
        {
            if (m_onkeyupDelegate != null)
                m_onkeyupDelegate();
        }

        // call the delegate for onkeypress, if not null.
        public bool onkeypress()
        {
            // Unlike key down and key up, a key press returns an answer to the browser.
            if (m_onkeypressDelegate != null)
                return m_onkeypressDelegate();

            return false;
        }

        // call the delegate for onmousedown, if not null.
        public void onmousedown()
        {
            // Mouse button and movement notifications return nothing, so the handler cannot send
            // back an answer for them.
            if (m_onmousedownDelegate != null)
                m_onmousedownDelegate();
        }

        // call the delegate for onmousemove, if not null.
        public void onmousemove()
        {
            if (m_onmousemoveDelegate != null)
                m_onmousemoveDelegate();
        }

        // call the delegate for onmouseup, if not null.
        public void onmouseup()
        {
            if (m_onmouseupDelegate != null)
                m_onmouseupDelegate();
        }

        // call the delegate for onmouseout, if not null.
        public void onmouseout()
        {
            if (m_onmouseoutDelegate != null)
                m_onmouseoutDelegate();
        }

        // call the delegate for onmouseover, if not null.
        public void onmouseover()
        {
            if (m_onmouseoverDelegate != null)
                m_onmouseoverDelegate();
        }

        // call the delegate for onreadystatechange, if not null.
        public void onreadystatechange()
        {
            // A ready state change carries no answer. It is ignored when no handler is attached.
            if (m_onreadystatechangeDelegate != null)
                m_onreadystatechangeDelegate();
        }

        // call the delegate for onbeforeupdate, if not null.
        public bool onbeforeupdate()
        {
            // Before a data update, the handler's answer goes back to the browser. It is false
            // when no handler is attached.
            if (m_onbeforeupdateDelegate != null)
                return m_onbeforeupdateDelegate();

            return false;
        }

        // call the delegate for onafterupdate, if not null.
        public void onafterupdate()
        {
            if (m_onafterupdateDelegate != null)
                m_onafterupdateDelegate();
        }

        // call the delegate for onrowexit, if not null.
        public bool onrowexit()
        {
            // Leaving a row returns an answer. Entering a row does not.
            if (m_onrowexitDelegate != null)
                return m_onrowexitDelegate();

            return false;
        }

        // call the delegate for onrowenter, if not null.
        public void onrowenter()
        {
            if (m_onrowenterDelegate != null)
                m_onrowenterDelegate();
        }

        // call the delegate for ondragstart, if not null.
        public bool ondragstart()
        {
            // A drag start gets the handler's answer, or false when no handler is attached.
            if (m_ondragstartDelegate != null)
                return m_ondragstartDelegate();

            return false;
        }

        // call the delegate for onselectstart, if not null.
        public bool onselectstart()
        {
            // A selection start gets the handler's answer, or false when no handler is attached.
            if (m_onselectstartDelegate != null)
                return m_onselectstartDelegate();

            return false;
        }

        // call the delegate for onerrorupdate, if not null.
        public bool onerrorupdate()
        {
            // An update error gets the handler's answer, or false when no handler is attached.
            if (m_onerrorupdateDelegate != null)
                return m_onerrorupdateDelegate();

            return false;
        }

        // call the delegate for oncontextmenu, if not null.
        public bool oncontextmenu()
        {
            // A context menu request gets the handler's answer, or false when no handler is
            // attached.
            if (m_oncontextmenuDelegate != null)
                return m_oncontextmenuDelegate();

            return false;
        }

        // call the delegate for onstop, if not null.
        public bool onstop()
        {
            // A stop notification gets the handler's answer, or false when no handler is attached.
            if (m_onstopDelegate != null)
                return m_onstopDelegate();

            return false;
        }

        // call the delegate for onrowsdelete, if not null.
        public void onrowsdelete()
        {
            if (m_onrowsdeleteDelegate != null)
                m_onrowsdeleteDelegate();
        }

        // call the delegate for onrowsinserted, if not null.
        public void onrowsinserted()
        {
            if (m_onrowsinsertedDelegate != null)
                m_onrowsinsertedDelegate();
        }

        // call the delegate for oncellchange, if not null.
        public void oncellchange()
        {
            if (m_oncellchangeDelegate != null)
                m_oncellchangeDelegate();
        }

        // call the delegate for onpropertychange, if not null.
        public void onpropertychange()
        {
            if (m_onpropertychangeDelegate != null)
                m_onpropertychangeDelegate();
        }

        // call the delegate for ondatasetchanged, if not null.
        public void ondatasetchanged()
        {
            if (m_ondatasetchangedDelegate != null)
                m_ondatasetchangedDelegate();
        }

        // call the delegate for ondataavailable, if not null.
        public void ondataavailable()
        {
            if (m_ondataavailableDelegate != null)
                m_ondataavailableDelegate();
        }

        // call the delegate for ondatasetcomplete, if not null.
        public void ondatasetcomplete()
        {
            if (m_ondatasetcompleteDelegate != null)
                m_ondatasetcompleteDelegate();
        }

        // call the delegate for onbeforeeditfocus, if not null.
        public void onbeforeeditfocus()
        {
            // This notification returns nothing, even though its name begins with "before".
            if (m_onbeforeeditfocusDelegate != null)
                m_onbeforeeditfocusDelegate();
        }

        // call the delegate for onselectionchange, if not null.
        public void onselectionchange()
        {
            if (m_onselectionchangeDelegate != null)
                m_onselectionchangeDelegate();
        }

        // call the delegate for oncontrolselect, if not null.
        public bool oncontrolselect()
        {
            // A control selection gets the handler's answer, or false when no handler is attached.
            if (m_oncontrolselectDelegate != null)
                return m_oncontrolselectDelegate();

            return false;
        }

        // call the delegate for onmousewheel, if not null.
        public bool onmousewheel()
        {
            // The mouse wheel is the only mouse notification here that returns an answer.
            if (m_onmousewheelDelegate != null)
                return m_onmousewheelDelegate();

            return false;
        }

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create a sink. Every
        /// handler starts out unattached, so each notification does nothing, and each cancellable
        /// one answers false, until a handler is assigned.
        /// </summary>
        internal HTMLDocumentEvents_SinkHelper()
        {
            // The cookie starts at zero. This constructor never assigns it any other value.
            m_dwCookie = 0;
            // These assignments repeat the default value a field already has. Keep one line per
            // handler field so that a new handler field is also listed here.
            m_onfocusinDelegate = null;
            m_onfocusoutDelegate = null;
            m_onactivateDelegate = null;
            m_ondeactivateDelegate = null;
            m_onbeforeactivateDelegate = null;
            m_onbeforedeactivateDelegate = null;
            m_onhelpDelegate = null;
            m_onclickDelegate = null;
            m_ondblclickDelegate = null;
            m_onkeydownDelegate = null;
            m_onkeyupDelegate = null;
            m_onkeypressDelegate = null;
            m_onmousedownDelegate = null;
            m_onmousemoveDelegate = null;
            m_onmouseupDelegate = null;
            m_onmouseoutDelegate = null;
            m_onmouseoverDelegate = null;
            m_onreadystatechangeDelegate = null;
            m_onbeforeupdateDelegate = null;
            m_onafterupdateDelegate = null;
            m_onrowexitDelegate = null;
            m_onrowenterDelegate = null;
            m_ondragstartDelegate = null;
            m_onselectstartDelegate = null;
            m_onerrorupdateDelegate = null;
            m_oncontextmenuDelegate = null;
            m_onstopDelegate = null;
            m_onrowsdeleteDelegate = null;
            m_onrowsinsertedDelegate = null;
            m_oncellchangeDelegate = null;
            m_onpropertychangeDelegate = null;
            m_ondatasetchangedDelegate = null;
            m_ondataavailableDelegate = null;
            m_ondatasetcompleteDelegate = null;
            m_onbeforeeditfocusDelegate = null;
            m_onselectionchangeDelegate = null;
            m_oncontrolselectDelegate = null;
            m_onmousewheelDelegate = null;
        }
    }
}
