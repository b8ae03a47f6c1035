/*
 * Routes calls on the HTMLControlElementEvents interface to delegate fields on the same object,
 * one field per event. Each interface method reads only its own field and invokes it when a
 * delegate is assigned. With no delegate, void events do nothing and bool events return false. The
 * internal constructor zeroes the cookie and clears every delegate, so a new instance ignores all
 * events until code in the same assembly assigns handlers. The attributes stop a class interface
 * from being generated for COM and hide the type in type library browsers, so only the implemented
 * event interface is exposed.
 */
using System.Runtime.InteropServices;
namespace mshtml {
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLControlElementEvents_SinkHelper : HTMLControlElementEvents {
        /// <summary>
        /// Void events give no result, so the caller cannot tell whether a handler ran. With no
        /// delegate assigned, the call is a no-op.
        /// </summary>
        public void ondragleave() {
            // Without this null check, calling an unassigned delegate would throw
            // NullReferenceException out of the interface call into the code that raised the
            // event.
            if ((m_ondragleaveDelegate != null)) {
                m_ondragleaveDelegate();
            }
        }

        /// <summary>
        /// Bool events pass the handler's result back unchanged. For example, with a handler
        /// returning true, ondrop returns true.
        /// </summary>
        public bool ondrop() {
            if ((m_ondropDelegate != null)) {
                // If several handlers are combined into this delegate, they all run in order and
                // only the last one's return value comes back; the earlier results are discarded.
                return m_ondropDelegate();
            }
            // default(bool) is false, so an unhandled ondrop reports false to whatever raised it.
            return default(bool);
        }

        /// <summary>
        /// Each event has its own field, so handlers never cross between events. With only the
        /// oncut delegate assigned, onbeforecut still returns false.
        /// </summary>
        public bool onbeforecut() {
            if ((m_onbeforecutDelegate != null)) {
                return m_onbeforecutDelegate();
            }
            return default(bool);
        }

        public bool oncut() {
            if ((m_oncutDelegate != null)) {
                return m_oncutDelegate();
            }
            return default(bool);
        }

        public bool onbeforecopy() {
            if ((m_onbeforecopyDelegate != null)) {
                return m_onbeforecopyDelegate();
            }
            return default(bool);
        }

        public bool oncopy() {
            if ((m_oncopyDelegate != null)) {
                return m_oncopyDelegate();
            }
            return default(bool);
        }

        public bool onbeforepaste() {
            if ((m_onbeforepasteDelegate != null)) {
                return m_onbeforepasteDelegate();
            }
            return default(bool);
        }

        public bool onpaste() {
            if ((m_onpasteDelegate != null)) {
                return m_onpasteDelegate();
            }
            return default(bool);
        }

        public bool oncontextmenu() {
            if ((m_oncontextmenuDelegate != null)) {
                return m_oncontextmenuDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// Row and cell events are void like ondragleave. None of them passes arguments, so a
        /// handler learns only that the event fired, not which row or cell changed.
        /// </summary>
        public void onrowsdelete() {
            if ((m_onrowsdeleteDelegate != null)) {
                m_onrowsdeleteDelegate();
            }
        }

        public void onrowsinserted() {
            if ((m_onrowsinsertedDelegate != null)) {
                m_onrowsinsertedDelegate();
            }
        }

        public void oncellchange() {
            if ((m_oncellchangeDelegate != null)) {
                m_oncellchangeDelegate();
            }
        }

        /// <summary>
        /// The delegate is invoked with no parameters, so any state detail must be read by the
        /// handler from elsewhere.
        /// </summary>
        public void onreadystatechange() {
            if ((m_onreadystatechangeDelegate != null)) {
                m_onreadystatechangeDelegate();
            }
        }

        public void onbeforeeditfocus() {
            if ((m_onbeforeeditfocusDelegate != null)) {
                m_onbeforeeditfocusDelegate();
            }
        }

        public void onlayoutcomplete() {
            if ((m_onlayoutcompleteDelegate != null)) {
                m_onlayoutcompleteDelegate();
            }
        }

        public void onpage() {
            if ((m_onpageDelegate != null)) {
                m_onpageDelegate();
            }
        }

        /// <summary>
        /// onbeforedeactivate and onbeforeactivate return their own delegates' results
        /// independently. With neither assigned, both return false.
        /// </summary>
        public bool onbeforedeactivate() {
            if ((m_onbeforedeactivateDelegate != null)) {
                return m_onbeforedeactivateDelegate();
            }
            return default(bool);
        }

        public bool onbeforeactivate() {
            if ((m_onbeforeactivateDelegate != null)) {
                return m_onbeforeactivateDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// Within one group of events, some return a value and some do not. onmove is void,
        /// onmovestart returns bool and onmoveend is void, so only a onmovestart handler can pass a
        /// result back.
        /// </summary>
        public void onmove() {
            if ((m_onmoveDelegate != null)) {
                m_onmoveDelegate();
            }
        }

        public bool oncontrolselect() {
            if ((m_oncontrolselectDelegate != null)) {
                return m_oncontrolselectDelegate();
            }
            return default(bool);
        }

        public bool onmovestart() {
            if ((m_onmovestartDelegate != null)) {
                return m_onmovestartDelegate();
            }
            return default(bool);
        }

        public void onmoveend() {
            if ((m_onmoveendDelegate != null)) {
                m_onmoveendDelegate();
            }
        }

        /// <summary>
        /// Only the start of a resize returns a result. onresizeend below, like onmoveend, is void.
        /// </summary>
        public bool onresizestart() {
            if ((m_onresizestartDelegate != null)) {
                return m_onresizestartDelegate();
            }
            return default(bool);
        }

        public void onresizeend() {
            if ((m_onresizeendDelegate != null)) {
                m_onresizeendDelegate();
            }
        }

        public void onmouseenter() {
            if ((m_onmouseenterDelegate != null)) {
                m_onmouseenterDelegate();
            }
        }

        public void onmouseleave() {
            if ((m_onmouseleaveDelegate != null)) {
                m_onmouseleaveDelegate();
            }
        }

        /// <summary>
        /// Like the other bool events, an unhandled onmousewheel returns false rather than
        /// throwing.
        /// </summary>
        public bool onmousewheel() {
            if ((m_onmousewheelDelegate != null)) {
                return m_onmousewheelDelegate();
            }
            return default(bool);
        }

        public void onactivate() {
            if ((m_onactivateDelegate != null)) {
                m_onactivateDelegate();
            }
        }

        public void ondeactivate() {
            if ((m_ondeactivateDelegate != null)) {
                m_ondeactivateDelegate();
            }
        }

        public void onfocusin() {
            if ((m_onfocusinDelegate != null)) {
                m_onfocusinDelegate();
            }
        }

        public void onfocusout() {
            if ((m_onfocusoutDelegate != null)) {
                m_onfocusoutDelegate();
            }
        }

        public bool onhelp() {
            if ((m_onhelpDelegate != null)) {
                return m_onhelpDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// For example, with a single handler returning true, onclick returns true. If handler A
        /// returning true is combined with handler B returning false, onclick returns false,
        /// because B runs last.
        /// </summary>
        public bool onclick() {
            if ((m_onclickDelegate != null)) {
                return m_onclickDelegate();
            }
            return default(bool);
        }

        public bool ondblclick() {
            if ((m_ondblclickDelegate != null)) {
                return m_ondblclickDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// onkeypress returns bool, while onkeydown and onkeyup below are void. Only a keypress
        /// handler's result reaches the caller.
        /// </summary>
        public bool onkeypress() {
            if ((m_onkeypressDelegate != null)) {
                return m_onkeypressDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// Any value a onkeydown handler computes cannot be returned through this method.
        /// </summary>
        public void onkeydown() {
            if ((m_onkeydownDelegate != null)) {
                m_onkeydownDelegate();
            }
        }

        public void onkeyup() {
            if ((m_onkeyupDelegate != null)) {
                m_onkeyupDelegate();
            }
        }

        public void onmouseout() {
            if ((m_onmouseoutDelegate != null)) {
                m_onmouseoutDelegate();
            }
        }

        public void onmouseover() {
            if ((m_onmouseoverDelegate != null)) {
                m_onmouseoverDelegate();
            }
        }

        public void onmousemove() {
            if ((m_onmousemoveDelegate != null)) {
                m_onmousemoveDelegate();
            }
        }

        public void onmousedown() {
            if ((m_onmousedownDelegate != null)) {
                m_onmousedownDelegate();
            }
        }

        public void onmouseup() {
            if ((m_onmouseupDelegate != null)) {
                m_onmouseupDelegate();
            }
        }

        /// <summary>
        /// onselectstart follows the same rule: the delegate's result when one is assigned, false
        /// otherwise.
        /// </summary>
        public bool onselectstart() {
            if ((m_onselectstartDelegate != null)) {
                return m_onselectstartDelegate();
            }
            return default(bool);
        }

        public void onfilterchange() {
            if ((m_onfilterchangeDelegate != null)) {
                m_onfilterchangeDelegate();
            }
        }

        /// <summary>
        /// Among the drag events, ondragstart, ondrag, ondragenter, ondragover and ondrop return
        /// bool, while ondragend and ondragleave are void.
        /// </summary>
        public bool ondragstart() {
            if ((m_ondragstartDelegate != null)) {
                return m_ondragstartDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// Of the update events, onbeforeupdate and onerrorupdate return bool; onafterupdate is
        /// void.
        /// </summary>
        public bool onbeforeupdate() {
            if ((m_onbeforeupdateDelegate != null)) {
                return m_onbeforeupdateDelegate();
            }
            return default(bool);
        }

        public void onafterupdate() {
            if ((m_onafterupdateDelegate != null)) {
                m_onafterupdateDelegate();
            }
        }

        public bool onerrorupdate() {
            if ((m_onerrorupdateDelegate != null)) {
                return m_onerrorupdateDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// onrowexit returns a result but onrowenter below does not, so a handler can only pass a
        /// value back when a row is left.
        /// </summary>
        public bool onrowexit() {
            if ((m_onrowexitDelegate != null)) {
                return m_onrowexitDelegate();
            }
            return default(bool);
        }

        public void onrowenter() {
            if ((m_onrowenterDelegate != null)) {
                m_onrowenterDelegate();
            }
        }

        public void ondatasetchanged() {
            if ((m_ondatasetchangedDelegate != null)) {
                m_ondatasetchangedDelegate();
            }
        }

        public void ondataavailable() {
            if ((m_ondataavailableDelegate != null)) {
                m_ondataavailableDelegate();
            }
        }

        public void ondatasetcomplete() {
            if ((m_ondatasetcompleteDelegate != null)) {
                m_ondatasetcompleteDelegate();
            }
        }

        public void onlosecapture() {
            if ((m_onlosecaptureDelegate != null)) {
                m_onlosecaptureDelegate();
            }
        }

        /// <summary>
        /// onpropertychange passes no property name, so the handler is told only that some change
        /// occurred.
        /// </summary>
        public void onpropertychange() {
            if ((m_onpropertychangeDelegate != null)) {
                m_onpropertychangeDelegate();
            }
        }

        public void onscroll() {
            if ((m_onscrollDelegate != null)) {
                m_onscrollDelegate();
            }
        }

        public void onfocus() {
            if ((m_onfocusDelegate != null)) {
                m_onfocusDelegate();
            }
        }

        public void onblur() {
            if ((m_onblurDelegate != null)) {
                m_onblurDelegate();
            }
        }

        public void onresize() {
            if ((m_onresizeDelegate != null)) {
                m_onresizeDelegate();
            }
        }

        /// <summary>
        /// ondrag returns the handler's result, or false when none is assigned.
        /// </summary>
        public bool ondrag() {
            if ((m_ondragDelegate != null)) {
                return m_ondragDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// ondragend is void, so a handler's result for the end of a drag is not reported back.
        /// </summary>
        public void ondragend() {
            if ((m_ondragendDelegate != null)) {
                m_ondragendDelegate();
            }
        }

        public bool ondragenter() {
            if ((m_ondragenterDelegate != null)) {
                return m_ondragenterDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// With no handler assigned, ondragover returns false, the same as ondragenter above.
        /// </summary>
        public bool ondragover() {
            if ((m_ondragoverDelegate != null)) {
                return m_ondragoverDelegate();
            }
            return default(bool);
        }

        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create an instance.
        /// It starts the object with the cookie zeroed and no handler attached to any event.
        /// </summary>
        internal HTMLControlElementEvents_SinkHelper() {
            // m_dwCookie is set to 0 before any delegate field is touched.
            m_dwCookie = 0;
            // Null is already each field's default value. Setting it here puts every event method
            // in its no-handler branch: ondragleave does nothing and ondrop returns false until a
            // delegate is assigned.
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
            // The focus events are cleared here along with the rest. onfocusin and onfocusout stay
            // no-ops until a delegate is assigned.
            m_onfocusoutDelegate = null;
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
            // After this last assignment every delegate field is null. Assigning any one field
            // afterwards enables only that event's method.
            m_ondragoverDelegate = null;
        }
    }
}
