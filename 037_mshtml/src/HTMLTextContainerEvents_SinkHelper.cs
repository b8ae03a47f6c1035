/*
 * Forwards text-container event notifications to optional delegate fields, with one field for each
 * event method. Void methods call their delegate only when it is set and otherwise do nothing.
 * Bool methods return false when no delegate is set and otherwise return whatever the delegate
 * returns. The internal constructor starts every delegate field as null and m_dwCookie as 0, so a
 * new instance ignores every event and reports false until fields are assigned. Each event method
 * reads only its own field, so the methods share no other state and need no call order.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	/// <summary>
	/// Sink helper for HTMLTextContainerEvents
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed partial class HTMLTextContainerEvents_SinkHelper : mshtml.HTMLTextContainerEvents
	{
		// public methods

		public void onselect()
		{
			// With no delegate assigned, the notification is dropped instead of raising a
			// NullReferenceException from invoking a null delegate.
			if(m_onselectDelegate != null)
				m_onselectDelegate();
		}

		public void ondragleave()
		{
			// Like every void event here, this returns nothing to the caller, so the delegate can
			// only act through its own side effects.
			if(m_ondragleaveDelegate != null)
				m_ondragleaveDelegate();
		}

		public bool ondrop()
		{
			// Because && short-circuits, the delegate runs only when the field is non-null, and an
			// empty field gives false. If several handlers are combined into the field, all of
			// them run but only the last one's return value comes back.
			return m_ondropDelegate != null && m_ondropDelegate();
		}

		public bool onbeforecut()
		{
			// This follows the same guarded pattern as ondrop. An unset field and a delegate that
			// returns false both report false, so the caller cannot tell them apart.
			return m_onbeforecutDelegate != null && m_onbeforecutDelegate();
		}

		public bool oncut()
		{
			return m_oncutDelegate != null && m_oncutDelegate();
		}

		public bool onbeforecopy()
		{
			return m_onbeforecopyDelegate != null && m_onbeforecopyDelegate();
		}

		public bool oncopy()
		{
			return m_oncopyDelegate != null && m_oncopyDelegate();
		}

		public bool onbeforepaste()
		{
			return m_onbeforepasteDelegate != null && m_onbeforepasteDelegate();
		}

		public bool onpaste()
		{
			return m_onpasteDelegate != null && m_onpasteDelegate();
		}

		public bool oncontextmenu()
		{
			return m_oncontextmenuDelegate != null && m_oncontextmenuDelegate();
		}

		public void onrowsdelete()
		{
			if(m_onrowsdeleteDelegate != null)
				m_onrowsdeleteDelegate();
		}

		public void onrowsinserted()
		{
			if(m_onrowsinsertedDelegate != null)
				m_onrowsinsertedDelegate();
		}

		public void oncellchange()
		{
			if(m_oncellchangeDelegate != null)
				m_oncellchangeDelegate();
		}

		public void onreadystatechange()
		{
			// The delegate is invoked with an empty argument list, as are all delegates in this
			// class, so no event data reaches it through this call.
			if(m_onreadystatechangeDelegate != null)
				m_onreadystatechangeDelegate();
		}

		public void onbeforeeditfocus()
		{
			if(m_onbeforeeditfocusDelegate != null)
				m_onbeforeeditfocusDelegate();
		}

		public void onlayoutcomplete()
		{
			if(m_onlayoutcompleteDelegate != null)
				m_onlayoutcompleteDelegate();
		}

		public void onpage()
		{
			if(m_onpageDelegate != null)
				m_onpageDelegate();
		}

		public bool onbeforedeactivate()
		{
			// The before-activation pair uses the bool form, whereas onactivate and ondeactivate
			// further down use the void form and report nothing.
			return m_onbeforedeactivateDelegate != null && m_onbeforedeactivateDelegate();
		}

		public bool onbeforeactivate()
		{
			return m_onbeforeactivateDelegate != null && m_onbeforeactivateDelegate();
		}

		public void onmove()
		{
			if(m_onmoveDelegate != null)
				m_onmoveDelegate();
		}

		public bool oncontrolselect()
		{
			return m_oncontrolselectDelegate != null && m_oncontrolselectDelegate();
		}

		public bool onmovestart()
		{
			// onmovestart returns a bool while onmoveend below is void, and the same split holds
			// for onresizestart and onresizeend.
			return m_onmovestartDelegate != null && m_onmovestartDelegate();
		}

		public void onmoveend()
		{
			if(m_onmoveendDelegate != null)
				m_onmoveendDelegate();
		}

		public bool onresizestart()
		{
			return m_onresizestartDelegate != null && m_onresizestartDelegate();
		}

		public void onresizeend()
		{
			if(m_onresizeendDelegate != null)
				m_onresizeendDelegate();
		}

		public void onmouseenter()
		{
			if(m_onmouseenterDelegate != null)
				m_onmouseenterDelegate();
		}

		public void onmouseleave()
		{
			if(m_onmouseleaveDelegate != null)
				m_onmouseleaveDelegate();
		}

		public bool onmousewheel()
		{
			// Mouse wheel is the only on-mouse method with a bool result; enter, leave, out, over,
			// move, down and up are all void.
			return m_onmousewheelDelegate != null && m_onmousewheelDelegate();
		}

		public void onactivate()
		{
			if(m_onactivateDelegate != null)
				m_onactivateDelegate();
		}

		public void ondeactivate()
		{
			if(m_ondeactivateDelegate != null)
				m_ondeactivateDelegate();
		}

		public void onfocusin()
		{
			if(m_onfocusinDelegate != null)
				m_onfocusinDelegate();
		}

		public void onfocusout()
		{
			if(m_onfocusoutDelegate != null)
				m_onfocusoutDelegate();
		}

		public void onchange()
		{
			if(m_onchangeDelegate != null)
				m_onchangeDelegate();
		}

		public bool onhelp()
		{
			return m_onhelpDelegate != null && m_onhelpDelegate();
		}

		public bool onclick()
		{
			// Click and double-click pass the delegate's bool back. Of the key events, only
			// onkeypress does so, while onkeydown and onkeyup are void.
			return m_onclickDelegate != null && m_onclickDelegate();
		}

		public bool ondblclick()
		{
			return m_ondblclickDelegate != null && m_ondblclickDelegate();
		}

		public bool onkeypress()
		{
			return m_onkeypressDelegate != null && m_onkeypressDelegate();
		}

		public void onkeydown()
		{
			if(m_onkeydownDelegate != null)
				m_onkeydownDelegate();
		}

		public void onkeyup()
		{
			if(m_onkeyupDelegate != null)
				m_onkeyupDelegate();
		}

		public void onmouseout()
		{
			if(m_onmouseoutDelegate != null)
				m_onmouseoutDelegate();
		}

		public void onmouseover()
		{
			if(m_onmouseoverDelegate != null)
				m_onmouseoverDelegate();
		}

		public void onmousemove()
		{
			if(m_onmousemoveDelegate != null)
				m_onmousemoveDelegate();
		}

		public void onmousedown()
		{
			if(m_onmousedownDelegate != null)
				m_onmousedownDelegate();
		}

		public void onmouseup()
		{
			if(m_onmouseupDelegate != null)
				m_onmouseupDelegate();
		}

		public bool onselectstart()
		{
			// The result is false unless an assigned delegate returns true.
			return m_onselectstartDelegate != null && m_onselectstartDelegate();
		}

		public void onfilterchange()
		{
			if(m_onfilterchangeDelegate != null)
				m_onfilterchangeDelegate();
		}

		public bool ondragstart()
		{
			return m_ondragstartDelegate != null && m_ondragstartDelegate();
		}

		public bool onbeforeupdate()
		{
			// The update methods mix forms: onbeforeupdate and onerrorupdate return the delegate's
			// bool, but onafterupdate returns nothing.
			return m_onbeforeupdateDelegate != null && m_onbeforeupdateDelegate();
		}

		public void onafterupdate()
		{
			if(m_onafterupdateDelegate != null)
				m_onafterupdateDelegate();
		}

		public bool onerrorupdate()
		{
			return m_onerrorupdateDelegate != null && m_onerrorupdateDelegate();
		}

		public bool onrowexit()
		{
			// onrowexit reports a bool, while its counterpart onrowenter below is void.
			return m_onrowexitDelegate != null && m_onrowexitDelegate();
		}

		public void onrowenter()
		{
			if(m_onrowenterDelegate != null)
				m_onrowenterDelegate();
		}

		public void ondatasetchanged()
		{
			if(m_ondatasetchangedDelegate != null)
				m_ondatasetchangedDelegate();
		}

		public void ondataavailable()
		{
			if(m_ondataavailableDelegate != null)
				m_ondataavailableDelegate();
		}

		public void ondatasetcomplete()
		{
			if(m_ondatasetcompleteDelegate != null)
				m_ondatasetcompleteDelegate();
		}

		public void onlosecapture()
		{
			if(m_onlosecaptureDelegate != null)
				m_onlosecaptureDelegate();
		}

		public void onpropertychange()
		{
			if(m_onpropertychangeDelegate != null)
				m_onpropertychangeDelegate();
		}

		public void onscroll()
		{
			if(m_onscrollDelegate != null)
				m_onscrollDelegate();
		}

		public void onfocus()
		{
			if(m_onfocusDelegate != null)
				m_onfocusDelegate();
		}

		public void onblur()
		{
			if(m_onblurDelegate != null)
				m_onblurDelegate();
		}

		public void onresize()
		{
			if(m_onresizeDelegate != null)
				m_onresizeDelegate();
		}

		public bool ondrag()
		{
			// Among the drag events, ondragstart, ondrag, ondragenter, ondragover and ondrop pass
			// a delegate's answer back. ondragend and ondragleave are void and cannot.
			return m_ondragDelegate != null && m_ondragDelegate();
		}

		public void ondragend()
		{
			if(m_ondragendDelegate != null)
				m_ondragendDelegate();
		}

		public bool ondragenter()
		{
			return m_ondragenterDelegate != null && m_ondragenterDelegate();
		}

		public bool ondragover()
		{
			// Like the others, this reads only its own field, so any event method can be called in
			// any order and any number of times.
			return m_ondragoverDelegate != null && m_ondragoverDelegate();
		}

		// internals
		internal HTMLTextContainerEvents_SinkHelper()
		{
			// None of the event methods read the cookie field, so its starting value of zero has
			// no effect on how events are dispatched.
			m_dwCookie = 0;
			// Every delegate field starts null, which the event methods treat as no handler: void
			// events do nothing and bool events return false.
			m_onselectDelegate = null;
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
			m_onchangeDelegate = null;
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
			// This is the last per-event field. Any event method added to the class needs its own
			// field cleared here as well to keep the all-null starting state.
			m_ondragoverDelegate = null;
		} 
	} // end of sink helper HTMLTextContainerEvents_SinkHelper 

} // end of namespace mshtml
