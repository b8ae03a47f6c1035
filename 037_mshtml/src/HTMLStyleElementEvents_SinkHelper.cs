/*
 * Forwards each event method of the HTMLStyleElementEvents interface to a matching delegate field,
 * so that a caller holding the interface reaches whatever handler is stored for that event. Every
 * method follows one pattern: test its field for null, invoke the delegate if present, and, for
 * methods returning bool, pass back the delegate's result, falling back to false when nothing is
 * stored. The fields are the only state, and they are shared between the internal constructor,
 * which clears them all along with m_dwCookie, and the code that later assigns them. No call order
 * is required, so any event method may run before a handler is set and then simply does nothing or
 * returns false. The attributes hide the class in type-library browsers and stop a class interface
 * from being generated, so COM clients see it only through the interfaces it implements.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
    [
      TypeLibType(TypeLibTypeFlags.FHidden),
      ClassInterface(ClassInterfaceType.None)
    ]
    public sealed partial class HTMLStyleElementEvents_SinkHelper : HTMLStyleElementEvents
    {
        /// <summary>
        /// A void event: when m_onerrorDelegate is null the call does nothing, and the null test is
        /// what keeps the invocation from throwing NullReferenceException when no handler is
        /// attached.
        /// </summary>
        public void onerror()
        {
            if (m_onerrorDelegate != null)
                m_onerrorDelegate();
        }

        /// <summary>
        /// Only this one of the five drag events without a result is void together with ondragend;
        /// the other drag methods return bool and pass back the handler's answer.
        /// </summary>
        public void ondragleave()
        {
            if (m_ondragleaveDelegate != null)
                m_ondragleaveDelegate();
        }

        /// <summary>
        /// A bool event hands back the stored delegate's answer. If the delegate is a multicast
        /// chain of two handlers returning true and then false, C# invokes both in order and only
        /// the last result, false, is returned here.
        /// </summary>
        public bool ondrop()
        {
            if (m_ondropDelegate != null)
                return m_ondropDelegate();
            // With no handler the method reports false, so the caller cannot tell an absent
            // handler from one that returned false.
            return false;
        }

        /// <summary>
        /// The "before" method and its plain partner, here onbeforecut and oncut, use separate
        /// fields and never call each other, so each needs its own handler.
        /// </summary>
        public bool onbeforecut()
        {
            if (m_onbeforecutDelegate != null)
                return m_onbeforecutDelegate();
            return false;
        }

        public bool oncut()
        {
            if (m_oncutDelegate != null)
                return m_oncutDelegate();
            return false;
        }

        /// <summary>
        /// Same pairing for copy: a handler stored only for oncopy leaves onbeforecopy returning
        /// false.
        /// </summary>
        public bool onbeforecopy()
        {
            if (m_onbeforecopyDelegate != null)
                return m_onbeforecopyDelegate();
            return false;
        }

        public bool oncopy()
        {
            if (m_oncopyDelegate != null)
                return m_oncopyDelegate();
            return false;
        }

        /// <summary>
        /// Same pairing for paste; both methods return bool and fall back to false independently.
        /// </summary>
        public bool onbeforepaste()
        {
            if (m_onbeforepasteDelegate != null)
                return m_onbeforepasteDelegate();
            return false;
        }

        public bool onpaste()
        {
            if (m_onpasteDelegate != null)
                return m_onpasteDelegate();
            return false;
        }

        /// <summary>
        /// Returns the handler's result for the context-menu event, or false when no handler is
        /// stored.
        /// </summary>
        public bool oncontextmenu()
        {
            if (m_oncontextmenuDelegate != null)
                return m_oncontextmenuDelegate();
            return false;
        }

        /// <summary>
        /// The row and cell notifications in this group are void, so any value a handler might
        /// compute is not passed back.
        /// </summary>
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
        /// Runs the stored handler, if any, each time the method is called; the class keeps no
        /// record of earlier states.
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
        /// onbeforedeactivate and onbeforeactivate return bool while onactivate and ondeactivate
        /// further down are void, so only the "before" pair can hand a result back.
        /// </summary>
        public bool onbeforedeactivate()
        {
            if (m_onbeforedeactivateDelegate != null)
                return m_onbeforedeactivateDelegate();
            return false;
        }

        public bool onbeforeactivate()
        {
            if (m_onbeforeactivateDelegate != null)
                return m_onbeforeactivateDelegate();
            return false;
        }

        /// <summary>
        /// Within the move group only onmovestart returns a value; onmove and onmoveend are void.
        /// </summary>
        public void onmove()
        {
            if (m_onmoveDelegate != null)
                m_onmoveDelegate();
        }

        public bool oncontrolselect()
        {
            if (m_oncontrolselectDelegate != null)
                return m_oncontrolselectDelegate();
            return false;
        }

        public bool onmovestart()
        {
            if (m_onmovestartDelegate != null)
                return m_onmovestartDelegate();
            return false;
        }

        public void onmoveend()
        {
            if (m_onmoveendDelegate != null)
                m_onmoveendDelegate();
        }

        /// <summary>
        /// The resize group mirrors the move group: onresizestart returns bool, onresizeend and
        /// onresize are void.
        /// </summary>
        public bool onresizestart()
        {
            if (m_onresizestartDelegate != null)
                return m_onresizestartDelegate();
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
        /// The only mouse method apart from the click methods that returns bool; the enter, leave,
        /// move, over, out, down and up methods are void.
        /// </summary>
        public bool onmousewheel()
        {
            if (m_onmousewheelDelegate != null)
                return m_onmousewheelDelegate();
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
        /// Void, so a handler for the load event has no way to report a result through this method.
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
            return false;
        }

        /// <summary>
        /// onclick and ondblclick return the handler's bool, whereas the lower-level onmousedown
        /// and onmouseup below are void.
        /// </summary>
        public bool onclick()
        {
            if (m_onclickDelegate != null)
                return m_onclickDelegate();
            return false;
        }

        public bool ondblclick()
        {
            if (m_ondblclickDelegate != null)
                return m_ondblclickDelegate();
            return false;
        }

        /// <summary>
        /// Of the three key events only onkeypress returns bool; onkeydown and onkeyup are void.
        /// </summary>
        public bool onkeypress()
        {
            if (m_onkeypressDelegate != null)
                return m_onkeypressDelegate();
            return false;
        }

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
        /// Returns the handler's result, or false with none stored.
        /// </summary>
        public bool onselectstart()
        {
            if (m_onselectstartDelegate != null)
                return m_onselectstartDelegate();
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
            return false;
        }

        /// <summary>
        /// Of the update trio, onbeforeupdate and onerrorupdate return bool and onafterupdate is
        /// void.
        /// </summary>
        public bool onbeforeupdate()
        {
            if (m_onbeforeupdateDelegate != null)
                return m_onbeforeupdateDelegate();
            return false;
        }

        public void onafterupdate()
        {
            if (m_onafterupdateDelegate != null)
                m_onafterupdateDelegate();
        }

        public bool onerrorupdate()
        {
            if (m_onerrorupdateDelegate != null)
                return m_onerrorupdateDelegate();
            return false;
        }

        /// <summary>
        /// onrowexit returns bool while its counterpart onrowenter is void.
        /// </summary>
        public bool onrowexit()
        {
            if (m_onrowexitDelegate != null)
                return m_onrowexitDelegate();
            return false;
        }

        public void onrowenter()
        {
            if (m_onrowenterDelegate != null)
                m_onrowenterDelegate();
        }

        /// <summary>
        /// The three dataset notifications are void and independent, each with its own field.
        /// </summary>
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
        /// Runs the stored handler, if any; no property name or value reaches it, because the
        /// delegate takes no arguments.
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
        /// ondrag, ondragenter and ondragover each return their handler's bool or false, while
        /// ondragend is void.
        /// </summary>
        public bool ondrag()
        {
            if (m_ondragDelegate != null)
                return m_ondragDelegate();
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
            return false;
        }

        public bool ondragover()
        {
            if (m_ondragoverDelegate != null)
                return m_ondragoverDelegate();
            return false;
        }

        /// <summary>
        /// Internal, so only code in the same assembly can create a sink. The assignments give the
        /// same values fresh fields already hold, 0 and null, so a new instance starts with every
        /// event method doing nothing or returning false until a field is set.
        /// </summary>
        internal HTMLStyleElementEvents_SinkHelper()
        {
            m_dwCookie = 0;
            // The delegate fields are cleared one per event method, in the same order as the
            // methods above; a field added for a new event method belongs in this list too.
            m_onerrorDelegate = null;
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
            // Last of the clears; after the constructor returns, no handler is attached for any
            // event.
            m_ondragoverDelegate = null;
        }
    }
}
