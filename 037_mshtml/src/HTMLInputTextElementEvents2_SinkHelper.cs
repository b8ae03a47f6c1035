/*
 * Relays the events of the HTMLInputTextElementEvents2 interface to optional delegates held in
 * fields of this partial class. Each interface method checks its own delegate field: when one is
 * set, the event object is passed through unchanged, and for the bool-returning events the
 * handler's result goes back to the caller. When the field is null, void events do nothing and
 * bool events return false. The constructor starts every delegate field at null and m_dwCookie at
 * zero, so a new helper ignores all events until delegates are assigned. ClassInterface(None)
 * keeps COM from generating a class interface, so COM sees only the implemented event interface,
 * and FHidden marks the type as hidden in type libraries.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLInputTextElementEvents2_SinkHelper : HTMLInputTextElementEvents2
    {
        
        /// <summary>
        /// Void event with no result. When no delegate is set, the call returns without doing
        /// anything, so the event is simply dropped.
        /// </summary>
        public void onload(IHTMLEventObj a)
        {
            // The null test is what lets a helper carry only the handlers a caller cares about.
            // Without it, an event with no handler would throw NullReferenceException back to the
            // code raising the event.
            if (m_onloadDelegate != null)
            {
                // An exception thrown by the handler is not caught here, so it propagates out of
                // onload to whatever invoked the interface method.
                m_onloadDelegate(a);
            }
        }
        
        /// <summary>
        /// Same pattern as onload: the IHTMLEventObj is passed straight through to
        /// m_onerrorDelegate, and nothing happens when that field is null.
        /// </summary>
        public void onerror(IHTMLEventObj a)
        {
            if (m_onerrorDelegate != null)
            {
                m_onerrorDelegate(a);
            }
        }
        
        /// <summary>
        /// Uses the same forwarding rule: onabort reaches a handler only when m_onabortDelegate is
        /// non-null.
        /// </summary>
        public void onabort(IHTMLEventObj a)
        {
            if (m_onabortDelegate != null)
            {
                m_onabortDelegate(a);
            }
        }
        
        /// <summary>
        /// The void drag event is forwarded as is. Unlike ondrop, ondragenter and ondragover just
        /// below, it has no value to hand back.
        /// </summary>
        public void ondragleave(IHTMLEventObj a)
        {
            if (m_ondragleaveDelegate != null)
            {
                m_ondragleaveDelegate(a);
            }
        }
        
        /// <summary>
        /// This is the first of the bool-returning events. The result is whatever the handler
        /// returns, so a handler controls the answer given to the caller.
        /// </summary>
        public bool ondrop(IHTMLEventObj a)
        {
            if (m_ondropDelegate != null)
            {
                // If several handlers are combined into this delegate, all of them run, and only
                // the value from the last one in the invocation list is returned.
                return m_ondropDelegate(a);
            }
            else
            {
                // With no handler, the answer is a fixed false rather than an error. For example,
                // ondrop on a fresh helper returns false without touching its argument.
                return false;
            }
        }
        
        /// <summary>
        /// The clipboard events, from onbeforecut through onpaste, all follow the bool rule: the
        /// handler's value when one is set, and false otherwise.
        /// </summary>
        public bool onbeforecut(IHTMLEventObj a)
        {
            if (m_onbeforecutDelegate != null)
            {
                return m_onbeforecutDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// A call such as oncut(e) with m_oncutDelegate null takes the else branch and yields
        /// false. With a handler that returns true, it yields true.
        /// </summary>
        public bool oncut(IHTMLEventObj a)
        {
            if (m_oncutDelegate != null)
            {
                return m_oncutDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public bool onbeforecopy(IHTMLEventObj a)
        {
            if (m_onbeforecopyDelegate != null)
            {
                return m_onbeforecopyDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public bool oncopy(IHTMLEventObj a)
        {
            if (m_oncopyDelegate != null)
            {
                return m_oncopyDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// onbeforepaste and onpaste are two separate fields, so a handler can be attached to one
        /// without the other. Each falls back to false on its own.
        /// </summary>
        public bool onbeforepaste(IHTMLEventObj a)
        {
            if (m_onbeforepasteDelegate != null)
            {
                return m_onbeforepasteDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public bool onpaste(IHTMLEventObj a)
        {
            if (m_onpasteDelegate != null)
            {
                return m_onpasteDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Another bool event. The result of m_oncontextmenuDelegate is returned unmodified, and
        /// false is the default when the field is null.
        /// </summary>
        public bool oncontextmenu(IHTMLEventObj a)
        {
            if (m_oncontextmenuDelegate != null)
            {
                return m_oncontextmenuDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Row and cell events, from onrowsdelete through oncellchange, are void, so handlers
        /// attached to them cannot return a value through this helper.
        /// </summary>
        public void onrowsdelete(IHTMLEventObj a)
        {
            if (m_onrowsdeleteDelegate != null)
            {
                m_onrowsdeleteDelegate(a);
            }
        }
        
        public void onrowsinserted(IHTMLEventObj a)
        {
            if (m_onrowsinsertedDelegate != null)
            {
                m_onrowsinsertedDelegate(a);
            }
        }
        
        public void oncellchange(IHTMLEventObj a)
        {
            if (m_oncellchangeDelegate != null)
            {
                m_oncellchangeDelegate(a);
            }
        }
        
        /// <summary>
        /// Void forwarding. The helper keeps no state between calls, so each readystatechange
        /// notification is delivered independently.
        /// </summary>
        public void onreadystatechange(IHTMLEventObj a)
        {
            if (m_onreadystatechangeDelegate != null)
            {
                m_onreadystatechangeDelegate(a);
            }
        }
        
        public void onlayoutcomplete(IHTMLEventObj a)
        {
            if (m_onlayoutcompleteDelegate != null)
            {
                m_onlayoutcompleteDelegate(a);
            }
        }
        
        public void onpage(IHTMLEventObj a)
        {
            if (m_onpageDelegate != null)
            {
                m_onpageDelegate(a);
            }
        }
        
        /// <summary>
        /// onmouseenter and onmouseleave each have their own delegate, and either can be null
        /// without affecting the other.
        /// </summary>
        public void onmouseenter(IHTMLEventObj a)
        {
            if (m_onmouseenterDelegate != null)
            {
                m_onmouseenterDelegate(a);
            }
        }
        
        public void onmouseleave(IHTMLEventObj a)
        {
            if (m_onmouseleaveDelegate != null)
            {
                m_onmouseleaveDelegate(a);
            }
        }
        
        /// <summary>
        /// onactivate and ondeactivate are void, while their onbefore counterparts below return
        /// bool. The paired fields are independent.
        /// </summary>
        public void onactivate(IHTMLEventObj a)
        {
            if (m_onactivateDelegate != null)
            {
                m_onactivateDelegate(a);
            }
        }
        
        public void ondeactivate(IHTMLEventObj a)
        {
            if (m_ondeactivateDelegate != null)
            {
                m_ondeactivateDelegate(a);
            }
        }
        
        /// <summary>
        /// Returns m_onbeforedeactivateDelegate's result. When no handler is set, false is
        /// returned.
        /// </summary>
        public bool onbeforedeactivate(IHTMLEventObj a)
        {
            if (m_onbeforedeactivateDelegate != null)
            {
                return m_onbeforedeactivateDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Same bool rule as onbeforedeactivate, but read from the separate
        /// m_onbeforeactivateDelegate field.
        /// </summary>
        public bool onbeforeactivate(IHTMLEventObj a)
        {
            if (m_onbeforeactivateDelegate != null)
            {
                return m_onbeforeactivateDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Focus events, onfocusin and onfocusout, are void and are forwarded only when their
        /// fields are set.
        /// </summary>
        public void onfocusin(IHTMLEventObj a)
        {
            if (m_onfocusinDelegate != null)
            {
                m_onfocusinDelegate(a);
            }
        }
        
        public void onfocusout(IHTMLEventObj a)
        {
            if (m_onfocusoutDelegate != null)
            {
                m_onfocusoutDelegate(a);
            }
        }
        
        public void onmove(IHTMLEventObj a)
        {
            if (m_onmoveDelegate != null)
            {
                m_onmoveDelegate(a);
            }
        }
        
        /// <summary>
        /// oncontrolselect returns the handler's bool, or false when the field is null.
        /// </summary>
        public bool oncontrolselect(IHTMLEventObj a)
        {
            if (m_oncontrolselectDelegate != null)
            {
                return m_oncontrolselectDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// onmovestart returns bool while onmove and onmoveend are void, so only the start of a
        /// move passes a handler's value back.
        /// </summary>
        public bool onmovestart(IHTMLEventObj a)
        {
            if (m_onmovestartDelegate != null)
            {
                return m_onmovestartDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public void onmoveend(IHTMLEventObj a)
        {
            if (m_onmoveendDelegate != null)
            {
                m_onmoveendDelegate(a);
            }
        }
        
        /// <summary>
        /// onresizestart returns a bool in the same way as onmovestart. The matching onresizeend is
        /// void.
        /// </summary>
        public bool onresizestart(IHTMLEventObj a)
        {
            if (m_onresizestartDelegate != null)
            {
                return m_onresizestartDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public void onresizeend(IHTMLEventObj a)
        {
            if (m_onresizeendDelegate != null)
            {
                m_onresizeendDelegate(a);
            }
        }
        
        /// <summary>
        /// Wheel events use the bool rule. A helper with no wheel handler answers false for every
        /// call.
        /// </summary>
        public bool onmousewheel(IHTMLEventObj a)
        {
            if (m_onmousewheelDelegate != null)
            {
                return m_onmousewheelDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// onchange returns bool here, while onselect just after it is void, so only onchange
        /// carries a handler result back.
        /// </summary>
        public bool onchange(IHTMLEventObj a)
        {
            if (m_onchangeDelegate != null)
            {
                return m_onchangeDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public void onselect(IHTMLEventObj a)
        {
            if (m_onselectDelegate != null)
            {
                m_onselectDelegate(a);
            }
        }
        
        /// <summary>
        /// onhelp forwards the event to its handler and returns that handler's bool. Without a
        /// handler, the result is false.
        /// </summary>
        public bool onhelp(IHTMLEventObj a)
        {
            if (m_onhelpDelegate != null)
            {
                return m_onhelpDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// onclick and ondblclick are separate bool events, and each defaults to false on its own
        /// null field.
        /// </summary>
        public bool onclick(IHTMLEventObj a)
        {
            if (m_onclickDelegate != null)
            {
                return m_onclickDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public bool ondblclick(IHTMLEventObj a)
        {
            if (m_ondblclickDelegate != null)
            {
                return m_ondblclickDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// onkeypress returns bool, while onkeydown and onkeyup are void. Of the three key events,
        /// only keypress passes a handler's value back.
        /// </summary>
        public bool onkeypress(IHTMLEventObj a)
        {
            if (m_onkeypressDelegate != null)
            {
                return m_onkeypressDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Void key event: the handler is invoked if present, and nothing is reported back.
        /// </summary>
        public void onkeydown(IHTMLEventObj a)
        {
            if (m_onkeydownDelegate != null)
            {
                m_onkeydownDelegate(a);
            }
        }
        
        public void onkeyup(IHTMLEventObj a)
        {
            if (m_onkeyupDelegate != null)
            {
                m_onkeyupDelegate(a);
            }
        }
        
        /// <summary>
        /// The mouse movement and button events, from onmouseout through onmouseup, all use the
        /// void pattern with one field each.
        /// </summary>
        public void onmouseout(IHTMLEventObj a)
        {
            if (m_onmouseoutDelegate != null)
            {
                m_onmouseoutDelegate(a);
            }
        }
        
        public void onmouseover(IHTMLEventObj a)
        {
            if (m_onmouseoverDelegate != null)
            {
                m_onmouseoverDelegate(a);
            }
        }
        
        public void onmousemove(IHTMLEventObj a)
        {
            if (m_onmousemoveDelegate != null)
            {
                m_onmousemoveDelegate(a);
            }
        }
        
        public void onmousedown(IHTMLEventObj a)
        {
            if (m_onmousedownDelegate != null)
            {
                m_onmousedownDelegate(a);
            }
        }
        
        public void onmouseup(IHTMLEventObj a)
        {
            if (m_onmouseupDelegate != null)
            {
                m_onmouseupDelegate(a);
            }
        }
        
        /// <summary>
        /// onselectstart returns the handler's result, or false when no handler is set.
        /// </summary>
        public bool onselectstart(IHTMLEventObj a)
        {
            if (m_onselectstartDelegate != null)
            {
                return m_onselectstartDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Void event. The event object goes to m_onfilterchangeDelegate only when that field is
        /// non-null.
        /// </summary>
        public void onfilterchange(IHTMLEventObj a)
        {
            if (m_onfilterchangeDelegate != null)
            {
                m_onfilterchangeDelegate(a);
            }
        }
        
        /// <summary>
        /// ondragstart is bool, like ondrag, ondragenter and ondragover further down. Each answers
        /// false when its handler is absent.
        /// </summary>
        public bool ondragstart(IHTMLEventObj a)
        {
            if (m_ondragstartDelegate != null)
            {
                return m_ondragstartDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// The data update events mix both kinds. onbeforeupdate and onerrorupdate return bool, and
        /// onafterupdate is void.
        /// </summary>
        public bool onbeforeupdate(IHTMLEventObj a)
        {
            if (m_onbeforeupdateDelegate != null)
            {
                return m_onbeforeupdateDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public void onafterupdate(IHTMLEventObj a)
        {
            if (m_onafterupdateDelegate != null)
            {
                m_onafterupdateDelegate(a);
            }
        }
        
        /// <summary>
        /// Returns m_onerrorupdateDelegate's value, or false when that field is null.
        /// </summary>
        public bool onerrorupdate(IHTMLEventObj a)
        {
            if (m_onerrorupdateDelegate != null)
            {
                return m_onerrorupdateDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// onrowexit returns bool, while the paired onrowenter below is void.
        /// </summary>
        public bool onrowexit(IHTMLEventObj a)
        {
            if (m_onrowexitDelegate != null)
            {
                return m_onrowexitDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        public void onrowenter(IHTMLEventObj a)
        {
            if (m_onrowenterDelegate != null)
            {
                m_onrowenterDelegate(a);
            }
        }
        
        /// <summary>
        /// The dataset events, ondatasetchanged, ondataavailable and ondatasetcomplete, are void,
        /// each forwarded through its own field.
        /// </summary>
        public void ondatasetchanged(IHTMLEventObj a)
        {
            if (m_ondatasetchangedDelegate != null)
            {
                m_ondatasetchangedDelegate(a);
            }
        }
        
        public void ondataavailable(IHTMLEventObj a)
        {
            if (m_ondataavailableDelegate != null)
            {
                m_ondataavailableDelegate(a);
            }
        }
        
        public void ondatasetcomplete(IHTMLEventObj a)
        {
            if (m_ondatasetcompleteDelegate != null)
            {
                m_ondatasetcompleteDelegate(a);
            }
        }
        
        /// <summary>
        /// Void event, forwarded only when m_onlosecaptureDelegate is set.
        /// </summary>
        public void onlosecapture(IHTMLEventObj a)
        {
            if (m_onlosecaptureDelegate != null)
            {
                m_onlosecaptureDelegate(a);
            }
        }
        
        /// <summary>
        /// Void event. Every property change notification that reaches this method goes to the same
        /// single delegate field.
        /// </summary>
        public void onpropertychange(IHTMLEventObj a)
        {
            if (m_onpropertychangeDelegate != null)
            {
                m_onpropertychangeDelegate(a);
            }
        }
        
        public void onscroll(IHTMLEventObj a)
        {
            if (m_onscrollDelegate != null)
            {
                m_onscrollDelegate(a);
            }
        }
        
        /// <summary>
        /// onfocus and onblur are void and are independent of the onfocusin and onfocusout fields
        /// above.
        /// </summary>
        public void onfocus(IHTMLEventObj a)
        {
            if (m_onfocusDelegate != null)
            {
                m_onfocusDelegate(a);
            }
        }
        
        public void onblur(IHTMLEventObj a)
        {
            if (m_onblurDelegate != null)
            {
                m_onblurDelegate(a);
            }
        }
        
        /// <summary>
        /// Void resize notification, separate from onresizestart and onresizeend.
        /// </summary>
        public void onresize(IHTMLEventObj a)
        {
            if (m_onresizeDelegate != null)
            {
                m_onresizeDelegate(a);
            }
        }
        
        /// <summary>
        /// ondrag returns the handler's bool. A helper with only ondragstart set still returns
        /// false here.
        /// </summary>
        public bool ondrag(IHTMLEventObj a)
        {
            if (m_ondragDelegate != null)
            {
                return m_ondragDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// ondragend is void, so the drag sequence ends without a value going back through this
        /// helper.
        /// </summary>
        public void ondragend(IHTMLEventObj a)
        {
            if (m_ondragendDelegate != null)
            {
                m_ondragendDelegate(a);
            }
        }
        
        /// <summary>
        /// ondragenter returns the handler's result, or false when m_ondragenterDelegate is null.
        /// </summary>
        public bool ondragenter(IHTMLEventObj a)
        {
            if (m_ondragenterDelegate != null)
            {
                return m_ondragenterDelegate(a);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// ondragover is the last event in the class and follows the same bool rule as ondragenter
        /// and ondrop.
        /// </summary>
        public bool ondragover(IHTMLEventObj a)
        {
            if (m_ondragoverDelegate != null)
            {
                return m_ondragoverDelegate(a);
            }
            else
            {
                // As in every bool method here, false is the default when no handler is set.
                return false;
            }
        }
        /// <summary>
        /// Being internal, this constructor limits creating a helper to code in the same assembly,
        /// which is then responsible for filling in the delegate fields.
        /// </summary>
        internal HTMLInputTextElementEvents2_SinkHelper()
        {
            // Zero is also the runtime's default for a numeric field, so a new instance starts
            // with m_dwCookie at zero whether or not this line runs.
            this.m_dwCookie = 0;
            // The null assignments match the defaults fields already receive, so every event
            // method starts on its no-handler branch. Void events are ignored and bool events
            // return false.
            this.m_onloadDelegate = null;
            this.m_onerrorDelegate = null;
            this.m_onabortDelegate = null;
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
            this.m_onlayoutcompleteDelegate = null;
            this.m_onpageDelegate = null;
            this.m_onmouseenterDelegate = null;
            this.m_onmouseleaveDelegate = null;
            this.m_onactivateDelegate = null;
            this.m_ondeactivateDelegate = null;
            this.m_onbeforedeactivateDelegate = null;
            this.m_onbeforeactivateDelegate = null;
            this.m_onfocusinDelegate = null;
            this.m_onfocusoutDelegate = null;
            this.m_onmoveDelegate = null;
            this.m_oncontrolselectDelegate = null;
            this.m_onmovestartDelegate = null;
            this.m_onmoveendDelegate = null;
            this.m_onresizestartDelegate = null;
            this.m_onresizeendDelegate = null;
            this.m_onmousewheelDelegate = null;
            this.m_onchangeDelegate = null;
            this.m_onselectDelegate = null;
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
            // This is the last of the delegate fields set to null. A newly constructed helper
            // therefore has no handler for any event.
            this.m_ondragoverDelegate = null;
        }
    }
}
