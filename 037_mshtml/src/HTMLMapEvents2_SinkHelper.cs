/*
 * Forwards the events of the HTMLMapEvents2 interface to managed delegates. Each interface method
 * reads its own delegate field and, if one is set, calls it with the IHTMLEventObj exactly as
 * received. Control goes from whoever invokes the interface method into that delegate and back.
 * Between calls the class keeps no state other than the fields themselves. The constructor leaves
 * every delegate null and m_dwCookie at zero, so a new instance ignores all events until delegates
 * are assigned; bool methods then return false and void methods return without doing anything.
 */
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLMapEvents2_SinkHelper : HTMLMapEvents2
    {
        /// <summary>
        /// Being internal, the helper can only be constructed from inside its own assembly. The
        /// explicit assignments repeat the default values the runtime already gives fields, so a
        /// new instance starts with no handler attached for any event.
        /// </summary>
        internal HTMLMapEvents2_SinkHelper()
        {
            // m_dwCookie starts at zero, and none of the event methods below read or change it.
            this.m_dwCookie = 0;
            // Every delegate field is cleared here. A null field is what makes the matching method
            // either skip its call or return false, so a method with no delegate behaves as if the
            // event had no subscriber.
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

        /// <summary>
        /// Passes the event object to the ondrag delegate and returns its result unchanged. For
        /// example, a delegate that returns true makes ondrag return true. A null field skips the
        /// call and yields false.
        /// </summary>
        public bool ondrag(IHTMLEventObj a)
        {
            if (this.m_ondragDelegate != null)
            {
                return this.m_ondragDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// ondragend returns void, so there is no result to pass back. When no delegate is set, the
        /// event is dropped with no side effect.
        /// </summary>
        public void ondragend(IHTMLEventObj a)
        {
            if (this.m_ondragendDelegate != null)
            {
                this.m_ondragendDelegate(a);
            }
        }

        /// <summary>
        /// Same pattern as ondrag: the assigned delegate's bool result is returned as is, and false
        /// is returned when the field is null.
        /// </summary>
        public bool ondragenter(IHTMLEventObj a)
        {
            if (this.m_ondragenterDelegate != null)
            {
                return this.m_ondragenterDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// ondragover returns the delegate's answer as is. With no delegate, the fixed answer is
        /// false.
        /// </summary>
        public bool ondragover(IHTMLEventObj a)
        {
            if (this.m_ondragoverDelegate != null)
            {
                return this.m_ondragoverDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// Calls the ondragleave delegate only when one is set; otherwise nothing happens.
        /// </summary>
        public void ondragleave(IHTMLEventObj a)
        {
            if (this.m_ondragleaveDelegate != null)
            {
                this.m_ondragleaveDelegate(a);
            }
        }

        /// <summary>
        /// The return value always comes from the ondrop delegate when one is assigned. The
        /// fallback false is used only when the field is null.
        /// </summary>
        public bool ondrop(IHTMLEventObj a)
        {
            if (this.m_ondropDelegate != null)
            {
                return this.m_ondropDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// onbeforecut and oncut are separate events with separate fields, so a delegate set for
        /// one is never called for the other.
        /// </summary>
        public bool onbeforecut(IHTMLEventObj a)
        {
            if (this.m_onbeforecutDelegate != null)
            {
                return this.m_onbeforecutDelegate(a);
            }
            return false;
        }

        public bool oncut(IHTMLEventObj a)
        {
            if (this.m_oncutDelegate != null)
            {
                return this.m_oncutDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// The copy pair follows the same split: onbeforecopy and oncopy each read only their own
        /// field and return false when it is null.
        /// </summary>
        public bool onbeforecopy(IHTMLEventObj a)
        {
            if (this.m_onbeforecopyDelegate != null)
            {
                return this.m_onbeforecopyDelegate(a);
            }
            return false;
        }

        public bool oncopy(IHTMLEventObj a)
        {
            if (this.m_oncopyDelegate != null)
            {
                return this.m_oncopyDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// onbeforepaste returns the delegate's result, or false without a delegate. It does not
        /// look at the onpaste field.
        /// </summary>
        public bool onbeforepaste(IHTMLEventObj a)
        {
            if (this.m_onbeforepasteDelegate != null)
            {
                return this.m_onbeforepasteDelegate(a);
            }
            return false;
        }

        public bool onpaste(IHTMLEventObj a)
        {
            if (this.m_onpasteDelegate != null)
            {
                return this.m_onpasteDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// The delegate's bool result passes straight through to the caller; a null field returns
        /// false.
        /// </summary>
        public bool oncontextmenu(IHTMLEventObj a)
        {
            if (this.m_oncontextmenuDelegate != null)
            {
                return this.m_oncontextmenuDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// The row and cell events here are void, so any value a delegate might compute has no
        /// channel back through these methods.
        /// </summary>
        public void onrowsdelete(IHTMLEventObj a)
        {
            if (this.m_onrowsdeleteDelegate != null)
            {
                this.m_onrowsdeleteDelegate(a);
            }
        }

        public void onrowsinserted(IHTMLEventObj a)
        {
            if (this.m_onrowsinsertedDelegate != null)
            {
                this.m_onrowsinsertedDelegate(a);
            }
        }

        public void oncellchange(IHTMLEventObj a)
        {
            if (this.m_oncellchangeDelegate != null)
            {
                this.m_oncellchangeDelegate(a);
            }
        }

        /// <summary>
        /// Calls the readystatechange delegate only when one is set; the event object is handed
        /// over without inspection.
        /// </summary>
        public void onreadystatechange(IHTMLEventObj a)
        {
            if (this.m_onreadystatechangeDelegate != null)
            {
                this.m_onreadystatechangeDelegate(a);
            }
        }

        public void onlayoutcomplete(IHTMLEventObj a)
        {
            if (this.m_onlayoutcompleteDelegate != null)
            {
                this.m_onlayoutcompleteDelegate(a);
            }
        }

        /// <summary>
        /// onpage, onmouseenter and onmouseleave are void forwards: the delegate is called if
        /// present, otherwise the method returns immediately.
        /// </summary>
        public void onpage(IHTMLEventObj a)
        {
            if (this.m_onpageDelegate != null)
            {
                this.m_onpageDelegate(a);
            }
        }

        public void onmouseenter(IHTMLEventObj a)
        {
            if (this.m_onmouseenterDelegate != null)
            {
                this.m_onmouseenterDelegate(a);
            }
        }

        public void onmouseleave(IHTMLEventObj a)
        {
            if (this.m_onmouseleaveDelegate != null)
            {
                this.m_onmouseleaveDelegate(a);
            }
        }

        /// <summary>
        /// onactivate and ondeactivate return void, unlike onbeforeactivate and onbeforedeactivate,
        /// which return bool.
        /// </summary>
        public void onactivate(IHTMLEventObj a)
        {
            if (this.m_onactivateDelegate != null)
            {
                this.m_onactivateDelegate(a);
            }
        }

        public void ondeactivate(IHTMLEventObj a)
        {
            if (this.m_ondeactivateDelegate != null)
            {
                this.m_ondeactivateDelegate(a);
            }
        }

        /// <summary>
        /// Returns the onbeforedeactivate delegate's result. With no delegate the result is false,
        /// the same default every bool method in this class uses.
        /// </summary>
        public bool onbeforedeactivate(IHTMLEventObj a)
        {
            if (this.m_onbeforedeactivateDelegate != null)
            {
                return this.m_onbeforedeactivateDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// onbeforeactivate has its own field, separate from onactivate, so assigning one does not
        /// affect the other.
        /// </summary>
        public bool onbeforeactivate(IHTMLEventObj a)
        {
            if (this.m_onbeforeactivateDelegate != null)
            {
                return this.m_onbeforeactivateDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// Focus-in and focus-out are void forwards with no return value.
        /// </summary>
        public void onfocusin(IHTMLEventObj a)
        {
            if (this.m_onfocusinDelegate != null)
            {
                this.m_onfocusinDelegate(a);
            }
        }

        public void onfocusout(IHTMLEventObj a)
        {
            if (this.m_onfocusoutDelegate != null)
            {
                this.m_onfocusoutDelegate(a);
            }
        }

        /// <summary>
        /// onmove is void, while onmovestart returns bool and onmoveend is void again, so only the
        /// start of a move can pass a value back.
        /// </summary>
        public void onmove(IHTMLEventObj a)
        {
            if (this.m_onmoveDelegate != null)
            {
                this.m_onmoveDelegate(a);
            }
        }

        /// <summary>
        /// Returns the oncontrolselect delegate's result, or false when none is set.
        /// </summary>
        public bool oncontrolselect(IHTMLEventObj a)
        {
            if (this.m_oncontrolselectDelegate != null)
            {
                return this.m_oncontrolselectDelegate(a);
            }
            return false;
        }

        public bool onmovestart(IHTMLEventObj a)
        {
            if (this.m_onmovestartDelegate != null)
            {
                return this.m_onmovestartDelegate(a);
            }
            return false;
        }

        public void onmoveend(IHTMLEventObj a)
        {
            if (this.m_onmoveendDelegate != null)
            {
                this.m_onmoveendDelegate(a);
            }
        }

        /// <summary>
        /// The resize events follow the same shape as the move events: onresizestart returns bool
        /// and onresizeend returns void.
        /// </summary>
        public bool onresizestart(IHTMLEventObj a)
        {
            if (this.m_onresizestartDelegate != null)
            {
                return this.m_onresizestartDelegate(a);
            }
            return false;
        }

        public void onresizeend(IHTMLEventObj a)
        {
            if (this.m_onresizeendDelegate != null)
            {
                this.m_onresizeendDelegate(a);
            }
        }

        /// <summary>
        /// Mouse wheel, help, click, double-click and keypress all return bool. Each returns its
        /// delegate's value, or false when that delegate is null.
        /// </summary>
        public bool onmousewheel(IHTMLEventObj a)
        {
            if (this.m_onmousewheelDelegate != null)
            {
                return this.m_onmousewheelDelegate(a);
            }
            return false;
        }

        public bool onhelp(IHTMLEventObj a)
        {
            if (this.m_onhelpDelegate != null)
            {
                return this.m_onhelpDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// For example, if the onclick delegate returns true, onclick returns true. If the field is
        /// null, onclick returns false without calling anything.
        /// </summary>
        public bool onclick(IHTMLEventObj a)
        {
            if (this.m_onclickDelegate != null)
            {
                return this.m_onclickDelegate(a);
            }
            return false;
        }

        public bool ondblclick(IHTMLEventObj a)
        {
            if (this.m_ondblclickDelegate != null)
            {
                return this.m_ondblclickDelegate(a);
            }
            return false;
        }

        public bool onkeypress(IHTMLEventObj a)
        {
            if (this.m_onkeypressDelegate != null)
            {
                return this.m_onkeypressDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// Key down and key up are void, although onkeypress just above returns bool.
        /// </summary>
        public void onkeydown(IHTMLEventObj a)
        {
            if (this.m_onkeydownDelegate != null)
            {
                this.m_onkeydownDelegate(a);
            }
        }

        public void onkeyup(IHTMLEventObj a)
        {
            if (this.m_onkeyupDelegate != null)
            {
                this.m_onkeyupDelegate(a);
            }
        }

        /// <summary>
        /// The plain mouse movement and button events from here to onmouseup are all void forwards.
        /// </summary>
        public void onmouseout(IHTMLEventObj a)
        {
            if (this.m_onmouseoutDelegate != null)
            {
                this.m_onmouseoutDelegate(a);
            }
        }

        public void onmouseover(IHTMLEventObj a)
        {
            if (this.m_onmouseoverDelegate != null)
            {
                this.m_onmouseoverDelegate(a);
            }
        }

        public void onmousemove(IHTMLEventObj a)
        {
            if (this.m_onmousemoveDelegate != null)
            {
                this.m_onmousemoveDelegate(a);
            }
        }

        public void onmousedown(IHTMLEventObj a)
        {
            if (this.m_onmousedownDelegate != null)
            {
                this.m_onmousedownDelegate(a);
            }
        }

        public void onmouseup(IHTMLEventObj a)
        {
            if (this.m_onmouseupDelegate != null)
            {
                this.m_onmouseupDelegate(a);
            }
        }

        /// <summary>
        /// Returns the onselectstart delegate's result. A null field yields false.
        /// </summary>
        public bool onselectstart(IHTMLEventObj a)
        {
            if (this.m_onselectstartDelegate != null)
            {
                return this.m_onselectstartDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// onfilterchange is void; the delegate is called only when set.
        /// </summary>
        public void onfilterchange(IHTMLEventObj a)
        {
            if (this.m_onfilterchangeDelegate != null)
            {
                this.m_onfilterchangeDelegate(a);
            }
        }

        /// <summary>
        /// Unlike ondrag and ondragend, ondragstart returns bool. Its delegate's value is passed
        /// back, or false when none is set.
        /// </summary>
        public bool ondragstart(IHTMLEventObj a)
        {
            if (this.m_ondragstartDelegate != null)
            {
                return this.m_ondragstartDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// In the update and row sequence, onbeforeupdate, onerrorupdate and onrowexit return bool,
        /// while onafterupdate and onrowenter are void.
        /// </summary>
        public bool onbeforeupdate(IHTMLEventObj a)
        {
            if (this.m_onbeforeupdateDelegate != null)
            {
                return this.m_onbeforeupdateDelegate(a);
            }
            return false;
        }

        public void onafterupdate(IHTMLEventObj a)
        {
            if (this.m_onafterupdateDelegate != null)
            {
                this.m_onafterupdateDelegate(a);
            }
        }

        /// <summary>
        /// Returns the onerrorupdate delegate's result, or false when none is set.
        /// </summary>
        public bool onerrorupdate(IHTMLEventObj a)
        {
            if (this.m_onerrorupdateDelegate != null)
            {
                return this.m_onerrorupdateDelegate(a);
            }
            return false;
        }

        /// <summary>
        /// onrowexit returns the delegate's result, or false when no delegate is set.
        /// </summary>
        public bool onrowexit(IHTMLEventObj a)
        {
            if (this.m_onrowexitDelegate != null)
            {
                return this.m_onrowexitDelegate(a);
            }
            return false;
        }

        public void onrowenter(IHTMLEventObj a)
        {
            if (this.m_onrowenterDelegate != null)
            {
                this.m_onrowenterDelegate(a);
            }
        }

        /// <summary>
        /// The data set events are void forwards with no return channel.
        /// </summary>
        public void ondatasetchanged(IHTMLEventObj a)
        {
            if (this.m_ondatasetchangedDelegate != null)
            {
                this.m_ondatasetchangedDelegate(a);
            }
        }

        public void ondataavailable(IHTMLEventObj a)
        {
            if (this.m_ondataavailableDelegate != null)
            {
                this.m_ondataavailableDelegate(a);
            }
        }

        public void ondatasetcomplete(IHTMLEventObj a)
        {
            if (this.m_ondatasetcompleteDelegate != null)
            {
                this.m_ondatasetcompleteDelegate(a);
            }
        }

        /// <summary>
        /// Calls the losecapture delegate only when one is assigned.
        /// </summary>
        public void onlosecapture(IHTMLEventObj a)
        {
            if (this.m_onlosecaptureDelegate != null)
            {
                this.m_onlosecaptureDelegate(a);
            }
        }

        /// <summary>
        /// onpropertychange passes the event object through unchanged. With no delegate it has no
        /// effect.
        /// </summary>
        public void onpropertychange(IHTMLEventObj a)
        {
            if (this.m_onpropertychangeDelegate != null)
            {
                this.m_onpropertychangeDelegate(a);
            }
        }

        /// <summary>
        /// onscroll, onfocus, onblur and onresize are the last void forwards; each touches only its
        /// own delegate field.
        /// </summary>
        public void onscroll(IHTMLEventObj a)
        {
            if (this.m_onscrollDelegate != null)
            {
                this.m_onscrollDelegate(a);
            }
        }

        public void onfocus(IHTMLEventObj a)
        {
            if (this.m_onfocusDelegate != null)
            {
                this.m_onfocusDelegate(a);
            }
        }

        public void onblur(IHTMLEventObj a)
        {
            if (this.m_onblurDelegate != null)
            {
                this.m_onblurDelegate(a);
            }
        }

        /// <summary>
        /// onresize has its own field, separate from onresizestart and onresizeend, so each of the
        /// three resize methods can have a different delegate.
        /// </summary>
        public void onresize(IHTMLEventObj a)
        {
            if (this.m_onresizeDelegate != null)
            {
                this.m_onresizeDelegate(a);
            }
        }
    }
}
