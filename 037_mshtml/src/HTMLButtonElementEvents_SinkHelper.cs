/*
 * Implements the HTMLButtonElementEvents interface by forwarding each event call to a delegate
 * field held on the instance. A null field means nothing is attached. Methods come in two forms.
 * Void events invoke their delegate only when it is set. Bool events return the delegate's result,
 * or false when no delegate is set. The internal constructor zeroes the cookie and clears every
 * delegate, so a new instance forwards nothing until its fields are assigned.
 * ClassInterfaceType.None keeps COM from generating a class interface, so callers reach the object
 * only through the event interface, and FHidden marks the type as hidden in the type library.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	#region Event Interface

	#region HTMLButtonElementEvents

	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed partial class HTMLButtonElementEvents_SinkHelper : HTMLButtonElementEvents
	{
		/// <summary>
		/// Void form: the null check turns an event with no attached delegate into a no-op instead
		/// of a NullReferenceException, and the event has no result to pass back.
		/// </summary>
		public void ondragleave()
		{
			if (m_ondragleaveDelegate != null)
				m_ondragleaveDelegate();
		}

		/// <summary>
		/// Bool form: when the field is null the caller receives false. For example, with no drop
		/// delegate assigned ondrop returns false, and with a delegate returning true it returns
		/// true.
		/// </summary>
		public bool ondrop()
		{
			return m_ondropDelegate == null ? false : m_ondropDelegate();
		}

		/// <summary>
		/// onbeforecut through onpaste share the bool form, so a clipboard event with no delegate
		/// attached always answers false.
		/// </summary>
		public bool onbeforecut()
		{
			return m_onbeforecutDelegate == null ? false : m_onbeforecutDelegate();
		}

		public bool oncut()
		{
			return m_oncutDelegate == null ? false : m_oncutDelegate();
		}

		public bool onbeforecopy()
		{
			return m_onbeforecopyDelegate == null ? false : m_onbeforecopyDelegate();
		}

		public bool oncopy()
		{
			return m_oncopyDelegate == null ? false : m_oncopyDelegate();
		}

		public bool onbeforepaste()
		{
			return m_onbeforepasteDelegate == null ? false : m_onbeforepasteDelegate();
		}

		public bool onpaste()
		{
			return m_onpasteDelegate == null ? false : m_onpasteDelegate();
		}

		public bool oncontextmenu()
		{
			return m_oncontextmenuDelegate == null ? false : m_oncontextmenuDelegate();
		}

		/// <summary>
		/// Row, cell, ready-state, edit-focus, layout and page notifications use the void form, so
		/// an attached delegate cannot hand a value back for them.
		/// </summary>
		public void onrowsdelete()
		{
			if (m_onrowsdeleteDelegate != null)
				m_onrowsdeleteDelegate();
		}

		public void onrowsinserted()
		{
			if (m_onrowsinsertedDelegate != null)
				m_onrowsinsertedDelegate();
		}

		public void oncellchange()
		{
			if (m_oncellchangeDelegate != null)
				m_oncellchangeDelegate();
		}

		public void onreadystatechange()
		{
			if (m_onreadystatechangeDelegate != null)
				m_onreadystatechangeDelegate();
		}

		public void onbeforeeditfocus()
		{
			if (m_onbeforeeditfocusDelegate != null)
				m_onbeforeeditfocusDelegate();
		}

		public void onlayoutcomplete()
		{
			if (m_onlayoutcompleteDelegate != null)
				m_onlayoutcompleteDelegate();
		}

		public void onpage()
		{
			if (m_onpageDelegate != null)
				m_onpageDelegate();
		}

		/// <summary>
		/// The before-activate and before-deactivate pair use the bool form, so each attached
		/// delegate decides the value returned to the caller, and a missing one yields false.
		/// </summary>
		public bool onbeforedeactivate()
		{
			return m_onbeforedeactivateDelegate == null ? false : m_onbeforedeactivateDelegate();
		}

		public bool onbeforeactivate()
		{
			return m_onbeforeactivateDelegate == null ? false : m_onbeforeactivateDelegate();
		}

		/// <summary>
		/// onmove is void, while onmovestart below is bool and onmoveend is void again. Each
		/// method's shape follows the interface signature, and each delegate type must match it.
		/// </summary>
		public void onmove()
		{
			if (m_onmoveDelegate != null)
				m_onmoveDelegate();
		}

		public bool oncontrolselect()
		{
			return m_oncontrolselectDelegate == null ? false : m_oncontrolselectDelegate();
		}

		public bool onmovestart()
		{
			return m_onmovestartDelegate == null ? false : m_onmovestartDelegate();
		}

		public void onmoveend()
		{
			if (m_onmoveendDelegate != null)
				m_onmoveendDelegate();
		}

		public bool onresizestart()
		{
			return m_onresizestartDelegate == null ? false : m_onresizestartDelegate();
		}

		public void onresizeend()
		{
			if (m_onresizeendDelegate != null)
				m_onresizeendDelegate();
		}

		public void onmouseenter()
		{
			if (m_onmouseenterDelegate != null)
				m_onmouseenterDelegate();
		}

		public void onmouseleave()
		{
			if (m_onmouseleaveDelegate != null)
				m_onmouseleaveDelegate();
		}

		/// <summary>
		/// onmousewheel is the only wheel event here, and it uses the bool form. The neighbouring
		/// mouse enter and leave events use the void form.
		/// </summary>
		public bool onmousewheel()
		{
			return m_onmousewheelDelegate == null ? false : m_onmousewheelDelegate();
		}

		public void onactivate()
		{
			if (m_onactivateDelegate != null)
				m_onactivateDelegate();
		}

		public void ondeactivate()
		{
			if (m_ondeactivateDelegate != null)
				m_ondeactivateDelegate();
		}

		public void onfocusin()
		{
			if (m_onfocusinDelegate != null)
				m_onfocusinDelegate();
		}

		public void onfocusout()
		{
			if (m_onfocusoutDelegate != null)
				m_onfocusoutDelegate();
		}

		public bool onhelp()
		{
			return m_onhelpDelegate == null ? false : m_onhelpDelegate();
		}

		/// <summary>
		/// If m_onclickDelegate holds several combined handlers, all of them run, but under C#
		/// delegate rules only the last handler's return value comes back from this call.
		/// </summary>
		public bool onclick()
		{
			return m_onclickDelegate == null ? false : m_onclickDelegate();
		}

		public bool ondblclick()
		{
			return m_ondblclickDelegate == null ? false : m_ondblclickDelegate();
		}

		public bool onkeypress()
		{
			return m_onkeypressDelegate == null ? false : m_onkeypressDelegate();
		}

		/// <summary>
		/// onkeydown and onkeyup are void, unlike onkeypress just above, so handlers for key down
		/// and up have no way to return a value to the caller.
		/// </summary>
		public void onkeydown()
		{
			if (m_onkeydownDelegate != null)
				m_onkeydownDelegate();
		}

		public void onkeyup()
		{
			if (m_onkeyupDelegate != null)
				m_onkeyupDelegate();
		}

		public void onmouseout()
		{
			if (m_onmouseoutDelegate != null)
				m_onmouseoutDelegate();
		}

		public void onmouseover()
		{
			if (m_onmouseoverDelegate != null)
				m_onmouseoverDelegate();
		}

		public void onmousemove()
		{
			if (m_onmousemoveDelegate != null)
				m_onmousemoveDelegate();
		}

		public void onmousedown()
		{
			if (m_onmousedownDelegate != null)
				m_onmousedownDelegate();
		}

		public void onmouseup()
		{
			if (m_onmouseupDelegate != null)
				m_onmouseupDelegate();
		}

		/// <summary>
		/// onselectstart uses the bool form. With no delegate attached it returns false, the same
		/// as every other bool event in this class.
		/// </summary>
		public bool onselectstart()
		{
			return m_onselectstartDelegate == null ? false : m_onselectstartDelegate();
		}

		public void onfilterchange()
		{
			if (m_onfilterchangeDelegate != null)
				m_onfilterchangeDelegate();
		}

		public bool ondragstart()
		{
			return m_ondragstartDelegate == null ? false : m_ondragstartDelegate();
		}

		/// <summary>
		/// onbeforeupdate and onerrorupdate return the delegate's result. onafterupdate, between
		/// them, is void.
		/// </summary>
		public bool onbeforeupdate()
		{
			return m_onbeforeupdateDelegate == null ? false : m_onbeforeupdateDelegate();
		}

		public void onafterupdate()
		{
			if (m_onafterupdateDelegate != null)
				m_onafterupdateDelegate();
		}

		public bool onerrorupdate()
		{
			return m_onerrorupdateDelegate == null ? false : m_onerrorupdateDelegate();
		}

		public bool onrowexit()
		{
			return m_onrowexitDelegate == null ? false : m_onrowexitDelegate();
		}

		public void onrowenter()
		{
			if (m_onrowenterDelegate != null)
				m_onrowenterDelegate();
		}

		/// <summary>
		/// The three data set notifications all use the void form. Each invokes its delegate only
		/// when one is attached.
		/// </summary>
		public void ondatasetchanged()
		{
			if (m_ondatasetchangedDelegate != null)
				m_ondatasetchangedDelegate();
		}

		public void ondataavailable()
		{
			if (m_ondataavailableDelegate != null)
				m_ondataavailableDelegate();
		}

		public void ondatasetcomplete()
		{
			if (m_ondatasetcompleteDelegate != null)
				m_ondatasetcompleteDelegate();
		}

		public void onlosecapture()
		{
			if (m_onlosecaptureDelegate != null)
				m_onlosecaptureDelegate();
		}

		public void onpropertychange()
		{
			if (m_onpropertychangeDelegate != null)
				m_onpropertychangeDelegate();
		}

		public void onscroll()
		{
			if (m_onscrollDelegate != null)
				m_onscrollDelegate();
		}

		public void onfocus()
		{
			if (m_onfocusDelegate != null)
				m_onfocusDelegate();
		}

		public void onblur()
		{
			if (m_onblurDelegate != null)
				m_onblurDelegate();
		}

		public void onresize()
		{
			if (m_onresizeDelegate != null)
				m_onresizeDelegate();
		}

		/// <summary>
		/// ondrag, ondragenter and ondragover return the delegate's result, while ondragend is
		/// void. Attaching a handler means supplying a delegate whose return type matches that
		/// form.
		/// </summary>
		public bool ondrag()
		{
			return m_ondragDelegate == null ? false : m_ondragDelegate();
		}

		public void ondragend()
		{
			if (m_ondragendDelegate != null)
				m_ondragendDelegate();
		}

		public bool ondragenter()
		{
			return m_ondragenterDelegate == null ? false : m_ondragenterDelegate();
		}

		public bool ondragover()
		{
			return m_ondragoverDelegate == null ? false : m_ondragoverDelegate();
		}

		#region Added manually

		// constructor:
		internal HTMLButtonElementEvents_SinkHelper()
		{
			// The cookie starts at zero and the constructor is internal, so instances are created
			// only from within this assembly.
			this.m_dwCookie = 0;
			// Clearing every delegate puts each event method on its no-handler path: void events
			// do nothing and bool events return false.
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
			// Reference-type fields already default to null in C#, so these assignments match the
			// default state. Adding an event means a new field, a forwarding method above and, to
			// keep the pattern, a clearing line here.
			this.m_ondragoverDelegate = null;
		}

		#endregion
	}

	#endregion
	#endregion
}
