/*
 * Receives a fixed set of parameterless event calls through the HTMLFrameSiteEvents interface and
 * forwards each one to a matching delegate field. The fields start empty in the internal
 * constructor, and each call checks its own field, so any subset of handlers can be set. Methods
 * that return void do nothing when their field is empty. Methods that return bool give false in
 * that case, or else pass back the delegate's own result. ClassInterface(None) exposes only the
 * implemented interface to COM, and FHidden marks the type as hidden in the type library.
 */
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLFrameSiteEvents_SinkHelper : HTMLFrameSiteEvents
    {
        /// <summary>
        /// Void-shaped handler: the null check makes a call with no subscriber a no-op rather than
        /// a NullReferenceException, and any exception the delegate throws passes straight out to
        /// whoever raised the event.
        /// </summary>
        public void ondragleave()
        {
            if (m_ondragleaveDelegate != null)
                m_ondragleaveDelegate();
        }

        /// <summary>
        /// Bool-shaped handler: the delegate's return value is passed back unchanged, so a handler
        /// that returns true yields true, and with no handler the method yields false. If the field
        /// holds a combined delegate, C# returns only the last invoked target's result.
        /// </summary>
        public bool ondrop()
        {
            if (m_ondropDelegate != null)
                return m_ondropDelegate();
            else
                return false;
        }

        /// <summary>
        /// Follows the same pattern as ondrop: an unset field yields false, so an unhandled
        /// onbeforecut reports the same value as a handler that returned false.
        /// </summary>
        public bool onbeforecut()
        {
            if (m_onbeforecutDelegate != null)
                return m_onbeforecutDelegate();
            else
                return false;
        }

        public bool oncut()
        {
            if (m_oncutDelegate != null)
                return m_oncutDelegate();
            else
                return false;
        }

        public bool onbeforecopy()
        {
            if (m_onbeforecopyDelegate != null)
                return m_onbeforecopyDelegate();
            else
                return false;
        }

        public bool oncopy()
        {
            if (m_oncopyDelegate != null)
                return m_oncopyDelegate();
            else
                return false;
        }

        public bool onbeforepaste()
        {
            if (m_onbeforepasteDelegate != null)
                return m_onbeforepasteDelegate();
            else
                return false;
        }

        public bool onpaste()
        {
            if (m_onpasteDelegate != null)
                return m_onpasteDelegate();
            else
                return false;
        }

        /// <summary>
        /// The return value is the delegate's own bool. With m_oncontextmenuDelegate unset the
        /// result is false, and with a handler returning true the result is true; nothing else is
        /// added to or changes that value.
        /// </summary>
        public bool oncontextmenu()
        {
            if (m_oncontextmenuDelegate != null)
                return m_oncontextmenuDelegate();
            else
                return false;
        }

        public void onrowsdelete()
        {
            if (m_onrowsdeleteDelegate != null)
                m_onrowsdeleteDelegate();
        }

        public void onrowsinserted()
        {
            if (m_onrowsinsertedDelegate != null)
                m_onrowsinsertedDelegate();
        }

        public void oncellchange()
        {
            if (m_oncellchangeDelegate != null)
                m_oncellchangeDelegate();
        }

        /// <summary>
        /// Ignores any result and has no default, because the interface method returns void; the
        /// only effect is the delegate call itself.
        /// </summary>
        public void onreadystatechange()
        {
            if (m_onreadystatechangeDelegate != null)
                m_onreadystatechangeDelegate();
        }

        public void onbeforeeditfocus()
        {
            if (m_onbeforeeditfocusDelegate != null)
                m_onbeforeeditfocusDelegate();
        }

        public void onlayoutcomplete()
        {
            if (m_onlayoutcompleteDelegate != null)
                m_onlayoutcompleteDelegate();
        }

        public void onpage()
        {
            if (m_onpageDelegate != null)
                m_onpageDelegate();
        }

        /// <summary>
        /// The paired before-events (onbeforedeactivate here, onbeforeactivate next) each read only
        /// their own field, so setting one has no effect on what the other returns.
        /// </summary>
        public bool onbeforedeactivate()
        {
            if (m_onbeforedeactivateDelegate != null)
                return m_onbeforedeactivateDelegate();
            else
                return false;
        }

        public bool onbeforeactivate()
        {
            if (m_onbeforeactivateDelegate != null)
                return m_onbeforeactivateDelegate();
            else
                return false;
        }

        public void onmove()
        {
            if (m_onmoveDelegate != null)
                m_onmoveDelegate();
        }

        public bool oncontrolselect()
        {
            if (m_oncontrolselectDelegate != null)
                return m_oncontrolselectDelegate();
            else
                return false;
        }

        public bool onmovestart()
        {
            if (m_onmovestartDelegate != null)
                return m_onmovestartDelegate();
            else
                return false;
        }

        public void onmoveend()
        {
            if (m_onmoveendDelegate != null)
                m_onmoveendDelegate();
        }

        public bool onresizestart()
        {
            if (m_onresizestartDelegate != null)
                return m_onresizestartDelegate();
            else
                return false;
        }

        public void onresizeend()
        {
            if (m_onresizeendDelegate != null)
                m_onresizeendDelegate();
        }

        public void onmouseenter()
        {
            if (m_onmouseenterDelegate != null)
                m_onmouseenterDelegate();
        }

        public void onmouseleave()
        {
            if (m_onmouseleaveDelegate != null)
                m_onmouseleaveDelegate();
        }

        /// <summary>
        /// Returns whatever m_onmousewheelDelegate returns; when the field is null the else branch
        /// supplies false, which is the same as the default value of bool.
        /// </summary>
        public bool onmousewheel()
        {
            if (m_onmousewheelDelegate != null)
                return m_onmousewheelDelegate();
            else
                return false;
        }

        public void onactivate()
        {
            if (m_onactivateDelegate != null)
                m_onactivateDelegate();
        }

        public void ondeactivate()
        {
            if (m_ondeactivateDelegate != null)
                m_ondeactivateDelegate();
        }

        public void onfocusin()
        {
            if (m_onfocusinDelegate != null)
                m_onfocusinDelegate();
        }

        public void onfocusout()
        {
            if (m_onfocusoutDelegate != null)
                m_onfocusoutDelegate();
        }

        /// <summary>
        /// Each void method reads only its own field, so clearing m_onloadDelegate silences this
        /// event without affecting onfocusin, onfocusout or any other handler.
        /// </summary>
        public void onload()
        {
            if (m_onloadDelegate != null)
                m_onloadDelegate();
        }

        public bool onhelp()
        {
            if (m_onhelpDelegate != null)
                return m_onhelpDelegate();
            else
                return false;
        }

        /// <summary>
        /// The mouse-button group mixes return shapes: onclick and ondblclick return the delegate's
        /// bool, while onmousedown and onmouseup below return nothing.
        /// </summary>
        public bool onclick()
        {
            if (m_onclickDelegate != null)
                return m_onclickDelegate();
            else
                return false;
        }

        public bool ondblclick()
        {
            if (m_ondblclickDelegate != null)
                return m_ondblclickDelegate();
            else
                return false;
        }

        public bool onkeypress()
        {
            if (m_onkeypressDelegate != null)
                return m_onkeypressDelegate();
            else
                return false;
        }

        /// <summary>
        /// Unlike onkeypress just above, the key-down and key-up methods are void, so their
        /// delegates' results, if any, are not passed back to the caller.
        /// </summary>
        public void onkeydown()
        {
            if (m_onkeydownDelegate != null)
                m_onkeydownDelegate();
        }

        public void onkeyup()
        {
            if (m_onkeyupDelegate != null)
                m_onkeyupDelegate();
        }

        public void onmouseout()
        {
            if (m_onmouseoutDelegate != null)
                m_onmouseoutDelegate();
        }

        public void onmouseover()
        {
            if (m_onmouseoverDelegate != null)
                m_onmouseoverDelegate();
        }

        public void onmousemove()
        {
            if (m_onmousemoveDelegate != null)
                m_onmousemoveDelegate();
        }

        public void onmousedown()
        {
            if (m_onmousedownDelegate != null)
                m_onmousedownDelegate();
        }

        public void onmouseup()
        {
            if (m_onmouseupDelegate != null)
                m_onmouseupDelegate();
        }

        /// <summary>
        /// Same bool pattern: false when unset, otherwise the delegate's result is passed through
        /// with no further checks.
        /// </summary>
        public bool onselectstart()
        {
            if (m_onselectstartDelegate != null)
                return m_onselectstartDelegate();
            else
                return false;
        }

        public void onfilterchange()
        {
            if (m_onfilterchangeDelegate != null)
                m_onfilterchangeDelegate();
        }

        public bool ondragstart()
        {
            if (m_ondragstartDelegate != null)
                return m_ondragstartDelegate();
            else
                return false;
        }

        public bool onbeforeupdate()
        {
            if (m_onbeforeupdateDelegate != null)
                return m_onbeforeupdateDelegate();
            else
                return false;
        }

        public void onafterupdate()
        {
            if (m_onafterupdateDelegate != null)
                m_onafterupdateDelegate();
        }

        /// <summary>
        /// The update and row methods split the same way: onbeforeupdate, onerrorupdate and
        /// onrowexit pass back a bool, while onafterupdate, onrowenter and the dataset methods are
        /// void.
        /// </summary>
        public bool onerrorupdate()
        {
            if (m_onerrorupdateDelegate != null)
                return m_onerrorupdateDelegate();
            else
                return false;
        }

        public bool onrowexit()
        {
            if (m_onrowexitDelegate != null)
                return m_onrowexitDelegate();
            else
                return false;
        }

        public void onrowenter()
        {
            if (m_onrowenterDelegate != null)
                m_onrowenterDelegate();
        }

        public void ondatasetchanged()
        {
            if (m_ondatasetchangedDelegate != null)
                m_ondatasetchangedDelegate();
        }

        public void ondataavailable()
        {
            if (m_ondataavailableDelegate != null)
                m_ondataavailableDelegate();
        }

        public void ondatasetcomplete()
        {
            if (m_ondatasetcompleteDelegate != null)
                m_ondatasetcompleteDelegate();
        }

        public void onlosecapture()
        {
            if (m_onlosecaptureDelegate != null)
                m_onlosecaptureDelegate();
        }

        /// <summary>
        /// Takes no arguments, so a handler attached here learns only that the event fired; any
        /// detail about which property changed has to be read from elsewhere.
        /// </summary>
        public void onpropertychange()
        {
            if (m_onpropertychangeDelegate != null)
                m_onpropertychangeDelegate();
        }

        public void onscroll()
        {
            if (m_onscrollDelegate != null)
                m_onscrollDelegate();
        }

        public void onfocus()
        {
            if (m_onfocusDelegate != null)
                m_onfocusDelegate();
        }

        public void onblur()
        {
            if (m_onblurDelegate != null)
                m_onblurDelegate();
        }

        public void onresize()
        {
            if (m_onresizeDelegate != null)
                m_onresizeDelegate();
        }

        /// <summary>
        /// The drag methods differ in shape: ondrag, ondragstart, ondragenter and ondragover return
        /// bool with false as the no-handler default, while ondragend and ondragleave are void.
        /// </summary>
        public bool ondrag()
        {
            if (m_ondragDelegate != null)
                return m_ondragDelegate();
            else
                return false;
        }

        public void ondragend()
        {
            if (m_ondragendDelegate != null)
                m_ondragendDelegate();
        }

        public bool ondragenter()
        {
            if (m_ondragenterDelegate != null)
                return m_ondragenterDelegate();
            else
                return false;
        }

        /// <summary>
        /// Last bool forwarder; with m_ondragoverDelegate null it returns false, the same as every
        /// other bool method here.
        /// </summary>
        public bool ondragover()
        {
            if (m_ondragoverDelegate != null)
                return m_ondragoverDelegate();
            else
                return false;
        }

        /// <summary>
        /// Being internal, only code in the same assembly can create a sink; callers outside it can
        /// only receive instances.
        /// </summary>
        internal HTMLFrameSiteEvents_SinkHelper() {
            // m_dwCookie starts at 0; no method shown here reads or changes it after construction.
            m_dwCookie = 0;
            // Every delegate field is set to null one by one, so each forwarding method above
            // takes its empty branch (no call, or false) until a delegate is assigned.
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
            m_onloadDelegate = null;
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
            // m_ondragoverDelegate is the last field set, which leaves the whole sink inert until
            // handlers are attached.
            m_ondragoverDelegate = null;
        }
    }
}
