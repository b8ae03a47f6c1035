/*
 * Receives the frame-site event calls defined by HTMLFrameSiteEvents2 and hands each one to its
 * own delegate field, so a caller can attach handlers for only the events it cares about. Each
 * handler method reads the field for its event; when that field holds a delegate, the same
 * eventobj reference is passed to it, and when the field is null the call ends at once. Methods
 * typed Boolean return the delegate's result, or false when no delegate is set; void methods
 * return nothing either way. The internal constructor starts the cookie field at zero and every
 * delegate field at null, so every event takes that default path until a field is assigned.
 */
namespace mshtml
{
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
	/// <summary>
	/// Interface:  HTMLFrameSiteEvents2
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed partial class HTMLFrameSiteEvents2_SinkHelper : HTMLFrameSiteEvents2
	{
		/// <summary>
		/// Void pattern, repeated by every void handler below: the null check comes before the call
		/// because invoking a null delegate throws a NullReferenceException. With no handler set,
		/// the event is dropped and the method returns without touching eventobj.
		/// </summary>
		public void ondragleave(IHTMLEventObj eventobj)
		{
			if(m_ondragleaveDelegate != null)			
			{
				// Any exception thrown by the handler is not caught here, so it propagates out of
				// this method to whoever raised the event.
				m_ondragleaveDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Boolean pattern, repeated by every Boolean handler below: the handler's return value
		/// goes straight back to the caller of the interface method. For example, a drop that
		/// arrives while m_ondropDelegate is null returns false.
		/// </summary>
		public Boolean ondrop(IHTMLEventObj eventobj)
		{
			// If the field holds a multicast delegate, every target runs in order, and only the
			// last target's return value is passed back.
			if(m_ondropDelegate != null)			
				return m_ondropDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// The false fallback is a fixed value here. It is not derived from eventobj or from any
		/// state.
		/// </summary>
		public Boolean onbeforecut(IHTMLEventObj eventobj)
		{
			if(m_onbeforecutDelegate != null)			
				return m_onbeforecutDelegate(eventobj);
			else
				return false;
		}

		public Boolean oncut(IHTMLEventObj eventobj)
		{
			if(m_oncutDelegate != null)			
				return m_oncutDelegate(eventobj);
			else
				return false;
		}

		public Boolean onbeforecopy(IHTMLEventObj eventobj)
		{
			if(m_onbeforecopyDelegate != null)			
				return m_onbeforecopyDelegate(eventobj);
			else
				return false;
		}

		public Boolean oncopy(IHTMLEventObj eventobj)
		{
			if(m_oncopyDelegate != null)			
				return m_oncopyDelegate(eventobj);
			else
				return false;
		}

		public Boolean onbeforepaste(IHTMLEventObj eventobj)
		{
			if(m_onbeforepasteDelegate != null)			
				return m_onbeforepasteDelegate(eventobj);
			else
				return false;
		}

		public Boolean onpaste(IHTMLEventObj eventobj)
		{
			if(m_onpasteDelegate != null)			
				return m_onpasteDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// The Boolean result comes only from the attached handler. This method never inspects
		/// eventobj itself.
		/// </summary>
		public Boolean oncontextmenu(IHTMLEventObj eventobj)
		{
			if(m_oncontextmenuDelegate != null)			
				return m_oncontextmenuDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// Like each void handler, this one keeps no record of whether a delegate ran, so the
		/// caller cannot tell a handled event from a dropped one.
		/// </summary>
		public void onrowsdelete(IHTMLEventObj eventobj)
		{
			if(m_onrowsdeleteDelegate != null)			
			{
				m_onrowsdeleteDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onrowsinserted(IHTMLEventObj eventobj)
		{
			if(m_onrowsinsertedDelegate != null)			
			{
				m_onrowsinsertedDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void oncellchange(IHTMLEventObj eventobj)
		{
			if(m_oncellchangeDelegate != null)			
			{
				m_oncellchangeDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// The handler gets the same event object reference that was passed in. Any change it makes
		/// to that object is made on the caller's object.
		/// </summary>
		public void onreadystatechange(IHTMLEventObj eventobj)
		{
			if(m_onreadystatechangeDelegate != null)			
			{
				m_onreadystatechangeDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onlayoutcomplete(IHTMLEventObj eventobj)
		{
			if(m_onlayoutcompleteDelegate != null)			
			{
				m_onlayoutcompleteDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onpage(IHTMLEventObj eventobj)
		{
			if(m_onpageDelegate != null)			
			{
				m_onpageDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmouseenter(IHTMLEventObj eventobj)
		{
			if(m_onmouseenterDelegate != null)			
			{
				m_onmouseenterDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmouseleave(IHTMLEventObj eventobj)
		{
			if(m_onmouseleaveDelegate != null)			
			{
				m_onmouseleaveDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onactivate(IHTMLEventObj eventobj)
		{
			if(m_onactivateDelegate != null)			
			{
				m_onactivateDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void ondeactivate(IHTMLEventObj eventobj)
		{
			if(m_ondeactivateDelegate != null)			
			{
				m_ondeactivateDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// This is one of the Boolean "before" events, paired with the void ondeactivate above.
		/// Only this Boolean variant passes a handler's answer back.
		/// </summary>
		public Boolean onbeforedeactivate(IHTMLEventObj eventobj)
		{
			if(m_onbeforedeactivateDelegate != null)			
				return m_onbeforedeactivateDelegate(eventobj);
			else
				return false;
		}

		public Boolean onbeforeactivate(IHTMLEventObj eventobj)
		{
			if(m_onbeforeactivateDelegate != null)			
				return m_onbeforeactivateDelegate(eventobj);
			else
				return false;
		}

		public void onfocusin(IHTMLEventObj eventobj)
		{
			if(m_onfocusinDelegate != null)			
			{
				m_onfocusinDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onfocusout(IHTMLEventObj eventobj)
		{
			if(m_onfocusoutDelegate != null)			
			{
				m_onfocusoutDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmove(IHTMLEventObj eventobj)
		{
			if(m_onmoveDelegate != null)			
			{
				m_onmoveDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Same Boolean forwarding. With no delegate attached the result is false, because the else
		/// branch is taken.
		/// </summary>
		public Boolean oncontrolselect(IHTMLEventObj eventobj)
		{
			if(m_oncontrolselectDelegate != null)			
				return m_oncontrolselectDelegate(eventobj);
			else
				return false;
		}

		public Boolean onmovestart(IHTMLEventObj eventobj)
		{
			if(m_onmovestartDelegate != null)			
				return m_onmovestartDelegate(eventobj);
			else
				return false;
		}

		public void onmoveend(IHTMLEventObj eventobj)
		{
			if(m_onmoveendDelegate != null)			
			{
				m_onmoveendDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Boolean start event, paired with the void onresizeend that follows. The two events read
		/// separate fields, so attaching one handler does not attach the other.
		/// </summary>
		public Boolean onresizestart(IHTMLEventObj eventobj)
		{
			if(m_onresizestartDelegate != null)			
				return m_onresizestartDelegate(eventobj);
			else
				return false;
		}

		public void onresizeend(IHTMLEventObj eventobj)
		{
			if(m_onresizeendDelegate != null)			
			{
				m_onresizeendDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public Boolean onmousewheel(IHTMLEventObj eventobj)
		{
			if(m_onmousewheelDelegate != null)			
				return m_onmousewheelDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// Each void handler reads only its own field. Assigning m_onloadDelegate changes nothing
		/// for any other event.
		/// </summary>
		public void onload(IHTMLEventObj eventobj)
		{
			if(m_onloadDelegate != null)			
			{
				m_onloadDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public Boolean onhelp(IHTMLEventObj eventobj)
		{
			if(m_onhelpDelegate != null)			
				return m_onhelpDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// The Boolean click result is whatever the handler returns. Handlers attached to other
		/// events, such as ondblclick below, are never consulted.
		/// </summary>
		public Boolean onclick(IHTMLEventObj eventobj)
		{
			if(m_onclickDelegate != null)			
				return m_onclickDelegate(eventobj);
			else
				return false;
		}

		public Boolean ondblclick(IHTMLEventObj eventobj)
		{
			if(m_ondblclickDelegate != null)			
				return m_ondblclickDelegate(eventobj);
			else
				return false;
		}

		public Boolean onkeypress(IHTMLEventObj eventobj)
		{
			if(m_onkeypressDelegate != null)			
				return m_onkeypressDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// Key down and key up are void, while onkeypress above is Boolean. Only key presses can
		/// hand a handler's answer back to the caller.
		/// </summary>
		public void onkeydown(IHTMLEventObj eventobj)
		{
			if(m_onkeydownDelegate != null)			
			{
				m_onkeydownDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onkeyup(IHTMLEventObj eventobj)
		{
			if(m_onkeyupDelegate != null)			
			{
				m_onkeyupDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmouseout(IHTMLEventObj eventobj)
		{
			if(m_onmouseoutDelegate != null)			
			{
				m_onmouseoutDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmouseover(IHTMLEventObj eventobj)
		{
			if(m_onmouseoverDelegate != null)			
			{
				m_onmouseoverDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmousemove(IHTMLEventObj eventobj)
		{
			if(m_onmousemoveDelegate != null)			
			{
				m_onmousemoveDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmousedown(IHTMLEventObj eventobj)
		{
			if(m_onmousedownDelegate != null)			
			{
				m_onmousedownDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onmouseup(IHTMLEventObj eventobj)
		{
			if(m_onmouseupDelegate != null)			
			{
				m_onmouseupDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Same Boolean forwarding. An absent handler gives false, matching every other Boolean
		/// method in this class.
		/// </summary>
		public Boolean onselectstart(IHTMLEventObj eventobj)
		{
			if(m_onselectstartDelegate != null)			
				return m_onselectstartDelegate(eventobj);
			else
				return false;
		}

		public void onfilterchange(IHTMLEventObj eventobj)
		{
			if(m_onfilterchangeDelegate != null)			
			{
				m_onfilterchangeDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public Boolean ondragstart(IHTMLEventObj eventobj)
		{
			if(m_ondragstartDelegate != null)			
				return m_ondragstartDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// onbeforeupdate, onerrorupdate and onrowexit return the handler's Boolean. onafterupdate
		/// and onrowenter discard nothing because they have no result.
		/// </summary>
		public Boolean onbeforeupdate(IHTMLEventObj eventobj)
		{
			if(m_onbeforeupdateDelegate != null)			
				return m_onbeforeupdateDelegate(eventobj);
			else
				return false;
		}

		public void onafterupdate(IHTMLEventObj eventobj)
		{
			if(m_onafterupdateDelegate != null)			
			{
				m_onafterupdateDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public Boolean onerrorupdate(IHTMLEventObj eventobj)
		{
			if(m_onerrorupdateDelegate != null)			
				return m_onerrorupdateDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// The null test and the call both read the field. The value the handler returns is passed
		/// back unchanged.
		/// </summary>
		public Boolean onrowexit(IHTMLEventObj eventobj)
		{
			if(m_onrowexitDelegate != null)			
				return m_onrowexitDelegate(eventobj);
			else
				return false;
		}

		public void onrowenter(IHTMLEventObj eventobj)
		{
			if(m_onrowenterDelegate != null)			
			{
				m_onrowenterDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void ondatasetchanged(IHTMLEventObj eventobj)
		{
			if(m_ondatasetchangedDelegate != null)			
			{
				m_ondatasetchangedDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void ondataavailable(IHTMLEventObj eventobj)
		{
			if(m_ondataavailableDelegate != null)			
			{
				m_ondataavailableDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void ondatasetcomplete(IHTMLEventObj eventobj)
		{
			if(m_ondatasetcompleteDelegate != null)			
			{
				m_ondatasetcompleteDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onlosecapture(IHTMLEventObj eventobj)
		{
			if(m_onlosecaptureDelegate != null)			
			{
				m_onlosecaptureDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Same void forwarding. This method has no branch other than "handler present" or "handler
		/// absent".
		/// </summary>
		public void onpropertychange(IHTMLEventObj eventobj)
		{
			if(m_onpropertychangeDelegate != null)			
			{
				m_onpropertychangeDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onscroll(IHTMLEventObj eventobj)
		{
			if(m_onscrollDelegate != null)			
			{
				m_onscrollDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onfocus(IHTMLEventObj eventobj)
		{
			if(m_onfocusDelegate != null)			
			{
				m_onfocusDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onblur(IHTMLEventObj eventobj)
		{
			if(m_onblurDelegate != null)			
			{
				m_onblurDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public void onresize(IHTMLEventObj eventobj)
		{
			if(m_onresizeDelegate != null)			
			{
				m_onresizeDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// ondrag, ondragenter and ondragover are Boolean and fall back to false. ondragend and
		/// ondragleave are void.
		/// </summary>
		public Boolean ondrag(IHTMLEventObj eventobj)
		{
			if(m_ondragDelegate != null)			
				return m_ondragDelegate(eventobj);
			else
				return false;
		}

		public void ondragend(IHTMLEventObj eventobj)
		{
			if(m_ondragendDelegate != null)			
			{
				m_ondragendDelegate(eventobj);
				return;
			}
			else
			{
				return;
			}
		}

		public Boolean ondragenter(IHTMLEventObj eventobj)
		{
			if(m_ondragenterDelegate != null)			
				return m_ondragenterDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// This is the last event method. The constructor that follows is the only place here that
		/// sets all the fields together.
		/// </summary>
		public Boolean ondragover(IHTMLEventObj eventobj)
		{
			if(m_ondragoverDelegate != null)			
				return m_ondragoverDelegate(eventobj);
			else
				return false;
		}

		/// <summary>
		/// Marked internal, so only code in the same assembly can create the helper. It sets every
		/// field to a known starting value: the cookie is zero and no event has a handler.
		/// </summary>
		internal HTMLFrameSiteEvents2_SinkHelper()
		{
			// The cookie starts at zero. Nothing in the methods above reads or changes it.
			m_dwCookie 							= 	0;
			// From here on, each delegate field is set to null, which sends its event down the "no
			// handler" branch. For example, ondrop returns false and ondragleave returns at once
			// until these fields are assigned.
			m_ondragleaveDelegate 				= 	null;
			m_ondropDelegate 					= 	null;
			m_onbeforecutDelegate 				= 	null;
			m_oncutDelegate 					= 	null;
			m_onbeforecopyDelegate 				= 	null;
			m_oncopyDelegate 					= 	null;
			m_onbeforepasteDelegate 			= 	null;
			m_onpasteDelegate 					= 	null;
			m_oncontextmenuDelegate 			= 	null;
			m_onrowsdeleteDelegate 				= 	null;
			m_onrowsinsertedDelegate 			= 	null;
			m_oncellchangeDelegate 				= 	null;
			m_onreadystatechangeDelegate 		= 	null;
			m_onlayoutcompleteDelegate 			= 	null;
			m_onpageDelegate 					= 	null;
			m_onmouseenterDelegate 				= 	null;
			m_onmouseleaveDelegate 				= 	null;
			m_onactivateDelegate 				= 	null;
			m_ondeactivateDelegate 				= 	null;
			m_onbeforedeactivateDelegate 		= 	null;
			m_onbeforeactivateDelegate 			= 	null;
			m_onfocusinDelegate 				= 	null;
			m_onfocusoutDelegate 				= 	null;
			m_onmoveDelegate 					= 	null;
			m_oncontrolselectDelegate 			= 	null;
			m_onmovestartDelegate 				= 	null;
			m_onmoveendDelegate 				= 	null;
			m_onresizestartDelegate 			= 	null;
			m_onresizeendDelegate 				= 	null;
			m_onmousewheelDelegate 				= 	null;
			m_onloadDelegate 					= 	null;
			m_onhelpDelegate 					= 	null;
			m_onclickDelegate 					= 	null;
			m_ondblclickDelegate 				= 	null;
			m_onkeypressDelegate 				= 	null;
			m_onkeydownDelegate 				= 	null;
			m_onkeyupDelegate 					= 	null;
			m_onmouseoutDelegate 				= 	null;
			m_onmouseoverDelegate 				= 	null;
			m_onmousemoveDelegate 				= 	null;
			m_onmousedownDelegate 				= 	null;
			m_onmouseupDelegate 				= 	null;
			m_onselectstartDelegate 			= 	null;
			m_onfilterchangeDelegate 			= 	null;
			m_ondragstartDelegate 				= 	null;
			m_onbeforeupdateDelegate 			= 	null;
			m_onafterupdateDelegate 			= 	null;
			m_onerrorupdateDelegate 			= 	null;
			m_onrowexitDelegate 				= 	null;
			m_onrowenterDelegate 				= 	null;
			m_ondatasetchangedDelegate 			= 	null;
			m_ondataavailableDelegate 			= 	null;
			m_ondatasetcompleteDelegate 		= 	null;
			m_onlosecaptureDelegate 			= 	null;
			m_onpropertychangeDelegate 			= 	null;
			m_onscrollDelegate 					= 	null;
			m_onfocusDelegate 					= 	null;
			m_onblurDelegate 					= 	null;
			m_onresizeDelegate 					= 	null;
			m_ondragDelegate 					= 	null;
			m_ondragendDelegate 				= 	null;
			m_ondragenterDelegate 				= 	null;
			// After this line, all the delegate fields read by the methods above are null, so the
			// order of these assignments does not affect any result.
			m_ondragoverDelegate 				= 	null;
		}
	}
}
