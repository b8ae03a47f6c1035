/*
 * Turns calls arriving on the HTMLTextContainerEvents2 interface into calls on one .NET delegate
 * per event. Each interface method reads its matching delegate field. If the field is set, the
 * method invokes it with the IHTMLEventObj it was given; if not, it does nothing. Methods typed
 * bool pass back the delegate's result, or false when no delegate is set, while void methods
 * report nothing back. The internal constructor sets the cookie field to zero and every delegate
 * field to null, so a new helper forwards nothing until code in this assembly assigns delegates.
 */
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLTextContainerEvents2_SinkHelper : HTMLTextContainerEvents2
    {
        /// <summary>
        /// Void events share one shape: the event object is handed to the delegate unchanged, and
        /// when no delegate is set the call ends without effect.
        /// </summary>
        public void ondragleave(IHTMLEventObj a)
        {
            // Checking for null first means an event with no subscriber is absorbed here, instead
            // of raising a NullReferenceException back into whatever invoked the interface method.
            if (null != m_ondragleaveDelegate)
            {
                m_ondragleaveDelegate(a);
            }
            // The interface method is void, so nothing the handler does is reported back to the
            // caller apart from what it changes on the event object it was handed.
            return;
        }

        /// <summary>
        /// Bool events share one shape: start from false, replace it with the delegate's result
        /// only when a delegate is set, and return that value.
        /// </summary>
        public bool ondrop(IHTMLEventObj a)
        {
            // false is the answer whenever no handler is attached, so callers cannot tell an
            // unsubscribed event from a handler that returned false.
            bool retVal = false;

            if (null != m_ondropDelegate)
            {
                // If several handlers are combined into this delegate, C# runs them in order and
                // keeps only the last return value. For example, handlers returning true and then
                // false leave retVal false.
                retVal = m_ondropDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// onbeforecut and oncut both return the handler's result. The before variant is a separate
        /// method with its own delegate, so subscribing to one does not hook the other.
        /// </summary>
        public bool onbeforecut(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onbeforecutDelegate)
            {
                retVal = m_onbeforecutDelegate(a);
            }
            return retVal;
        }

        public bool oncut(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_oncutDelegate)
            {
                retVal = m_oncutDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// Follows the same bool forwarding as ondrop, reading only m_onbeforecopyDelegate; oncopy
        /// below uses its own field.
        /// </summary>
        public bool onbeforecopy(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onbeforecopyDelegate)
            {
                retVal = m_onbeforecopyDelegate(a);
            }
            return retVal;
        }

        public bool oncopy(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_oncopyDelegate)
            {
                retVal = m_oncopyDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// The paste pair mirrors the cut and copy pairs: two bool methods, each with its own
        /// delegate and each returning false when unsubscribed.
        /// </summary>
        public bool onbeforepaste(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onbeforepasteDelegate)
            {
                retVal = m_onbeforepasteDelegate(a);
            }
            return retVal;
        }

        public bool onpaste(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onpasteDelegate)
            {
                retVal = m_onpasteDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// The context menu result comes straight from the handler. With no handler the method
        /// returns false.
        /// </summary>
        public bool oncontextmenu(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_oncontextmenuDelegate)
            {
                retVal = m_oncontextmenuDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// The row and cell notifications below are void. A handler sees the event object but has
        /// no return value through which to answer the caller.
        /// </summary>
        public void onrowsdelete(IHTMLEventObj a)
        {
            if (null != m_onrowsdeleteDelegate)
            {
                m_onrowsdeleteDelegate(a);
            }
            return;
        }

        public void onrowsinserted(IHTMLEventObj a)
        {
            if (null != m_onrowsinsertedDelegate)
            {
                m_onrowsinsertedDelegate(a);
            }
            return;
        }

        public void oncellchange(IHTMLEventObj a)
        {
            if (null != m_oncellchangeDelegate)
            {
                m_oncellchangeDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Ready-state changes take the void path, so the delegate's only input is the event object
        /// passed in.
        /// </summary>
        public void onreadystatechange(IHTMLEventObj a)
        {
            if (null != m_onreadystatechangeDelegate)
            {
                m_onreadystatechangeDelegate(a);
            }
            return;
        }

        public void onlayoutcomplete(IHTMLEventObj a)
        {
            if (null != m_onlayoutcompleteDelegate)
            {
                m_onlayoutcompleteDelegate(a);
            }
            return;
        }

        public void onpage(IHTMLEventObj a)
        {
            if (null != m_onpageDelegate)
            {
                m_onpageDelegate(a);
            }
            return;
        }

        public void onmouseenter(IHTMLEventObj a)
        {
            if (null != m_onmouseenterDelegate)
            {
                m_onmouseenterDelegate(a);
            }
            return;
        }

        public void onmouseleave(IHTMLEventObj a)
        {
            if (null != m_onmouseleaveDelegate)
            {
                m_onmouseleaveDelegate(a);
            }
            return;
        }

        /// <summary>
        /// onactivate and ondeactivate are void, while their onbefore counterparts further down
        /// return bool. A handler meant to answer the caller must be attached to the before
        /// variant.
        /// </summary>
        public void onactivate(IHTMLEventObj a)
        {
            if (null != m_onactivateDelegate)
            {
                m_onactivateDelegate(a);
            }
            return;
        }

        public void ondeactivate(IHTMLEventObj a)
        {
            if (null != m_ondeactivateDelegate)
            {
                m_ondeactivateDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Returns false without a handler. With a handler, the returned value is exactly what the
        /// delegate produced.
        /// </summary>
        public bool onbeforedeactivate(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onbeforedeactivateDelegate)
            {
                retVal = m_onbeforedeactivateDelegate(a);
            }
            return retVal;
        }

        public bool onbeforeactivate(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onbeforeactivateDelegate)
            {
                retVal = m_onbeforeactivateDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// Focus-in and focus-out are plain notifications that forward the event object and return
        /// nothing.
        /// </summary>
        public void onfocusin(IHTMLEventObj a)
        {
            if (null != m_onfocusinDelegate)
            {
                m_onfocusinDelegate(a);
            }
            return;
        }

        public void onfocusout(IHTMLEventObj a)
        {
            if (null != m_onfocusoutDelegate)
            {
                m_onfocusoutDelegate(a);
            }
            return;
        }

        public void onmove(IHTMLEventObj a)
        {
            if (null != m_onmoveDelegate)
            {
                m_onmoveDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Control selection is one of the events that return bool, so its delegate type must
        /// return bool for the call on this line to compile.
        /// </summary>
        public bool oncontrolselect(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_oncontrolselectDelegate)
            {
                retVal = m_oncontrolselectDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// onmovestart returns the handler's result, but onmoveend below is void. Only the start of
        /// a move carries a value back.
        /// </summary>
        public bool onmovestart(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onmovestartDelegate)
            {
                retVal = m_onmovestartDelegate(a);
            }
            return retVal;
        }

        public void onmoveend(IHTMLEventObj a)
        {
            if (null != m_onmoveendDelegate)
            {
                m_onmoveendDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Same split as move: onresizestart returns a bool from its delegate, and onresizeend is a
        /// void notification.
        /// </summary>
        public bool onresizestart(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onresizestartDelegate)
            {
                retVal = m_onresizestartDelegate(a);
            }
            return retVal;
        }

        public void onresizeend(IHTMLEventObj a)
        {
            if (null != m_onresizeendDelegate)
            {
                m_onresizeendDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Mouse-wheel results pass through unchanged. An unset m_onmousewheelDelegate yields
        /// false.
        /// </summary>
        public bool onmousewheel(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onmousewheelDelegate)
            {
                retVal = m_onmousewheelDelegate(a);
            }
            return retVal;
        }

        public void onchange(IHTMLEventObj a)
        {
            if (null != m_onchangeDelegate)
            {
                m_onchangeDelegate(a);
            }
            return;
        }

        public void onselect(IHTMLEventObj a)
        {
            if (null != m_onselectDelegate)
            {
                m_onselectDelegate(a);
            }
            return;
        }

        public bool onhelp(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onhelpDelegate)
            {
                retVal = m_onhelpDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// Click and double click each read a separate delegate field. Subscribing to onclick does
        /// not deliver double clicks to that handler.
        /// </summary>
        public bool onclick(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onclickDelegate)
            {
                retVal = m_onclickDelegate(a);
            }
            return retVal;
        }

        public bool ondblclick(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_ondblclickDelegate)
            {
                retVal = m_ondblclickDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// onkeypress returns bool, but onkeydown and onkeyup below are void. Code that must return
        /// a value for key input has to use onkeypress.
        /// </summary>
        public bool onkeypress(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onkeypressDelegate)
            {
                retVal = m_onkeypressDelegate(a);
            }
            return retVal;
        }

        public void onkeydown(IHTMLEventObj a)
        {
            if (null != m_onkeydownDelegate)
            {
                m_onkeydownDelegate(a);
            }
            return;
        }

        public void onkeyup(IHTMLEventObj a)
        {
            if (null != m_onkeyupDelegate)
            {
                m_onkeyupDelegate(a);
            }
            return;
        }

        public void onmouseout(IHTMLEventObj a)
        {
            if (null != m_onmouseoutDelegate)
            {
                m_onmouseoutDelegate(a);
            }
            return;
        }

        public void onmouseover(IHTMLEventObj a)
        {
            if (null != m_onmouseoverDelegate)
            {
                m_onmouseoverDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Mouse move can be raised very often. When nobody subscribes, the cost per call is one
        /// field read and a null comparison.
        /// </summary>
        public void onmousemove(IHTMLEventObj a)
        {
            if (null != m_onmousemoveDelegate)
            {
                m_onmousemoveDelegate(a);
            }
            return;
        }

        public void onmousedown(IHTMLEventObj a)
        {
            if (null != m_onmousedownDelegate)
            {
                m_onmousedownDelegate(a);
            }
            return;
        }

        public void onmouseup(IHTMLEventObj a)
        {
            if (null != m_onmouseupDelegate)
            {
                m_onmouseupDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Selection start forwards to its delegate and returns its result, with false as the
        /// fallback.
        /// </summary>
        public bool onselectstart(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onselectstartDelegate)
            {
                retVal = m_onselectstartDelegate(a);
            }
            return retVal;
        }

        public void onfilterchange(IHTMLEventObj a)
        {
            if (null != m_onfilterchangeDelegate)
            {
                m_onfilterchangeDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Starts the drag group. ondragstart, ondrag, ondragenter and ondragover return bool,
        /// while ondragend and ondragleave are void.
        /// </summary>
        public bool ondragstart(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_ondragstartDelegate)
            {
                retVal = m_ondragstartDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// onbeforeupdate returns a value, while onafterupdate below only notifies. They use
        /// separate delegate fields.
        /// </summary>
        public bool onbeforeupdate(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onbeforeupdateDelegate)
            {
                retVal = m_onbeforeupdateDelegate(a);
            }
            return retVal;
        }

        public void onafterupdate(IHTMLEventObj a)
        {
            if (null != m_onafterupdateDelegate)
            {
                m_onafterupdateDelegate(a);
            }
            return;
        }

        /// <summary>
        /// onerrorupdate is typed bool and follows the same false-when-unset rule as the other bool
        /// events.
        /// </summary>
        public bool onerrorupdate(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onerrorupdateDelegate)
            {
                retVal = m_onerrorupdateDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// onrowexit returns the handler's bool, but the matching onrowenter below is void.
        /// </summary>
        public bool onrowexit(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_onrowexitDelegate)
            {
                retVal = m_onrowexitDelegate(a);
            }
            return retVal;
        }

        public void onrowenter(IHTMLEventObj a)
        {
            if (null != m_onrowenterDelegate)
            {
                m_onrowenterDelegate(a);
            }
            return;
        }

        /// <summary>
        /// The three data notifications that follow are void, and each reads only its own delegate
        /// field.
        /// </summary>
        public void ondatasetchanged(IHTMLEventObj a)
        {
            if (null != m_ondatasetchangedDelegate)
            {
                m_ondatasetchangedDelegate(a);
            }
            return;
        }

        public void ondataavailable(IHTMLEventObj a)
        {
            if (null != m_ondataavailableDelegate)
            {
                m_ondataavailableDelegate(a);
            }
            return;
        }

        public void ondatasetcomplete(IHTMLEventObj a)
        {
            if (null != m_ondatasetcompleteDelegate)
            {
                m_ondatasetcompleteDelegate(a);
            }
            return;
        }

        public void onlosecapture(IHTMLEventObj a)
        {
            if (null != m_onlosecaptureDelegate)
            {
                m_onlosecaptureDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Property changes reach m_onpropertychangeDelegate with the event object passed through
        /// unmodified.
        /// </summary>
        public void onpropertychange(IHTMLEventObj a)
        {
            if (null != m_onpropertychangeDelegate)
            {
                m_onpropertychangeDelegate(a);
            }
            return;
        }

        public void onscroll(IHTMLEventObj a)
        {
            if (null != m_onscrollDelegate)
            {
                m_onscrollDelegate(a);
            }
            return;
        }

        public void onfocus(IHTMLEventObj a)
        {
            if (null != m_onfocusDelegate)
            {
                m_onfocusDelegate(a);
            }
            return;
        }

        /// <summary>
        /// onblur pairs with onfocus above. Both are void and use independent delegates.
        /// </summary>
        public void onblur(IHTMLEventObj a)
        {
            if (null != m_onblurDelegate)
            {
                m_onblurDelegate(a);
            }
            return;
        }

        public void onresize(IHTMLEventObj a)
        {
            if (null != m_onresizeDelegate)
            {
                m_onresizeDelegate(a);
            }
            return;
        }

        /// <summary>
        /// ondrag returns the handler's result. If a multicast delegate is attached, only the last
        /// handler's answer survives.
        /// </summary>
        public bool ondrag(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_ondragDelegate)
            {
                retVal = m_ondragDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// ondragend is void, so handlers cannot send back a result here even though most other
        /// drag events return one.
        /// </summary>
        public void ondragend(IHTMLEventObj a)
        {
            if (null != m_ondragendDelegate)
            {
                m_ondragendDelegate(a);
            }
            return;
        }

        /// <summary>
        /// Entering a drop target gives a bool result, which is false when no handler is set.
        /// </summary>
        public bool ondragenter(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_ondragenterDelegate)
            {
                retVal = m_ondragenterDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// Drag-over uses the same bool forwarding as ondragenter, with its own delegate field.
        /// </summary>
        public bool ondragover(IHTMLEventObj a)
        {
            bool retVal = false;

            if (null != m_ondragoverDelegate)
            {
                retVal = m_ondragoverDelegate(a);
            }
            return retVal;
        }

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create a helper and then
        /// fill in its delegates.
        /// </summary>
        internal HTMLTextContainerEvents2_SinkHelper()
        {
            // The cookie field starts at zero before any other code has a chance to store a value
            // in it.
            this.m_dwCookie = 0;
            // Every delegate starts null, so each interface method takes its no-handler path
            // (doing nothing, or returning false) until a delegate is assigned.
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
            this.m_ondragoverDelegate = null;
        }
    }
}
