/*
 * Implements the HTMLAreaEvents interface by forwarding each event method to a matching private
 * delegate field, with one field per event. Every method has the same shape: it reads its field
 * and, if the field is not null, invokes it. Void events then simply return. Bool events pass the
 * delegate's result back to the caller, or return false when no delegate is set. The class
 * attributes stop COM from generating a class interface, so callers reach the object only through
 * the interfaces it implements, and they mark the type as hidden in the type library. The internal
 * constructor starts the object with the integer field at 0 and every delegate null, so until a
 * delegate is stored, an event does nothing and every bool event reports false.
 */
namespace mshtml {
    using System.Runtime.InteropServices;
    
    
    /// <summary>Контейнер-помощник обработчиков событий.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class HTMLAreaEvents_SinkHelper : HTMLAreaEvents {
        
        /// <summary>
        /// Void events such as this one take no arguments and return nothing, so the helper only
        /// has to decide whether a handler exists. The call goes straight to the delegate with no
        /// wrapping, so any exception the delegate throws reaches whoever raised the event.
        /// </summary>
        public void ondragleave() {
            // Invoking a null delegate throws NullReferenceException, so this test is what turns
            // an event with no subscriber into a silent no-op rather than an error.
            if ((this.m_ondragleaveDelegate != null)) {
                // The call passes no arguments, so it compiles only because the matching handler
                // type takes none; changing that delegate's parameters means changing this call as
                // well.
                this.m_ondragleaveDelegate();
            }
        }
        
        /// <summary>
        /// Bool events return the delegate's own value unchanged. Nothing here interprets it, so
        /// its meaning is settled between the handler and whoever calls this interface method.
        /// </summary>
        public bool ondrop() {
            if ((this.m_ondropDelegate != null)) {
                // If the field holds a combined multicast delegate, C# invokes every target in
                // order, and this returns only the last target's result; the earlier results are
                // discarded.
                return this.m_ondropDelegate();
            }
            // With no handler stored, the method answers false. For example, ondrop with a null
            // m_ondropDelegate returns false and does nothing else.
            return false;
        }
        
        /// <summary>
        /// The clipboard group (before-cut, cut, before-copy, copy, before-paste and paste) all use
        /// the bool shape, so each reports false when its field is empty.
        /// </summary>
        public bool onbeforecut() {
            if ((this.m_onbeforecutDelegate != null)) {
                return this.m_onbeforecutDelegate();
            }
            return false;
        }
        
        public bool oncut() {
            if ((this.m_oncutDelegate != null)) {
                return this.m_oncutDelegate();
            }
            return false;
        }
        
        public bool onbeforecopy() {
            if ((this.m_onbeforecopyDelegate != null)) {
                return this.m_onbeforecopyDelegate();
            }
            return false;
        }
        
        public bool oncopy() {
            if ((this.m_oncopyDelegate != null)) {
                return this.m_oncopyDelegate();
            }
            return false;
        }
        
        public bool onbeforepaste() {
            if ((this.m_onbeforepasteDelegate != null)) {
                return this.m_onbeforepasteDelegate();
            }
            return false;
        }
        
