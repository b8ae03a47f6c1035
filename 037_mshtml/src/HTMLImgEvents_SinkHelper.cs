/*
 * Forwards each event callback of an image element's event interface to a delegate field that has
 * been assigned for that event. Every callback checks its own field. If the field is set, the
 * delegate runs; if not, nothing happens. Void events discard nothing because no result exists,
 * while bool events return the delegate's result, or false when no delegate is set. The internal
 * constructor zeroes m_dwCookie and clears every delegate field, so the delegate fields are the
 * only per-event state the callbacks read.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	/// <summary>
	/// Use this class to handle events thrown by the HTMLImgClass class.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed partial class HTMLImgEvents_SinkHelper: HTMLImgEvents
	{
		/// <summary>
		/// Void callbacks like this one run the assigned delegate if there is one and otherwise
		/// return at once, so from the caller's side an unset handler and an empty handler look the
		/// same.
		/// </summary>
		public void onerror()
		{
			if(m_onerrorDelegate!=null) m_onerrorDelegate();
		}
		public void onabort()
		{
			if(m_onabortDelegate!=null) m_onabortDelegate();
		}
		public void ondragleave()
		{
			if(m_ondragleaveDelegate!=null) m_ondragleaveDelegate();
		}
		/// <summary>
		/// Events that return bool hand the delegate's result straight back to the caller; for
		/// example, ondrop with m_ondropDelegate set to null skips the call and reaches the
		/// fallback below.
		/// </summary>
		public bool ondrop()
		{
			if(m_ondropDelegate!=null) return m_ondropDelegate();
			// This false is what the caller gets for every bool event whose delegate is null,
			// including each bool event right after construction.
			return false;
		}
		/// <summary>
		/// onbeforecut, oncut, onbeforecopy, oncopy, onbeforepaste and onpaste follow the same bool
		/// pattern, each reading only its own field, so assigning one of them leaves the other five
		/// at their false default.
		/// </summary>
		public bool onbeforecut()
		{
			if(m_onbeforecutDelegate!=null) return m_onbeforecutDelegate();
			return false;
		}
		public bool oncut()
		{
			if(m_oncutDelegate!=null) return m_oncutDelegate();
			return false;
		}
		public bool onbeforecopy()
		{
			if(m_onbeforecopyDelegate!=null) return m_onbeforecopyDelegate();
			return false;
		}
		public bool oncopy()
		{
			if(m_oncopyDelegate!=null) return m_oncopyDelegate();
			return false;
		}
		public bool onbeforepaste()
		{
			if(m_onbeforepasteDelegate!=null) return m_onbeforepasteDelegate();
			return false;
		}
		public bool onpaste()
		{
			if(m_onpasteDelegate!=null) return m_onpasteDelegate();
			return false;
		}
		public bool oncontextmenu()
		{
			if(m_oncontextmenuDelegate!=null) return m_oncontextmenuDelegate();
			return false;
		}
		/// <summary>
		/// The row and cell notifications here are void, so a handler attached to them has no way
		/// to pass a value back through this class.
		/// </summary>
		public void onrowsdelete()
		{
			if(m_onrowsdeleteDelegate!=null) m_onrowsdeleteDelegate();
		}
		public void onrowsinserted()
		{
			if(m_onrowsinsertedDelegate!=null) m_onrowsinsertedDelegate();
		}
		public void oncellchange()
		{
			if(m_oncellchangeDelegate!=null) m_oncellchangeDelegate();
		}
		public void onreadystatechange()
		{
			if(m_onreadystatechangeDelegate!=null) m_onreadystatechangeDelegate();
		}
		public void onbeforeeditfocus()
		{
			if(m_onbeforeeditfocusDelegate!=null) m_onbeforeeditfocusDelegate();
		}
		public void onlayoutcomplete()
		{
			if(m_onlayoutcompleteDelegate!=null) m_onlayoutcompleteDelegate();
		}
		public void onpage()
		{
			if(m_onpageDelegate!=null) m_onpageDelegate();
		}
		/// <summary>
		/// The before-activate pair returns a bool while onactivate and ondeactivate further down
		/// are void; a delegate assigned to a field must match whether its callback returns a
		/// value.
		/// </summary>
		public bool onbeforedeactivate()
		{
			if(m_onbeforedeactivateDelegate!=null) return m_onbeforedeactivateDelegate();
			return false;
		}
		public bool onbeforeactivate()
		{
			if(m_onbeforeactivateDelegate!=null) return m_onbeforeactivateDelegate();
			return false;
		}
		public void onmove()
		{
			if(m_onmoveDelegate!=null) m_onmoveDelegate();
		}
		public bool oncontrolselect()
		{
			if(m_oncontrolselectDelegate!=null) return m_oncontrolselectDelegate();
			return false;
		}
		public bool onmovestart()
		{
			if(m_onmovestartDelegate!=null) return m_onmovestartDelegate();
			return false;
		}
		public void onmoveend()
		{
			if(m_onmoveendDelegate!=null) m_onmoveendDelegate();
		}
		/// <summary>
		/// onresizestart returns the delegate's bool but onresizeend is void, the same split as
		/// onmovestart and onmoveend above.
		/// </summary>
		public bool onresizestart()
		{
			if(m_onresizestartDelegate!=null) return m_onresizestartDelegate();
			return false;
		}
		public void onresizeend()
		{
			if(m_onresizeendDelegate!=null) m_onresizeendDelegate();
		}
		public void onmouseenter()
		{
			if(m_onmouseenterDelegate!=null) m_onmouseenterDelegate();
		}
		public void onmouseleave()
		{
			if(m_onmouseleaveDelegate!=null) m_onmouseleaveDelegate();
		}
		public bool onmousewheel()
		{
			if(m_onmousewheelDelegate!=null) return m_onmousewheelDelegate();
			return false;
		}
		public void onactivate()
		{
			if(m_onactivateDelegate!=null) m_onactivateDelegate();
		}
		public void ondeactivate()
		{
			if(m_ondeactivateDelegate!=null) m_ondeactivateDelegate();
		}
		public void onfocusin()
		{
			if(m_onfocusinDelegate!=null) m_onfocusinDelegate();
		}
		public void onfocusout()
		{
			if(m_onfocusoutDelegate!=null) m_onfocusoutDelegate();
		}
		/// <summary>
		/// onload is void, so code that sets m_onloadDelegate is notified of the load but cannot
		/// send a result back through this callback.
		/// </summary>
		public void onload()
		{
			if(m_onloadDelegate!=null) m_onloadDelegate();
		}
		public bool onhelp()
		{
			if(m_onhelpDelegate!=null) return m_onhelpDelegate();
			return false;
		}
		/// <summary>
		/// onclick, ondblclick and onkeypress pass back the delegate's bool, whereas onkeydown and
		/// onkeyup below are void, so among the key events only keypress returns the handler's
		/// result.
		/// </summary>
		public bool onclick()
		{
			if(m_onclickDelegate!=null) return m_onclickDelegate();
			return false;
		}
		public bool ondblclick()
		{
			if(m_ondblclickDelegate!=null) return m_ondblclickDelegate();
			return false;
		}
		public bool onkeypress()
		{
			if(m_onkeypressDelegate!=null) return m_onkeypressDelegate();
			return false;
		}
		public void onkeydown()
		{
			if(m_onkeydownDelegate!=null) m_onkeydownDelegate();
		}
		public void onkeyup()
		{
			if(m_onkeyupDelegate!=null) m_onkeyupDelegate();
		}
		/// <summary>
		/// The mouse-movement and button events from here to onmouseup are all void; among the
		/// mouse events only onmousewheel, earlier in the class, returns a value.
		/// </summary>
		public void onmouseout()
		{
			if(m_onmouseoutDelegate!=null) m_onmouseoutDelegate();
		}
		public void onmouseover()
		{
			if(m_onmouseoverDelegate!=null) m_onmouseoverDelegate();
		}
		public void onmousemove()
		{
			if(m_onmousemoveDelegate!=null) m_onmousemoveDelegate();
		}
		public void onmousedown()
		{
			if(m_onmousedownDelegate!=null) m_onmousedownDelegate();
		}
		public void onmouseup()
		{
			if(m_onmouseupDelegate!=null) m_onmouseupDelegate();
		}
		public bool onselectstart()
		{
			if(m_onselectstartDelegate!=null) return m_onselectstartDelegate();
			return false;
		}
		public void onfilterchange()
		{
			if(m_onfilterchangeDelegate!=null) m_onfilterchangeDelegate();
		}
		public bool ondragstart()
		{
			if(m_ondragstartDelegate!=null) return m_ondragstartDelegate();
			return false;
		}
		public bool onbeforeupdate()
		{
			if(m_onbeforeupdateDelegate!=null) return m_onbeforeupdateDelegate();
			return false;
		}
		public void onafterupdate()
		{
			if(m_onafterupdateDelegate!=null) m_onafterupdateDelegate();
		}
		/// <summary>
		/// Among the data-update events, onbeforeupdate, onerrorupdate and onrowexit return a bool,
		/// and onafterupdate, onrowenter and the dataset events are void.
		/// </summary>
		public bool onerrorupdate()
		{
			if(m_onerrorupdateDelegate!=null) return m_onerrorupdateDelegate();
			return false;
		}
		public bool onrowexit()
		{
			if(m_onrowexitDelegate!=null) return m_onrowexitDelegate();
			return false;
		}
		public void onrowenter()
		{
			if(m_onrowenterDelegate!=null) m_onrowenterDelegate();
		}
		public void ondatasetchanged()
		{
			if(m_ondatasetchangedDelegate!=null) m_ondatasetchangedDelegate();
		}
		public void ondataavailable()
		{
			if(m_ondataavailableDelegate!=null) m_ondataavailableDelegate();
		}
		public void ondatasetcomplete()
		{
			if(m_ondatasetcompleteDelegate!=null) m_ondatasetcompleteDelegate();
		}
		public void onlosecapture()
		{
			if(m_onlosecaptureDelegate!=null) m_onlosecaptureDelegate();
		}
		public void onpropertychange()
		{
			if(m_onpropertychangeDelegate!=null) m_onpropertychangeDelegate();
		}
		public void onscroll()
		{
			if(m_onscrollDelegate!=null) m_onscrollDelegate();
		}
		public void onfocus()
		{
			if(m_onfocusDelegate!=null) m_onfocusDelegate();
		}
		public void onblur()
		{
			if(m_onblurDelegate!=null) m_onblurDelegate();
		}
		public void onresize()
		{
			if(m_onresizeDelegate!=null) m_onresizeDelegate();
		}
		/// <summary>
		/// ondrag, ondragenter and ondragover return a bool and ondragend is void; together with
		/// ondragstart, ondrop and ondragleave earlier, the drag events split the same way between
		/// value-returning and void callbacks.
		/// </summary>
		public bool ondrag()
		{
			if(m_ondragDelegate!=null) return m_ondragDelegate();
			return false;
		}
		public void ondragend()
		{
			if(m_ondragendDelegate!=null) m_ondragendDelegate();
		}
		public bool ondragenter()
		{
			if(m_ondragenterDelegate!=null) return m_ondragenterDelegate();
			return false;
		}
		public bool ondragover()
		{
			if(m_ondragoverDelegate!=null) return m_ondragoverDelegate();
			return false;
		}

		/// <summary>
		/// The constructor is internal, so only code in the same assembly can create instances. It
		/// sets m_dwCookie to zero and sets every delegate field to null, which leaves each
		/// callback in its do-nothing or return-false state until a caller assigns a delegate.
		/// </summary>
		internal HTMLImgEvents_SinkHelper() {m_dwCookie=0;
			m_onerrorDelegate=null;
			m_onabortDelegate=null;
			m_ondragleaveDelegate=null;
			m_ondropDelegate=null;
			m_onbeforecutDelegate=null;
			m_oncutDelegate=null;
			m_onbeforecopyDelegate=null;
			m_oncopyDelegate=null;
			m_onbeforepasteDelegate=null;
			m_onpasteDelegate=null;
			m_oncontextmenuDelegate=null;
			m_onrowsdeleteDelegate=null;
			m_onrowsinsertedDelegate=null;
			m_oncellchangeDelegate=null;
			m_onreadystatechangeDelegate=null;
			m_onbeforeeditfocusDelegate=null;
			m_onlayoutcompleteDelegate=null;
			m_onpageDelegate=null;
			m_onbeforedeactivateDelegate=null;
			m_onbeforeactivateDelegate=null;
			m_onmoveDelegate=null;
			m_oncontrolselectDelegate=null;
			m_onmovestartDelegate=null;
			m_onmoveendDelegate=null;
			m_onresizestartDelegate=null;
			m_onresizeendDelegate=null;
			m_onmouseenterDelegate=null;
			m_onmouseleaveDelegate=null;
			m_onmousewheelDelegate=null;
			m_onactivateDelegate=null;
			m_ondeactivateDelegate=null;
			m_onfocusinDelegate=null;
			m_onfocusoutDelegate=null;
			m_onloadDelegate=null;
			m_onhelpDelegate=null;
			m_onclickDelegate=null;
			m_ondblclickDelegate=null;
			m_onkeypressDelegate=null;
			m_onkeydownDelegate=null;
			m_onkeyupDelegate=null;
			m_onmouseoutDelegate=null;
			m_onmouseoverDelegate=null;
			m_onmousemoveDelegate=null;
			m_onmousedownDelegate=null;
			m_onmouseupDelegate=null;
			m_onselectstartDelegate=null;
			m_onfilterchangeDelegate=null;
			m_ondragstartDelegate=null;
			m_onbeforeupdateDelegate=null;
			m_onafterupdateDelegate=null;
			m_onerrorupdateDelegate=null;
			m_onrowexitDelegate=null;
			m_onrowenterDelegate=null;
			m_ondatasetchangedDelegate=null;
			m_ondataavailableDelegate=null;
			m_ondatasetcompleteDelegate=null;
			m_onlosecaptureDelegate=null;
			m_onpropertychangeDelegate=null;
			m_onscrollDelegate=null;
			m_onfocusDelegate=null;
			m_onblurDelegate=null;
			m_onresizeDelegate=null;
			m_ondragDelegate=null;
			m_ondragendDelegate=null;
			m_ondragenterDelegate=null;
			m_ondragoverDelegate=null;
		}
	}
}
