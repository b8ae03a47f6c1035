/*
 * The TypeLibType and ClassInterface attributes on the class come from this namespace. FHidden
 * marks the type as hidden in an exported type library. ClassInterfaceType.None means no class
 * interface is generated, so COM callers reach the object only through the HTMLElementEvents
 * interface it implements.
 */
using System.Runtime.InteropServices;
namespace mshtml
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class HTMLElementEvents_SinkHelper : HTMLElementEvents
    {
        /// <summary>
        /// Each void handler here follows one pattern: a call through HTMLElementEvents is
        /// forwarded to the matching delegate field when one is attached. With the field null the
        /// call returns at once and nothing reaches the caller.
        /// </summary>
        public void ondragleave()
        {
            if ((m_ondragleaveDelegate != null))
            {
                // The delegate takes no arguments, so no event data is passed on; a handler learns
                // only that this particular event fired.
                m_ondragleaveDelegate();
            }
        }
        
        /// <summary>
        /// Each bool handler relies on short-circuit &amp;&amp;, so the delegate is invoked only
        /// when the field is non-null. With no delegate the left side is false and ondrop returns
        /// false without calling anything. With a delegate attached that returns true, true
        /// &amp;&amp; true gives true.
        /// </summary>
        public bool ondrop()
        {
            return (m_ondropDelegate != null) && m_ondropDelegate();
        }
        
        /// <summary>
        /// Same forwarding as ondrop. If the field holds a multicast delegate combining several
        /// handlers, invoking it runs them all in order, and only the last handler's return value
        /// comes back to the caller.
        /// </summary>
        public bool onbeforecut()
        {
            return (m_onbeforecutDelegate != null) && m_onbeforecutDelegate();
        }
        
        /// <summary>
        /// With no handler set, oncut reports false to its caller rather than throwing, so an
        /// unsubscribed event reads the same as a handler that returned false.
        /// </summary>
        public bool oncut()
        {
            return (m_oncutDelegate != null) && m_oncutDelegate();
        }
        
        /// <summary>
        /// The before-copy notification uses the bool pattern, while oncopy just below uses it too;
        /// each returns whatever the attached delegate returns, or false when unset.
        /// </summary>
        public bool onbeforecopy()
        {
            return (m_onbeforecopyDelegate != null) && m_onbeforecopyDelegate();
        }
        
        public bool oncopy()
        {
            return (m_oncopyDelegate != null) && m_oncopyDelegate();
        }
        
        /// <summary>
        /// Paste notifications come in pairs, onbeforepaste followed by onpaste. Each reads its own
        /// field, so attaching one handler has no effect on the other.
        /// </summary>
        public bool onbeforepaste()
        {
            return (m_onbeforepasteDelegate != null) && m_onbeforepasteDelegate();
        }
        
        public bool onpaste()
        {
            return (m_onpasteDelegate != null) && m_onpasteDelegate();
        }
        
        /// <summary>
        /// The handler's return value becomes this method's result unchanged, so whatever the
        /// attached delegate decides is what the COM caller sees.
        /// </summary>
        public bool oncontextmenu()
        {
            return (m_oncontextmenuDelegate != null) && m_oncontextmenuDelegate();
        }
        
        /// <summary>
        /// The row and cell notifications below are void, so any result a handler computes is not
        /// returned to the caller.
        /// </summary>
        public void onrowsdelete()
        {
            if ((m_onrowsdeleteDelegate != null))
            {
                m_onrowsdeleteDelegate();
            }
        }
        
        public void onrowsinserted()
        {
            if ((m_onrowsinsertedDelegate != null))
            {
                m_onrowsinsertedDelegate();
            }
        }
        
        public void oncellchange()
        {
            if ((m_oncellchangeDelegate != null))
            {
                m_oncellchangeDelegate();
            }
        }
        
        /// <summary>
        /// The null check guards the invocation: calling a null delegate field would throw
        /// NullReferenceException, so an unset handler must fall through silently.
        /// </summary>
        public void onreadystatechange()
        {
            if ((m_onreadystatechangeDelegate != null))
            {
                m_onreadystatechangeDelegate();
            }
        }
        
        public void onbeforeeditfocus()
        {
            if ((m_onbeforeeditfocusDelegate != null))
            {
                m_onbeforeeditfocusDelegate();
            }
        }
        
        public void onlayoutcomplete()
        {
            if ((m_onlayoutcompleteDelegate != null))
            {
                m_onlayoutcompleteDelegate();
            }
        }
        
        public void onpage()
        {
            if ((m_onpageDelegate != null))
            {
                m_onpageDelegate();
            }
        }
        
        /// <summary>
        /// The deactivate/activate pair returns bool through the same &amp;&amp; pattern, yielding
        /// false when the field is null.
        /// </summary>
        public bool onbeforedeactivate()
        {
            return (m_onbeforedeactivateDelegate != null) && m_onbeforedeactivateDelegate();
        }
        
        public bool onbeforeactivate()
        {
            return (m_onbeforeactivateDelegate != null) && m_onbeforeactivateDelegate();
        }
        
        public void onmove()
        {
            if ((m_onmoveDelegate != null))
            {
                m_onmoveDelegate();
            }
        }
        
        /// <summary>
        /// Among the move and resize members, only oncontrolselect, onmovestart and onresizestart
        /// return bool. onmove, onmoveend and onresizeend are void and return nothing.
        /// </summary>
        public bool oncontrolselect()
        {
            return (m_oncontrolselectDelegate != null) && m_oncontrolselectDelegate();
        }
        
        public bool onmovestart()
        {
            return (m_onmovestartDelegate != null) && m_onmovestartDelegate();
        }
        
        public void onmoveend()
        {
            if ((m_onmoveendDelegate != null))
            {
                m_onmoveendDelegate();
            }
        }
        
        public bool onresizestart()
        {
            return (m_onresizestartDelegate != null) && m_onresizestartDelegate();
        }
        
        public void onresizeend()
        {
            if ((m_onresizeendDelegate != null))
            {
                m_onresizeendDelegate();
            }
        }
        
        /// <summary>
        /// The mouse-enter and mouse-leave handlers are void, so no value flows back to the caller.
        /// </summary>
        public void onmouseenter()
        {
            if ((m_onmouseenterDelegate != null))
            {
                m_onmouseenterDelegate();
            }
        }
        
        public void onmouseleave()
        {
            if ((m_onmouseleaveDelegate != null))
            {
                m_onmouseleaveDelegate();
            }
        }
        
        /// <summary>
        /// onmousewheel is a bool member and, with no delegate, yields false by short-circuit
        /// before the delegate is touched.
        /// </summary>
        public bool onmousewheel()
        {
            return (m_onmousewheelDelegate != null) && m_onmousewheelDelegate();
        }
        
        public void onactivate()
        {
            if ((m_onactivateDelegate != null))
            {
                m_onactivateDelegate();
            }
        }
        
        public void ondeactivate()
        {
            if ((m_ondeactivateDelegate != null))
            {
                m_ondeactivateDelegate();
            }
        }
        
        public void onfocusin()
        {
            if ((m_onfocusinDelegate != null))
            {
                m_onfocusinDelegate();
            }
        }
        
        public void onfocusout()
        {
            if ((m_onfocusoutDelegate != null))
            {
                m_onfocusoutDelegate();
            }
        }
        
        /// <summary>
        /// onhelp, onclick, ondblclick and onkeypress all return the attached delegate's bool. Each
        /// gives false when its own field is null, independent of the others.
        /// </summary>
        public bool onhelp()
        {
            return (m_onhelpDelegate != null) && m_onhelpDelegate();
        }
        
        public bool onclick()
        {
            return (m_onclickDelegate != null) && m_onclickDelegate();
        }
        
        public bool ondblclick()
        {
            return (m_ondblclickDelegate != null) && m_ondblclickDelegate();
        }
        
        public bool onkeypress()
        {
            return (m_onkeypressDelegate != null) && m_onkeypressDelegate();
        }
        
        /// <summary>
        /// Unlike onkeypress above, the key-down and key-up members are void, so their handlers'
        /// outcome is not reported back to the caller.
        /// </summary>
        public void onkeydown()
        {
            if ((m_onkeydownDelegate != null))
            {
                m_onkeydownDelegate();
            }
        }
        
        public void onkeyup()
        {
            if ((m_onkeyupDelegate != null))
            {
                m_onkeyupDelegate();
            }
        }
        
        /// <summary>
        /// The mouse-movement and mouse-button members that follow are all void forwarders of the
        /// same shape.
        /// </summary>
        public void onmouseout()
        {
            if ((m_onmouseoutDelegate != null))
            {
                m_onmouseoutDelegate();
            }
        }
        
        public void onmouseover()
        {
            if ((m_onmouseoverDelegate != null))
            {
                m_onmouseoverDelegate();
            }
        }
        
        public void onmousemove()
        {
            if ((m_onmousemoveDelegate != null))
            {
                m_onmousemoveDelegate();
            }
        }
        
        public void onmousedown()
        {
            if ((m_onmousedownDelegate != null))
            {
                m_onmousedownDelegate();
            }
        }
        
        public void onmouseup()
        {
            if ((m_onmouseupDelegate != null))
            {
                m_onmouseupDelegate();
            }
        }
        
        /// <summary>
        /// onselectstart returns the delegate's bool, or false when no delegate is attached.
        /// </summary>
        public bool onselectstart()
        {
            return (m_onselectstartDelegate != null) && m_onselectstartDelegate();
        }
        
        public void onfilterchange()
        {
            if ((m_onfilterchangeDelegate != null))
            {
                m_onfilterchangeDelegate();
            }
        }
        
        /// <summary>
        /// ondragstart starts a run of bool members interleaved with void ones: onbeforeupdate,
        /// onerrorupdate and onrowexit return bool, while onafterupdate and onrowenter are void.
        /// </summary>
        public bool ondragstart()
        {
            return (m_ondragstartDelegate != null) && m_ondragstartDelegate();
        }
        
        public bool onbeforeupdate()
        {
            return (m_onbeforeupdateDelegate != null) && m_onbeforeupdateDelegate();
        }
        
        public void onafterupdate()
        {
            if ((m_onafterupdateDelegate != null))
            {
                m_onafterupdateDelegate();
            }
        }
        
        public bool onerrorupdate()
        {
            return (m_onerrorupdateDelegate != null) && m_onerrorupdateDelegate();
        }
        
        public bool onrowexit()
        {
            return (m_onrowexitDelegate != null) && m_onrowexitDelegate();
        }
        
        public void onrowenter()
        {
            if ((m_onrowenterDelegate != null))
            {
                m_onrowenterDelegate();
            }
        }
        
        /// <summary>
        /// The dataset notifications are void forwarders; invoking them with no delegate attached
        /// is a no-op.
        /// </summary>
        public void ondatasetchanged()
        {
            if ((m_ondatasetchangedDelegate != null))
            {
                m_ondatasetchangedDelegate();
            }
        }
        
        public void ondataavailable()
        {
            if ((m_ondataavailableDelegate != null))
            {
                m_ondataavailableDelegate();
            }
        }
        
        public void ondatasetcomplete()
        {
            if ((m_ondatasetcompleteDelegate != null))
            {
                m_ondatasetcompleteDelegate();
            }
        }
        
        public void onlosecapture()
        {
            if ((m_onlosecaptureDelegate != null))
            {
                m_onlosecaptureDelegate();
            }
        }
        
        /// <summary>
        /// onpropertychange, onscroll, onfocus, onblur and onresize all follow the void pattern,
        /// each reading only its own field.
        /// </summary>
        public void onpropertychange()
        {
            if ((m_onpropertychangeDelegate != null))
            {
                m_onpropertychangeDelegate();
            }
        }
        
        public void onscroll()
        {
            if ((m_onscrollDelegate != null))
            {
                m_onscrollDelegate();
            }
        }
        
        public void onfocus()
        {
            if ((m_onfocusDelegate != null))
            {
                m_onfocusDelegate();
            }
        }
        
        public void onblur()
        {
            if ((m_onblurDelegate != null))
            {
                m_onblurDelegate();
            }
        }
        
        public void onresize()
        {
            if ((m_onresizeDelegate != null))
            {
                m_onresizeDelegate();
            }
        }
        
        /// <summary>
        /// ondrag, ondragenter and ondragover return the delegate's bool, while ondragend is void.
        /// An unset bool handler here yields false, as in every bool member above.
        /// </summary>
        public bool ondrag()
        {
            return (m_ondragDelegate != null) && m_ondragDelegate();
        }
        
        public void ondragend()
        {
            if ((m_ondragendDelegate != null))
            {
                m_ondragendDelegate();
            }
        }
        
        public bool ondragenter()
        {
            return (m_ondragenterDelegate != null) && m_ondragenterDelegate();
        }
        
        public bool ondragover()
        {
            return (m_ondragoverDelegate != null) && m_ondragoverDelegate();
        }
        
        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create a sink helper.
        /// A new instance starts with the cookie at 0 and every delegate field cleared, so until a
        /// field is assigned each bool member returns false and each void member does nothing.
        /// </summary>
        internal HTMLElementEvents_SinkHelper()
        {
            // m_dwCookie starts at 0 before any other state is set.
            this.m_dwCookie = 0;
            // Reference-type fields already default to null, so these assignments match the
            // runtime's initial state. They spell out that no handler is attached when
            // construction ends.
            this.m_ondragleaveDelegate = null;
            this.m_ondropDelegate = null;
            this.m_onbeforecutDelegate = null;
            this.m_oncutDelegate = null;
            this.m_onbeforecopyDelegate = null;
            this.m_oncopyDelegate = null;
            this.m_onbeforepasteDelegate = null;
            this.m_onpasteDelegate = null;
            this.m_oncontextmenuDelegate = null;
            this.m_onrowsdeleteDelegate = null;
            this.m_onrowsinsertedDelegate = null;
            this.m_oncellchangeDelegate = null;
            this.m_onreadystatechangeDelegate = null;
            this.m_onbeforeeditfocusDelegate = null;
            this.m_onlayoutcompleteDelegate = null;
            this.m_onpageDelegate = null;
            this.m_onbeforedeactivateDelegate = null;
            this.m_onbeforeactivateDelegate = null;
            this.m_onmoveDelegate = null;
            this.m_oncontrolselectDelegate = null;
            this.m_onmovestartDelegate = null;
            this.m_onmoveendDelegate = null;
            this.m_onresizestartDelegate = null;
            this.m_onresizeendDelegate = null;
            this.m_onmouseenterDelegate = null;
            this.m_onmouseleaveDelegate = null;
            this.m_onmousewheelDelegate = null;
            this.m_onactivateDelegate = null;
            this.m_ondeactivateDelegate = null;
            this.m_onfocusinDelegate = null;
            this.m_onfocusoutDelegate = null;
            this.m_onhelpDelegate = null;
            this.m_onclickDelegate = null;
            this.m_ondblclickDelegate = null;
            this.m_onkeypressDelegate = null;
            this.m_onkeydownDelegate = null;
            this.m_onkeyupDelegate = null;
            this.m_onmouseoutDelegate = null;
            this.m_onmouseoverDelegate = null;
            this.m_onmousemoveDelegate = null;
            this.m_onmousedownDelegate = null;
            this.m_onmouseupDelegate = null;
            this.m_onselectstartDelegate = null;
            this.m_onfilterchangeDelegate = null;
            this.m_ondragstartDelegate = null;
            this.m_onbeforeupdateDelegate = null;
            this.m_onafterupdateDelegate = null;
            this.m_onerrorupdateDelegate = null;
            this.m_onrowexitDelegate = null;
            this.m_onrowenterDelegate = null;
            this.m_ondatasetchangedDelegate = null;
            this.m_ondataavailableDelegate = null;
            this.m_ondatasetcompleteDelegate = null;
            this.m_onlosecaptureDelegate = null;
            this.m_onpropertychangeDelegate = null;
            this.m_onscrollDelegate = null;
            this.m_onfocusDelegate = null;
            this.m_onblurDelegate = null;
            this.m_onresizeDelegate = null;
            this.m_ondragDelegate = null;
            this.m_ondragendDelegate = null;
            this.m_ondragenterDelegate = null;
            // After this last assignment the object holds no delegates, so any event call made
            // before handlers are attached is absorbed without error.
            this.m_ondragoverDelegate = null;
        }
    }
}