        public bool onpaste() {
            if ((this.m_onpasteDelegate != null)) {
                return this.m_onpasteDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// oncontextmenu also returns bool, so an unset handler yields false here, the same as for
        /// the clipboard events above it.
        /// </summary>
        public bool oncontextmenu() {
            if ((this.m_oncontextmenuDelegate != null)) {
                return this.m_oncontextmenuDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// The row and cell events (rows delete, rows inserted and cell change) are void, so they
        /// have no result to fall back on when no handler is stored.
        /// </summary>
        public void onrowsdelete() {
            if ((this.m_onrowsdeleteDelegate != null)) {
                this.m_onrowsdeleteDelegate();
            }
        }
        
        public void onrowsinserted() {
            if ((this.m_onrowsinsertedDelegate != null)) {
                this.m_onrowsinsertedDelegate();
            }
        }
        
        public void oncellchange() {
            if ((this.m_oncellchangeDelegate != null)) {
                this.m_oncellchangeDelegate();
            }
        }
        
        /// <summary>
        /// onreadystatechange is void, like onbeforeeditfocus, onlayoutcomplete and onpage below
        /// it, so each of these only calls its delegate when one is present.
        /// </summary>
        public void onreadystatechange() {
            if ((this.m_onreadystatechangeDelegate != null)) {
                this.m_onreadystatechangeDelegate();
            }
        }
        
        public void onbeforeeditfocus() {
            if ((this.m_onbeforeeditfocusDelegate != null)) {
                this.m_onbeforeeditfocusDelegate();
            }
        }
        
        public void onlayoutcomplete() {
            if ((this.m_onlayoutcompleteDelegate != null)) {
                this.m_onlayoutcompleteDelegate();
            }
        }
        
        public void onpage() {
            if ((this.m_onpageDelegate != null)) {
                this.m_onpageDelegate();
            }
        }
        
        /// <summary>
        /// Paired activation events differ in shape. onbeforedeactivate and onbeforeactivate return
        /// bool, while onactivate and ondeactivate further down are void, so only the "before"
        /// forms can hand a result back.
        /// </summary>
        public bool onbeforedeactivate() {
            if ((this.m_onbeforedeactivateDelegate != null)) {
                return this.m_onbeforedeactivateDelegate();
            }
            return false;
        }
        
        public bool onbeforeactivate() {
            if ((this.m_onbeforeactivateDelegate != null)) {
                return this.m_onbeforeactivateDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// Move and resize follow a similar split. The start events, onmovestart and onresizestart,
        /// return bool and default to false. onmove, onmoveend, onresizeend and onresize are void.
        /// </summary>
        public void onmove() {
            if ((this.m_onmoveDelegate != null)) {
                this.m_onmoveDelegate();
            }
        }
        
        /// <summary>
        /// oncontrolselect uses the bool shape, so without a delegate it reports false.
        /// </summary>
        public bool oncontrolselect() {
            if ((this.m_oncontrolselectDelegate != null)) {
                return this.m_oncontrolselectDelegate();
            }
            return false;
        }
        
        public bool onmovestart() {
            if ((this.m_onmovestartDelegate != null)) {
                return this.m_onmovestartDelegate();
            }
            return false;
        }
        
        public void onmoveend() {
            if ((this.m_onmoveendDelegate != null)) {
                this.m_onmoveendDelegate();
            }
        }
        
        public bool onresizestart() {
            if ((this.m_onresizestartDelegate != null)) {
                return this.m_onresizestartDelegate();
            }
            return false;
        }
        
        public void onresizeend() {
            if ((this.m_onresizeendDelegate != null)) {
                this.m_onresizeendDelegate();
            }
        }
        
        /// <summary>
        /// onmouseenter and onmouseleave are void, so they call their delegates only for the side
        /// effect.
        /// </summary>
        public void onmouseenter() {
            if ((this.m_onmouseenterDelegate != null)) {
                this.m_onmouseenterDelegate();
            }
        }
        
        public void onmouseleave() {
            if ((this.m_onmouseleaveDelegate != null)) {
                this.m_onmouseleaveDelegate();
            }
        }
        
        /// <summary>
        /// Of the mouse events, only onmousewheel returns a value here. onmouseenter, onmouseleave,
        /// onmouseout, onmouseover, onmousemove, onmousedown and onmouseup are all void.
        /// </summary>
        public bool onmousewheel() {
            if ((this.m_onmousewheelDelegate != null)) {
                return this.m_onmousewheelDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// The focus group (onactivate, ondeactivate, onfocusin and onfocusout) is void, as are
        /// onfocus and onblur further down.
        /// </summary>
        public void onactivate() {
            if ((this.m_onactivateDelegate != null)) {
                this.m_onactivateDelegate();
            }
        }
        
        public void ondeactivate() {
            if ((this.m_ondeactivateDelegate != null)) {
                this.m_ondeactivateDelegate();
            }
        }
        
        public void onfocusin() {
            if ((this.m_onfocusinDelegate != null)) {
                this.m_onfocusinDelegate();
            }
        }
        
        public void onfocusout() {
            if ((this.m_onfocusoutDelegate != null)) {
                this.m_onfocusoutDelegate();
            }
        }
        
        /// <summary>
        /// onhelp returns bool, so a missing handler reports false.
        /// </summary>
        public bool onhelp() {
            if ((this.m_onhelpDelegate != null)) {
                return this.m_onhelpDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// Each method must keep the exact signature HTMLAreaEvents declares so that it implicitly
        /// implements that interface member. Changing a return type here, for example from bool to
        /// void, would stop the class from satisfying the interface.
        /// </summary>
        public bool onclick() {
            if ((this.m_onclickDelegate != null)) {
                return this.m_onclickDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// ondblclick shares onclick's bool shape, so each click event reports false without a
        /// handler.
        /// </summary>
        public bool ondblclick() {
            if ((this.m_ondblclickDelegate != null)) {
                return this.m_ondblclickDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// Among the key events, only onkeypress returns bool. onkeydown and onkeyup just below are
        /// void.
        /// </summary>
        public bool onkeypress() {
            if ((this.m_onkeypressDelegate != null)) {
                return this.m_onkeypressDelegate();
            }
            return false;
        }
        
        public void onkeydown() {
            if ((this.m_onkeydownDelegate != null)) {
                this.m_onkeydownDelegate();
            }
        }
        
        public void onkeyup() {
            if ((this.m_onkeyupDelegate != null)) {
                this.m_onkeyupDelegate();
            }
        }
        
        public void onmouseout() {
            if ((this.m_onmouseoutDelegate != null)) {
                this.m_onmouseoutDelegate();
            }
        }
        
        public void onmouseover() {
            if ((this.m_onmouseoverDelegate != null)) {
                this.m_onmouseoverDelegate();
            }
        }
        
        public void onmousemove() {
            if ((this.m_onmousemoveDelegate != null)) {
                this.m_onmousemoveDelegate();
            }
        }
        
        public void onmousedown() {
            if ((this.m_onmousedownDelegate != null)) {
                this.m_onmousedownDelegate();
            }
        }
        
        public void onmouseup() {
            if ((this.m_onmouseupDelegate != null)) {
                this.m_onmouseupDelegate();
            }
        }
        
        /// <summary>
        /// onselectstart returns bool and falls back to false, like the other bool events.
        /// </summary>
        public bool onselectstart() {
            if ((this.m_onselectstartDelegate != null)) {
                return this.m_onselectstartDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// onfilterchange is void and forwards only when its delegate is present.
        /// </summary>
        public void onfilterchange() {
            if ((this.m_onfilterchangeDelegate != null)) {
                this.m_onfilterchangeDelegate();
            }
        }
        
        /// <summary>
        /// ondragstart is bool. Together with ondrag, ondragenter, ondragover and ondrop it forms
        /// the bool drag events, while ondragend and ondragleave are void.
        /// </summary>
        public bool ondragstart() {
            if ((this.m_ondragstartDelegate != null)) {
                return this.m_ondragstartDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// The data-update events split as follows: onbeforeupdate, onerrorupdate and onrowexit
        /// return bool, while onafterupdate, onrowenter, ondatasetchanged, ondataavailable and
        /// ondatasetcomplete are void.
        /// </summary>
        public bool onbeforeupdate() {
            if ((this.m_onbeforeupdateDelegate != null)) {
                return this.m_onbeforeupdateDelegate();
            }
            return false;
        }
        
        public void onafterupdate() {
            if ((this.m_onafterupdateDelegate != null)) {
                this.m_onafterupdateDelegate();
            }
        }
        
        /// <summary>
        /// onerrorupdate falls back to false when its delegate is null, the same as onbeforeupdate
        /// above.
        /// </summary>
        public bool onerrorupdate() {
            if ((this.m_onerrorupdateDelegate != null)) {
                return this.m_onerrorupdateDelegate();
            }
            return false;
        }
        
        public bool onrowexit() {
            if ((this.m_onrowexitDelegate != null)) {
                return this.m_onrowexitDelegate();
            }
            return false;
        }
        
        public void onrowenter() {
            if ((this.m_onrowenterDelegate != null)) {
                this.m_onrowenterDelegate();
            }
        }
        
        public void ondatasetchanged() {
            if ((this.m_ondatasetchangedDelegate != null)) {
                this.m_ondatasetchangedDelegate();
            }
        }
        
        /// <summary>
        /// ondataavailable is void and sits between the other two data-set events, which share its
        /// shape.
        /// </summary>
        public void ondataavailable() {
            if ((this.m_ondataavailableDelegate != null)) {
                this.m_ondataavailableDelegate();
            }
        }
        
        public void ondatasetcomplete() {
            if ((this.m_ondatasetcompleteDelegate != null)) {
                this.m_ondatasetcompleteDelegate();
            }
        }
        
        /// <summary>
        /// onlosecapture, onpropertychange and onscroll are void, so each one just forwards when
        /// its delegate is set.
        /// </summary>
        public void onlosecapture() {
            if ((this.m_onlosecaptureDelegate != null)) {
                this.m_onlosecaptureDelegate();
            }
        }
        
        public void onpropertychange() {
            if ((this.m_onpropertychangeDelegate != null)) {
                this.m_onpropertychangeDelegate();
            }
        }
        
        public void onscroll() {
            if ((this.m_onscrollDelegate != null)) {
                this.m_onscrollDelegate();
            }
        }
        
        public void onfocus() {
            if ((this.m_onfocusDelegate != null)) {
                this.m_onfocusDelegate();
            }
        }
        
        public void onblur() {
            if ((this.m_onblurDelegate != null)) {
                this.m_onblurDelegate();
            }
        }
        
        /// <summary>
        /// onresize is void, unlike onresizestart, which returns a result.
        /// </summary>
        public void onresize() {
            if ((this.m_onresizeDelegate != null)) {
                this.m_onresizeDelegate();
            }
        }
        
        /// <summary>
        /// ondrag returns the delegate's bool and gives false when the field is null.
        /// </summary>
        public bool ondrag() {
            if ((this.m_ondragDelegate != null)) {
                return this.m_ondragDelegate();
            }
            return false;
        }
        
        public void ondragend() {
            if ((this.m_ondragendDelegate != null)) {
                this.m_ondragendDelegate();
            }
        }
        
        public bool ondragenter() {
            if ((this.m_ondragenterDelegate != null)) {
                return this.m_ondragenterDelegate();
            }
            return false;
        }
        
        /// <summary>
        /// ondragover is the last interface method here. It follows the bool pattern: it returns
        /// the delegate's result, or false when none is stored.
        /// </summary>
        public bool ondragover() {
            if ((this.m_ondragoverDelegate != null)) {
                return this.m_ondragoverDelegate();
            }
            return false;
        }

        /// <summary>
        /// Integer field kept alongside the delegates. The constructor sets it to 0, and none of
        /// the event methods here read it.
        /// </summary>
        private int m_dwCookie;
        
        /// <summary>
        /// Each delegate field pairs with the event method of the same name. A null value means
        /// that event has no handler, so the paired method does nothing or returns false.
        /// </summary>
        private HTMLAreaEvents_ondragleaveEventHandler m_ondragleaveDelegate;
        
        /// <summary>
        /// For a bool event the matching handler type must return a value convertible to bool,
        /// because the paired method returns the delegate's result directly.
        /// </summary>
        private HTMLAreaEvents_ondropEventHandler m_ondropDelegate;
        
        private HTMLAreaEvents_onbeforecutEventHandler m_onbeforecutDelegate;
        
        private HTMLAreaEvents_oncutEventHandler m_oncutDelegate;
        
        private HTMLAreaEvents_onbeforecopyEventHandler m_onbeforecopyDelegate;
        
        private HTMLAreaEvents_oncopyEventHandler m_oncopyDelegate;
        
        private HTMLAreaEvents_onbeforepasteEventHandler m_onbeforepasteDelegate;
        
        private HTMLAreaEvents_onpasteEventHandler m_onpasteDelegate;
        
        private HTMLAreaEvents_oncontextmenuEventHandler m_oncontextmenuDelegate;
        
        private HTMLAreaEvents_onrowsdeleteEventHandler m_onrowsdeleteDelegate;
        
        private HTMLAreaEvents_onrowsinsertedEventHandler m_onrowsinsertedDelegate;
        
        private HTMLAreaEvents_oncellchangeEventHandler m_oncellchangeDelegate;
        
        /// <summary>
        /// Fields follow the same order as the methods above, which makes it easier to match each
        /// method with its delegate.
        /// </summary>
        private HTMLAreaEvents_onreadystatechangeEventHandler m_onreadystatechangeDelegate;
        
        private HTMLAreaEvents_onbeforeeditfocusEventHandler m_onbeforeeditfocusDelegate;
        
        private HTMLAreaEvents_onlayoutcompleteEventHandler m_onlayoutcompleteDelegate;
        
        private HTMLAreaEvents_onpageEventHandler m_onpageDelegate;
        
        private HTMLAreaEvents_onbeforedeactivateEventHandler m_onbeforedeactivateDelegate;
        
        private HTMLAreaEvents_onbeforeactivateEventHandler m_onbeforeactivateDelegate;
        
        private HTMLAreaEvents_onmoveEventHandler m_onmoveDelegate;
        
        private HTMLAreaEvents_oncontrolselectEventHandler m_oncontrolselectDelegate;
        
        private HTMLAreaEvents_onmovestartEventHandler m_onmovestartDelegate;
        
        private HTMLAreaEvents_onmoveendEventHandler m_onmoveendDelegate;
        
        private HTMLAreaEvents_onresizestartEventHandler m_onresizestartDelegate;
        
        private HTMLAreaEvents_onresizeendEventHandler m_onresizeendDelegate;
        
        private HTMLAreaEvents_onmouseenterEventHandler m_onmouseenterDelegate;
        
        private HTMLAreaEvents_onmouseleaveEventHandler m_onmouseleaveDelegate;
        
        private HTMLAreaEvents_onmousewheelEventHandler m_onmousewheelDelegate;
        
        private HTMLAreaEvents_onactivateEventHandler m_onactivateDelegate;
        
        private HTMLAreaEvents_ondeactivateEventHandler m_ondeactivateDelegate;
        
        private HTMLAreaEvents_onfocusinEventHandler m_onfocusinDelegate;
        
        private HTMLAreaEvents_onfocusoutEventHandler m_onfocusoutDelegate;
        
        private HTMLAreaEvents_onhelpEventHandler m_onhelpDelegate;
        
        /// <summary>
        /// Holds the onclick handler. Because it is private and has no accessor in this class, only
        /// members of this class can assign it.
        /// </summary>
        private HTMLAreaEvents_onclickEventHandler m_onclickDelegate;
        
        private HTMLAreaEvents_ondblclickEventHandler m_ondblclickDelegate;
        
        private HTMLAreaEvents_onkeypressEventHandler m_onkeypressDelegate;
        
        private HTMLAreaEvents_onkeydownEventHandler m_onkeydownDelegate;
        
        private HTMLAreaEvents_onkeyupEventHandler m_onkeyupDelegate;
        
        private HTMLAreaEvents_onmouseoutEventHandler m_onmouseoutDelegate;
        
        private HTMLAreaEvents_onmouseoverEventHandler m_onmouseoverDelegate;
        
        private HTMLAreaEvents_onmousemoveEventHandler m_onmousemoveDelegate;
        
        private HTMLAreaEvents_onmousedownEventHandler m_onmousedownDelegate;
        
        private HTMLAreaEvents_onmouseupEventHandler m_onmouseupDelegate;
        
        private HTMLAreaEvents_onselectstartEventHandler m_onselectstartDelegate;
        
        private HTMLAreaEvents_onfilterchangeEventHandler m_onfilterchangeDelegate;
        
        private HTMLAreaEvents_ondragstartEventHandler m_ondragstartDelegate;
        
        private HTMLAreaEvents_onbeforeupdateEventHandler m_onbeforeupdateDelegate;
        
        private HTMLAreaEvents_onafterupdateEventHandler m_onafterupdateDelegate;
        
        private HTMLAreaEvents_onerrorupdateEventHandler m_onerrorupdateDelegate;
        
        private HTMLAreaEvents_onrowexitEventHandler m_onrowexitDelegate;
        
        private HTMLAreaEvents_onrowenterEventHandler m_onrowenterDelegate;
        
        private HTMLAreaEvents_ondatasetchangedEventHandler m_ondatasetchangedDelegate;
        
        private HTMLAreaEvents_ondataavailableEventHandler m_ondataavailableDelegate;
        
        private HTMLAreaEvents_ondatasetcompleteEventHandler m_ondatasetcompleteDelegate;
        
        private HTMLAreaEvents_onlosecaptureEventHandler m_onlosecaptureDelegate;
        
        private HTMLAreaEvents_onpropertychangeEventHandler m_onpropertychangeDelegate;
        
        private HTMLAreaEvents_onscrollEventHandler m_onscrollDelegate;
        
        private HTMLAreaEvents_onfocusEventHandler m_onfocusDelegate;
        
        private HTMLAreaEvents_onblurEventHandler m_onblurDelegate;
        
        private HTMLAreaEvents_onresizeEventHandler m_onresizeDelegate;
        
        private HTMLAreaEvents_ondragEventHandler m_ondragDelegate;
        
        private HTMLAreaEvents_ondragendEventHandler m_ondragendDelegate;
        
        private HTMLAreaEvents_ondragenterEventHandler m_ondragenterDelegate;
        
        /// <summary>
        /// Last delegate field, used by ondragover. Adding an event means adding a field here, a
        /// method above and a null assignment in the constructor.
        /// </summary>
        private HTMLAreaEvents_ondragoverEventHandler m_ondragoverDelegate;
        
        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create a helper. The
        /// new object starts with no handlers attached.
        /// </summary>
        internal HTMLAreaEvents_SinkHelper() {
            // 0 is also the default value of an int field, so this assignment only makes the
            // starting state explicit.
            this.m_dwCookie = 0;
            // Each delegate starts null, which C# would also do by default. With every field null,
            // each void event is a no-op and each bool event returns false until a delegate is
            // stored.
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
            // After this line every one of the object's fields has its starting value, so any
            // event method can be called at once without failing on a missing handler.
            this.m_ondragoverDelegate = null;
        }
    }
}
