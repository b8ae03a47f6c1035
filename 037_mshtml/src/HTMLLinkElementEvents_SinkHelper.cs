/*
 * Receives event calls through the HTMLLinkElementEvents interface and hands each one to a
 * delegate field kept for that event, doing nothing when the field is null. The methods come in
 * two shapes. Void ones only invoke their delegate. Bool ones pass back the delegate's result, or
 * false when no delegate is set. The state they share is the set of delegate fields plus
 * m_dwCookie, all cleared by the constructor, so an event reaches user code only after something
 * assigns its field. ClassInterfaceType.None keeps COM from generating a class interface, and
 * FHidden marks the type hidden in the type library.
 */
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLLinkElementEvents_SinkHelper : HTMLLinkElementEvents
    {
        /// <summary>
        /// Internal, so only code in the same assembly can create the helper. The class is also
        /// sealed, so the forwarding shape below cannot be changed by subclassing.
        /// </summary>
        internal HTMLLinkElementEvents_SinkHelper()
        {
            // m_dwCookie starts at zero. Nothing else in this class reads or writes it.
            this.m_dwCookie = 0;
            // Every delegate starts out null, so every event is a no-op until its field is
            // assigned. Each void method then simply returns, and each bool method returns false.
            this.m_onerrorDelegate = null;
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
            this.m_onloadDelegate = null;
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
            // This is the last of the per-event fields cleared here. A new event member needs both
            // a field reset in this constructor and a matching forwarding method below.
            this.m_ondragoverDelegate = null;
        }

        /// <summary>
        /// This is the void shape: any handler result is ignored, and the caller gets nothing back.
        /// </summary>
        public void onerror()
        {
            // The null test is the only guard. With no handler the call ends at once, and any
            // exception a handler throws passes straight out to the caller because there is no
            // try/catch.
            if (this.m_onerrorDelegate != null)
            {
                this.m_onerrorDelegate();
            }
        }

        public void ondragleave()
        {
            if (this.m_ondragleaveDelegate != null)
            {
                this.m_ondragleaveDelegate();
            }
        }

        /// <summary>
        /// This is the bool shape: the caller receives the handler's answer, or false when nothing
        /// is attached.
        /// </summary>
        public bool ondrop()
        {
            if (this.m_ondropDelegate != null)
            {
                // A delegate may combine several handlers. All of them run in the order they were
                // added, and only the last one's return value comes back. For example, handlers
                // returning true then false yield false.
                return this.m_ondropDelegate();
            }
            // This is the fallback when the field is null, so an unhandled drop always reports
            // false.
            return false;
        }

        public bool onbeforecut()
        {
            if (this.m_onbeforecutDelegate != null)
            {
                return this.m_onbeforecutDelegate();
            }
            // This uses the same rule as ondrop. With no handler attached, onbeforecut returns
            // false.
            return false;
        }

        public bool oncut()
        {
            if (this.m_oncutDelegate != null)
            {
                return this.m_oncutDelegate();
            }
            // If a handler is attached and returns true, oncut returns true. Otherwise the result
            // is false, from either the handler or this fallback.
            return false;
        }

        public bool onbeforecopy()
        {
            if (this.m_onbeforecopyDelegate != null)
            {
                return this.m_onbeforecopyDelegate();
            }
            return false;
        }

        public bool oncopy()
        {
            if (this.m_oncopyDelegate != null)
            {
                return this.m_oncopyDelegate();
            }
            // oncopy follows the bool shape. This false is what the caller sees when no copy
            // handler is set.
            return false;
        }

        public bool onbeforepaste()
        {
            if (this.m_onbeforepasteDelegate != null)
            {
                return this.m_onbeforepasteDelegate();
            }
            return false;
        }

        public bool onpaste()
        {
            if (this.m_onpasteDelegate != null)
            {
                return this.m_onpasteDelegate();
            }
            // onpaste returns the handler's value unchanged. There is no mapping or negation of
            // the result.
            return false;
        }

        public bool oncontextmenu()
        {
            if (this.m_oncontextmenuDelegate != null)
            {
                return this.m_oncontextmenuDelegate();
            }
            // oncontextmenu reports false when no handler exists.
            return false;
        }

        /// <summary>
        /// onrowsdelete uses the void shape. Any handler runs only for its side effects.
        /// </summary>
        public void onrowsdelete()
        {
            if (this.m_onrowsdeleteDelegate != null)
            {
                this.m_onrowsdeleteDelegate();
            }
        }

        public void onrowsinserted()
        {
            if (this.m_onrowsinsertedDelegate != null)
            {
                this.m_onrowsinsertedDelegate();
            }
        }

        public void oncellchange()
        {
            if (this.m_oncellchangeDelegate != null)
            {
                this.m_oncellchangeDelegate();
            }
        }

        /// <summary>
        /// onreadystatechange fires the handler with no arguments. Any state the handler needs must
        /// be read from elsewhere.
        /// </summary>
        public void onreadystatechange()
        {
            if (this.m_onreadystatechangeDelegate != null)
            {
                this.m_onreadystatechangeDelegate();
            }
        }

        public void onbeforeeditfocus()
        {
            if (this.m_onbeforeeditfocusDelegate != null)
            {
                this.m_onbeforeeditfocusDelegate();
            }
        }

        public void onlayoutcomplete()
        {
            if (this.m_onlayoutcompleteDelegate != null)
            {
                this.m_onlayoutcompleteDelegate();
            }
        }

        public void onpage()
        {
            if (this.m_onpageDelegate != null)
            {
                this.m_onpageDelegate();
            }
        }

        /// <summary>
        /// onbeforedeactivate is a bool member. Its result flows back through the interface, with
        /// false as the default when nothing is attached.
        /// </summary>
        public bool onbeforedeactivate()
        {
            if (this.m_onbeforedeactivateDelegate != null)
            {
                return this.m_onbeforedeactivateDelegate();
            }
            // This is the same false fallback used by every bool method in this class.
            return false;
        }

        public bool onbeforeactivate()
        {
            if (this.m_onbeforeactivateDelegate != null)
            {
                return this.m_onbeforeactivateDelegate();
            }
            return false;
        }

        /// <summary>
        /// onmove is void, unlike its neighbours onmovestart and oncontrolselect, which return the
        /// handler's bool.
        /// </summary>
        public void onmove()
        {
            if (this.m_onmoveDelegate != null)
            {
                this.m_onmoveDelegate();
            }
        }

        public bool oncontrolselect()
        {
            if (this.m_oncontrolselectDelegate != null)
            {
                return this.m_oncontrolselectDelegate();
            }
            return false;
        }

        public bool onmovestart()
        {
            if (this.m_onmovestartDelegate != null)
            {
                // onmovestart returns whatever the handler returns. With two combined handlers,
                // only the second one's value is returned.
                return this.m_onmovestartDelegate();
            }
            return false;
        }

        public void onmoveend()
        {
            if (this.m_onmoveendDelegate != null)
            {
                this.m_onmoveendDelegate();
            }
        }

        /// <summary>
        /// onresizestart returns a bool, while the matching onresizeend below is void, so only the
        /// start event can pass a value back.
        /// </summary>
        public bool onresizestart()
        {
            if (this.m_onresizestartDelegate != null)
            {
                return this.m_onresizestartDelegate();
            }
            return false;
        }

        public void onresizeend()
        {
            if (this.m_onresizeendDelegate != null)
            {
                this.m_onresizeendDelegate();
            }
        }

        public void onmouseenter()
        {
            if (this.m_onmouseenterDelegate != null)
            {
                this.m_onmouseenterDelegate();
            }
        }

        public void onmouseleave()
        {
            if (this.m_onmouseleaveDelegate != null)
            {
                this.m_onmouseleaveDelegate();
            }
        }

        /// <summary>
        /// onmousewheel is the one bool mouse event besides onclick and ondblclick. The move, over,
        /// out, down and up mouse events are void.
        /// </summary>
        public bool onmousewheel()
        {
            if (this.m_onmousewheelDelegate != null)
            {
                return this.m_onmousewheelDelegate();
            }
            return false;
        }

        /// <summary>
        /// Like the other void members, onactivate discards nothing because it has no return value
        /// to pass on.
        /// </summary>
        public void onactivate()
        {
            if (this.m_onactivateDelegate != null)
            {
                this.m_onactivateDelegate();
            }
        }

        public void ondeactivate()
        {
            if (this.m_ondeactivateDelegate != null)
            {
                this.m_ondeactivateDelegate();
            }
        }

        public void onfocusin()
        {
            if (this.m_onfocusinDelegate != null)
            {
                this.m_onfocusinDelegate();
            }
        }

        public void onfocusout()
        {
            if (this.m_onfocusoutDelegate != null)
            {
                this.m_onfocusoutDelegate();
            }
        }

        /// <summary>
        /// onload is void, so nothing a handler does can be reported back through this call.
        /// </summary>
        public void onload()
        {
            if (this.m_onloadDelegate != null)
            {
                this.m_onloadDelegate();
            }
        }

        /// <summary>
        /// onhelp uses the bool shape, with false when no help handler is set.
        /// </summary>
        public bool onhelp()
        {
            if (this.m_onhelpDelegate != null)
            {
                return this.m_onhelpDelegate();
            }
            return false;
        }

        /// <summary>
        /// onclick returns the handler's result. An unassigned click handler gives false.
        /// </summary>
        public bool onclick()
        {
            if (this.m_onclickDelegate != null)
            {
                return this.m_onclickDelegate();
            }
            return false;
        }

        public bool ondblclick()
        {
            if (this.m_ondblclickDelegate != null)
            {
                return this.m_ondblclickDelegate();
            }
            return false;
        }

        /// <summary>
        /// onkeypress returns a bool, whereas onkeydown and onkeyup below are void.
        /// </summary>
        public bool onkeypress()
        {
            if (this.m_onkeypressDelegate != null)
            {
                return this.m_onkeypressDelegate();
            }
            return false;
        }

        /// <summary>
        /// onkeydown invokes the handler only when the field is non-null, and there is no result to
        /// pass back.
        /// </summary>
        public void onkeydown()
        {
            if (this.m_onkeydownDelegate != null)
            {
                this.m_onkeydownDelegate();
            }
        }

        public void onkeyup()
        {
            if (this.m_onkeyupDelegate != null)
            {
                this.m_onkeyupDelegate();
            }
        }

        public void onmouseout()
        {
            if (this.m_onmouseoutDelegate != null)
            {
                this.m_onmouseoutDelegate();
            }
        }

        public void onmouseover()
        {
            if (this.m_onmouseoverDelegate != null)
            {
                this.m_onmouseoverDelegate();
            }
        }

        public void onmousemove()
        {
            if (this.m_onmousemoveDelegate != null)
            {
                this.m_onmousemoveDelegate();
            }
        }

        /// <summary>
        /// The mouse-button events forward with no arguments. A handler cannot learn the button or
        /// position from this call.
        /// </summary>
        public void onmousedown()
        {
            if (this.m_onmousedownDelegate != null)
            {
                this.m_onmousedownDelegate();
            }
        }

        public void onmouseup()
        {
            if (this.m_onmouseupDelegate != null)
            {
                this.m_onmouseupDelegate();
            }
        }

        /// <summary>
        /// onselectstart returns the handler's answer, or false when the field is null.
        /// </summary>
        public bool onselectstart()
        {
            if (this.m_onselectstartDelegate != null)
            {
                return this.m_onselectstartDelegate();
            }
            return false;
        }

        public void onfilterchange()
        {
            if (this.m_onfilterchangeDelegate != null)
            {
                this.m_onfilterchangeDelegate();
            }
        }

        /// <summary>
        /// ondragstart is one of the bool drag events, together with ondrag, ondragenter,
        /// ondragover and ondrop.
        /// </summary>
        public bool ondragstart()
        {
            if (this.m_ondragstartDelegate != null)
            {
                return this.m_ondragstartDelegate();
            }
            return false;
        }

        /// <summary>
        /// onbeforeupdate returns a bool, while onafterupdate just after it is void.
        /// </summary>
        public bool onbeforeupdate()
        {
            if (this.m_onbeforeupdateDelegate != null)
            {
                return this.m_onbeforeupdateDelegate();
            }
            return false;
        }

        public void onafterupdate()
        {
            if (this.m_onafterupdateDelegate != null)
            {
                this.m_onafterupdateDelegate();
            }
        }

        /// <summary>
        /// onerrorupdate returns the handler's result, or false when unassigned.
        /// </summary>
        public bool onerrorupdate()
        {
            if (this.m_onerrorupdateDelegate != null)
            {
                return this.m_onerrorupdateDelegate();
            }
            return false;
        }

        /// <summary>
        /// onrowexit is bool, and the paired onrowenter below is void.
        /// </summary>
        public bool onrowexit()
        {
            if (this.m_onrowexitDelegate != null)
            {
                return this.m_onrowexitDelegate();
            }
            return false;
        }

        public void onrowenter()
        {
            if (this.m_onrowenterDelegate != null)
            {
                this.m_onrowenterDelegate();
            }
        }

        /// <summary>
        /// The dataset events, from ondatasetchanged through ondatasetcomplete, are all void
        /// forwarders.
        /// </summary>
        public void ondatasetchanged()
        {
            if (this.m_ondatasetchangedDelegate != null)
            {
                this.m_ondatasetchangedDelegate();
            }
        }

        public void ondataavailable()
        {
            if (this.m_ondataavailableDelegate != null)
            {
                this.m_ondataavailableDelegate();
            }
        }

        public void ondatasetcomplete()
        {
            if (this.m_ondatasetcompleteDelegate != null)
            {
                this.m_ondatasetcompleteDelegate();
            }
        }

        public void onlosecapture()
        {
            if (this.m_onlosecaptureDelegate != null)
            {
                this.m_onlosecaptureDelegate();
            }
        }

        /// <summary>
        /// onpropertychange passes no property name to the handler. It only signals that the event
        /// occurred.
        /// </summary>
        public void onpropertychange()
        {
            if (this.m_onpropertychangeDelegate != null)
            {
                this.m_onpropertychangeDelegate();
            }
        }

        public void onscroll()
        {
            if (this.m_onscrollDelegate != null)
            {
                this.m_onscrollDelegate();
            }
        }

        /// <summary>
        /// onfocus and onblur are void, unlike onbeforeactivate and onbeforedeactivate above, which
        /// return bool.
        /// </summary>
        public void onfocus()
        {
            if (this.m_onfocusDelegate != null)
            {
                this.m_onfocusDelegate();
            }
        }

        public void onblur()
        {
            if (this.m_onblurDelegate != null)
            {
                this.m_onblurDelegate();
            }
        }

        public void onresize()
        {
            if (this.m_onresizeDelegate != null)
            {
                this.m_onresizeDelegate();
            }
        }

        /// <summary>
        /// ondrag returns the handler's value. With no handler it gives false.
        /// </summary>
        public bool ondrag()
        {
            if (this.m_ondragDelegate != null)
            {
                return this.m_ondragDelegate();
            }
            return false;
        }

        /// <summary>
        /// ondragend is the only void drag event besides ondragleave.
        /// </summary>
        public void ondragend()
        {
            if (this.m_ondragendDelegate != null)
            {
                this.m_ondragendDelegate();
            }
        }

        /// <summary>
        /// ondragenter uses the bool shape.
        /// </summary>
        public bool ondragenter()
        {
            if (this.m_ondragenterDelegate != null)
            {
                return this.m_ondragenterDelegate();
            }
            return false;
        }

        /// <summary>
        /// ondragover is the last forwarding member and follows the bool shape, like ondragenter.
        /// </summary>
        public bool ondragover()
        {
            if (this.m_ondragoverDelegate != null)
            {
                // The handler's result is passed back unchanged. If several handlers are combined,
                // only the last one's value is returned.
                return this.m_ondragoverDelegate();
            }
            // With no handler attached, a drag-over reports false.
            return false;
        }
    }
}
