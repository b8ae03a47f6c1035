/*
 * Receives table events from the HTML engine through the HTMLTableEvents2 interface and forwards
 * each one to its own delegate field, so managed code can subscribe to single events. Every
 * handler has the same shape: if its field is set, the event object is passed on unchanged;
 * otherwise the call is absorbed. Handlers typed as Boolean hand the delegate's result back to the
 * caller and answer false when nothing is set, while void handlers simply return. The internal
 * constructor starts every delegate field as null and m_dwCookie as 0, so no event reaches managed
 * code until code in the same assembly assigns a delegate. The attributes hide the class in type
 * libraries and suppress a generated class interface, leaving the implemented interface as what
 * COM sees.
 */
using System;
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed partial class HTMLTableEvents2_SinkHelper : HTMLTableEvents2
    {

		/// <summary>
		/// ondragleave is void, so when m_ondragleaveDelegate is unset the event is dropped and the
		/// caller gets no result; every void handler below behaves the same way.
		/// </summary>
		public void ondragleave(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_ondragleaveDelegate != null))
            {
				
				// The event object is handed over exactly as received, with no inspection here, so
				// any checks on it belong to the subscribed delegate.
				m_ondragleaveDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// Boolean handlers return the delegate's value as is: a delegate returning true makes
		/// ondrop return true, while with m_ondropDelegate still null the caller receives false
		/// from the fallback below.
		/// </summary>
		public System.Boolean ondrop(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_ondropDelegate != null))
			{
				
				return  m_ondropDelegate(pEvtObj);
				
			}
			// The fixed false here means a caller cannot tell an unset handler from a delegate
			// that itself returned false.
			return false;
		}

		/// <summary>
		/// onbeforecut and oncut use separate fields, so subscribing to one leaves the other on its
		/// empty path; the copy and paste pairs below follow the same split.
		/// </summary>
		public System.Boolean onbeforecut(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onbeforecutDelegate != null))
			{
				
				return  m_onbeforecutDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean oncut(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_oncutDelegate != null))
			{
				
				return  m_oncutDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onbeforecopy and oncopy both return the delegate's answer, or false when their own field
		/// is null.
		/// </summary>
		public System.Boolean onbeforecopy(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onbeforecopyDelegate != null))
			{
				
				return  m_onbeforecopyDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean oncopy(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_oncopyDelegate != null))
			{
				
				return  m_oncopyDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// The paste pair mirrors the cut and copy pairs: two independent fields and two Boolean
		/// results.
		/// </summary>
		public System.Boolean onbeforepaste(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onbeforepasteDelegate != null))
			{
				
				return  m_onbeforepasteDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean onpaste(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onpasteDelegate != null))
			{
				
				return  m_onpasteDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// oncontextmenu is Boolean, so a subscribed delegate's result is passed back to the
		/// caller; with no delegate the answer is false.
		/// </summary>
		public System.Boolean oncontextmenu(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_oncontextmenuDelegate != null))
			{
				
				return  m_oncontextmenuDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onrowsdelete, onrowsinserted and oncellchange are void and independent, each tied only
		/// to its own field.
		/// </summary>
		public void onrowsdelete(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onrowsdeleteDelegate != null))
            {
				
				m_onrowsdeleteDelegate(pEvtObj);
				
                return;
            }

        }

		public void onrowsinserted(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onrowsinsertedDelegate != null))
            {
				
				m_onrowsinsertedDelegate(pEvtObj);
				
                return;
            }

        }

		public void oncellchange(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_oncellchangeDelegate != null))
            {
				
				m_oncellchangeDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onreadystatechange only forwards; it keeps no state of its own between calls.
		/// </summary>
		public void onreadystatechange(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onreadystatechangeDelegate != null))
            {
				
				m_onreadystatechangeDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onlayoutcomplete and onpage forward with no result, like the other void handlers.
		/// </summary>
		public void onlayoutcomplete(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onlayoutcompleteDelegate != null))
            {
				
				m_onlayoutcompleteDelegate(pEvtObj);
				
                return;
            }

        }

		public void onpage(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onpageDelegate != null))
            {
				
				m_onpageDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onmouseenter and onmouseleave are void, so they can only notify a delegate and never
		/// pass an answer back.
		/// </summary>
		public void onmouseenter(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmouseenterDelegate != null))
            {
				
				m_onmouseenterDelegate(pEvtObj);
				
                return;
            }

        }

		public void onmouseleave(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmouseleaveDelegate != null))
            {
				
				m_onmouseleaveDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onactivate and ondeactivate are void, unlike the Boolean onbeforeactivate and
		/// onbeforedeactivate further down.
		/// </summary>
		public void onactivate(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onactivateDelegate != null))
            {
				
				m_onactivateDelegate(pEvtObj);
				
                return;
            }

        }

		public void ondeactivate(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_ondeactivateDelegate != null))
            {
				
				m_ondeactivateDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// Only this "before" pair can return a delegate's answer to the caller; with no delegate
		/// each returns false.
		/// </summary>
		public System.Boolean onbeforedeactivate(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onbeforedeactivateDelegate != null))
			{
				
				return  m_onbeforedeactivateDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean onbeforeactivate(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onbeforeactivateDelegate != null))
			{
				
				return  m_onbeforeactivateDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onfocusin and onfocusout are plain void forwards.
		/// </summary>
		public void onfocusin(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onfocusinDelegate != null))
            {
				
				m_onfocusinDelegate(pEvtObj);
				
                return;
            }

        }

		public void onfocusout(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onfocusoutDelegate != null))
            {
				
				m_onfocusoutDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onmove is void while onmovestart below is Boolean, so only the start of a move can carry
		/// a delegate's result back.
		/// </summary>
		public void onmove(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmoveDelegate != null))
            {
				
				m_onmoveDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// oncontrolselect returns the delegate's result, or false when m_oncontrolselectDelegate
		/// is null.
		/// </summary>
		public System.Boolean oncontrolselect(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_oncontrolselectDelegate != null))
			{
				
				return  m_oncontrolselectDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onmovestart and onresizestart are the Boolean members of their groups; onmoveend and
		/// onresizeend only notify.
		/// </summary>
		public System.Boolean onmovestart(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onmovestartDelegate != null))
			{
				
				return  m_onmovestartDelegate(pEvtObj);
				
			}
			return false;
		}

		public void onmoveend(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmoveendDelegate != null))
            {
				
				m_onmoveendDelegate(pEvtObj);
				
                return;
            }

        }

		public System.Boolean onresizestart(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onresizestartDelegate != null))
			{
				
				return  m_onresizestartDelegate(pEvtObj);
				
			}
			return false;
		}

		public void onresizeend(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onresizeendDelegate != null))
            {
				
				m_onresizeendDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onmousewheel and onhelp are Boolean, each with its own fallback of false.
		/// </summary>
		public System.Boolean onmousewheel(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onmousewheelDelegate != null))
			{
				
				return  m_onmousewheelDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean onhelp(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onhelpDelegate != null))
			{
				
				return  m_onhelpDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onclick and ondblclick use separate fields, so handling one does not route the other.
		/// </summary>
		public System.Boolean onclick(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onclickDelegate != null))
			{
				
				return  m_onclickDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean ondblclick(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_ondblclickDelegate != null))
			{
				
				return  m_ondblclickDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onkeypress is Boolean but onkeydown and onkeyup below are void, so only key presses can
		/// pass a delegate's answer back.
		/// </summary>
		public System.Boolean onkeypress(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onkeypressDelegate != null))
			{
				
				return  m_onkeypressDelegate(pEvtObj);
				
			}
			return false;
		}

		public void onkeydown(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onkeydownDelegate != null))
            {
				
				m_onkeydownDelegate(pEvtObj);
				
                return;
            }

        }

		public void onkeyup(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onkeyupDelegate != null))
            {
				
				m_onkeyupDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// The mouse movement and button handlers from here to onmouseup are all void forwards.
		/// </summary>
		public void onmouseout(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmouseoutDelegate != null))
            {
				
				m_onmouseoutDelegate(pEvtObj);
				
                return;
            }

        }

		public void onmouseover(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmouseoverDelegate != null))
            {
				
				m_onmouseoverDelegate(pEvtObj);
				
                return;
            }

        }

		public void onmousemove(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmousemoveDelegate != null))
            {
				
				m_onmousemoveDelegate(pEvtObj);
				
                return;
            }

        }

		public void onmousedown(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmousedownDelegate != null))
            {
				
				m_onmousedownDelegate(pEvtObj);
				
                return;
            }

        }

		public void onmouseup(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onmouseupDelegate != null))
            {
				
				m_onmouseupDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onselectstart returns the delegate's value, or false when unset.
		/// </summary>
		public System.Boolean onselectstart(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onselectstartDelegate != null))
			{
				
				return  m_onselectstartDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onfilterchange is void and only notifies.
		/// </summary>
		public void onfilterchange(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onfilterchangeDelegate != null))
            {
				
				m_onfilterchangeDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// ondragstart is Boolean, as are ondrag, ondragenter, ondragover and ondrop; ondragend and
		/// ondragleave are void.
		/// </summary>
		public System.Boolean ondragstart(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_ondragstartDelegate != null))
			{
				
				return  m_ondragstartDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onbeforeupdate, onerrorupdate and onrowexit are the Boolean members of the update and
		/// row group; onafterupdate and onrowenter are void.
		/// </summary>
		public System.Boolean onbeforeupdate(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onbeforeupdateDelegate != null))
			{
				
				return  m_onbeforeupdateDelegate(pEvtObj);
				
			}
			return false;
		}

		public void onafterupdate(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onafterupdateDelegate != null))
            {
				
				m_onafterupdateDelegate(pEvtObj);
				
                return;
            }

        }

		public System.Boolean onerrorupdate(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onerrorupdateDelegate != null))
			{
				
				return  m_onerrorupdateDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean onrowexit(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_onrowexitDelegate != null))
			{
				
				return  m_onrowexitDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// onrowenter forwards with no result even though the matching onrowexit above returns one.
		/// </summary>
		public void onrowenter(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onrowenterDelegate != null))
            {
				
				m_onrowenterDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// The three data set handlers are void and independent, each forwarding only when its own
		/// field is set.
		/// </summary>
		public void ondatasetchanged(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_ondatasetchangedDelegate != null))
            {
				
				m_ondatasetchangedDelegate(pEvtObj);
				
                return;
            }

        }

		public void ondataavailable(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_ondataavailableDelegate != null))
            {
				
				m_ondataavailableDelegate(pEvtObj);
				
                return;
            }

        }

		public void ondatasetcomplete(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_ondatasetcompleteDelegate != null))
            {
				
				m_ondatasetcompleteDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onlosecapture is a void forward with no result.
		/// </summary>
		public void onlosecapture(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onlosecaptureDelegate != null))
            {
				
				m_onlosecaptureDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// onpropertychange, onscroll, onfocus, onblur and onresize are all void forwards.
		/// </summary>
		public void onpropertychange(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onpropertychangeDelegate != null))
            {
				
				m_onpropertychangeDelegate(pEvtObj);
				
                return;
            }

        }

		public void onscroll(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onscrollDelegate != null))
            {
				
				m_onscrollDelegate(pEvtObj);
				
                return;
            }

        }

		public void onfocus(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onfocusDelegate != null))
            {
				
				m_onfocusDelegate(pEvtObj);
				
                return;
            }

        }

		public void onblur(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onblurDelegate != null))
            {
				
				m_onblurDelegate(pEvtObj);
				
                return;
            }

        }

		public void onresize(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_onresizeDelegate != null))
            {
				
				m_onresizeDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// ondrag returns the delegate's value, or false when m_ondragDelegate is null.
		/// </summary>
		public System.Boolean ondrag(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_ondragDelegate != null))
			{
				
				return  m_ondragDelegate(pEvtObj);
				
			}
			return false;
		}

		/// <summary>
		/// ondragend is void, so the end of a drag only notifies the delegate.
		/// </summary>
		public void ondragend(mshtml.IHTMLEventObj pEvtObj)
        {
            if ((m_ondragendDelegate != null))
            {
				
				m_ondragendDelegate(pEvtObj);
				
                return;
            }

        }

		/// <summary>
		/// ondragenter and ondragover return the delegate's answer or, without one, false.
		/// </summary>
		public System.Boolean ondragenter(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_ondragenterDelegate != null))
			{
				
				return  m_ondragenterDelegate(pEvtObj);
				
			}
			return false;
		}

		public System.Boolean ondragover(mshtml.IHTMLEventObj pEvtObj)
		{
			if ((m_ondragoverDelegate != null))
			{
				
				return  m_ondragoverDelegate(pEvtObj);
				
			}
			return false;
		}

	
		/// <summary>
		/// The constructor is internal, so instances come only from code in this assembly, and
		/// subscribing happens by assigning the delegate fields after construction.
		/// </summary>
		internal HTMLTableEvents2_SinkHelper()
		{
			// m_dwCookie starts at 0 for every new instance, before any other code in this class
			// could touch it.
			m_dwCookie = 0;
			// Each delegate field is cleared on its own line; with all of them null, a freshly
			// built instance sends every event down the empty path: void handlers return at once
			// and Boolean handlers return false.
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
			m_onlayoutcompleteDelegate = null;
			m_onpageDelegate = null;
			m_onmouseenterDelegate = null;
			m_onmouseleaveDelegate = null;
			m_onactivateDelegate = null;
			m_ondeactivateDelegate = null;
			m_onbeforedeactivateDelegate = null;
			m_onbeforeactivateDelegate = null;
			m_onfocusinDelegate = null;
			m_onfocusoutDelegate = null;
			m_onmoveDelegate = null;
			m_oncontrolselectDelegate = null;
			m_onmovestartDelegate = null;
			m_onmoveendDelegate = null;
			m_onresizestartDelegate = null;
			m_onresizeendDelegate = null;
			m_onmousewheelDelegate = null;
			m_onhelpDelegate = null;
			// Clearing m_onclickDelegate means a click on a new instance answers false until a
			// delegate is assigned.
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
			// This is the last field cleared; a new event handler added to the class would need
			// its field reset here as well to keep the all-null starting state.
			m_ondragoverDelegate = null;
		}


	}
}
