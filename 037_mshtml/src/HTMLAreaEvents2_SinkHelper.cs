/*
 * Receives HTML area element events through the HTMLAreaEvents2 interface and passes each one to a
 * .NET delegate stored in a field named after that event. Every event method checks its own
 * delegate field and invokes it with the event object only when the field is non-null. Methods
 * declared as bool return the delegate's result, or false when no delegate is set. The internal
 * constructor sets every delegate field to null and the cookie field to 0, so until a delegate is
 * assigned each event is accepted and ignored. The class interface is suppressed and the type is
 * hidden in the type library.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	#pragma warning disable 1591

	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed partial class HTMLAreaEvents2_SinkHelper : HTMLAreaEvents2
	{
		/// <summary>
		/// The void pattern used by every void event here: when the field is null the call simply
		/// returns, and when it is set the event object is passed on unchanged. Any exception the
		/// handler throws is not caught here and passes back out to the caller.
		/// </summary>
		public void ondragleave(mshtml.IHTMLEventObj a)
		{
			if (m_ondragleaveDelegate != null)
				m_ondragleaveDelegate(a);
		}

		/// <summary>
		/// The bool pattern used by every bool event here: with no handler the caller receives
		/// false, and with a handler its result is returned as is. A handler returning true makes
		/// ondrop return true.
		/// </summary>
		public bool ondrop(mshtml.IHTMLEventObj a)
		{
			return (m_ondropDelegate != null) ? m_ondropDelegate(a) : false;
		}

		/// <summary>
		/// The field is read twice, once for the null test and once for the call, so clearing it in
		/// between would make the call fail.
		/// </summary>
		public bool onbeforecut(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforecutDelegate != null) ? m_onbeforecutDelegate(a) : false;
		}

		public bool oncut(mshtml.IHTMLEventObj a)
		{
			return (m_oncutDelegate != null) ? m_oncutDelegate(a) : false;
		}

		public bool onbeforecopy(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforecopyDelegate != null) ? m_onbeforecopyDelegate(a) : false;
		}

		public bool oncopy(mshtml.IHTMLEventObj a)
		{
			return (m_oncopyDelegate != null) ? m_oncopyDelegate(a) : false;
		}

		public bool onbeforepaste(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforepasteDelegate != null) ? m_onbeforepasteDelegate(a) : false;
		}

		public bool onpaste(mshtml.IHTMLEventObj a)
		{
			return (m_onpasteDelegate != null) ? m_onpasteDelegate(a) : false;
		}

		/// <summary>
		/// If several handlers have been combined into m_oncontextmenuDelegate, C# runs them all in
		/// order and only the last handler's return value reaches the caller.
		/// </summary>
		public bool oncontextmenu(mshtml.IHTMLEventObj a)
		{
			return (m_oncontextmenuDelegate != null) ? m_oncontextmenuDelegate(a) : false;
		}

		/// <summary>
		/// A void event has no result to report, so even with a handler attached nothing of the
		/// handler's outcome goes back to the caller.
		/// </summary>
		public void onrowsdelete(mshtml.IHTMLEventObj a)
		{
			if (m_onrowsdeleteDelegate != null)
				m_onrowsdeleteDelegate(a);
		}

		public void onrowsinserted(mshtml.IHTMLEventObj a)
		{
			if (m_onrowsinsertedDelegate != null)
				m_onrowsinsertedDelegate(a);
		}

		public void oncellchange(mshtml.IHTMLEventObj a)
		{
			if (m_oncellchangeDelegate != null)
				m_oncellchangeDelegate(a);
		}

		public void onreadystatechange(mshtml.IHTMLEventObj a)
		{
			if (m_onreadystatechangeDelegate != null)
				m_onreadystatechangeDelegate(a);
		}

		public void onlayoutcomplete(mshtml.IHTMLEventObj a)
		{
			if (m_onlayoutcompleteDelegate != null)
				m_onlayoutcompleteDelegate(a);
		}

		public void onpage(mshtml.IHTMLEventObj a)
		{
			if (m_onpageDelegate != null)
				m_onpageDelegate(a);
		}

		public void onmouseenter(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseenterDelegate != null)
				m_onmouseenterDelegate(a);
		}

		public void onmouseleave(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseleaveDelegate != null)
				m_onmouseleaveDelegate(a);
		}

		public void onactivate(mshtml.IHTMLEventObj a)
		{
			if (m_onactivateDelegate != null)
				m_onactivateDelegate(a);
		}

		public void ondeactivate(mshtml.IHTMLEventObj a)
		{
			if (m_ondeactivateDelegate != null)
				m_ondeactivateDelegate(a);
		}

		/// <summary>
		/// This is one of the bool "before" events, alongside onbeforeactivate, onbeforecut,
		/// onbeforecopy and onbeforepaste; like the rest, it yields false when unhandled.
		/// </summary>
		public bool onbeforedeactivate(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforedeactivateDelegate != null) ? m_onbeforedeactivateDelegate(a) : false;
		}

		public bool onbeforeactivate(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforeactivateDelegate != null) ? m_onbeforeactivateDelegate(a) : false;
		}

		public void onfocusin(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusinDelegate != null)
				m_onfocusinDelegate(a);
		}

		public void onfocusout(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusoutDelegate != null)
				m_onfocusoutDelegate(a);
		}

		public void onmove(mshtml.IHTMLEventObj a)
		{
			if (m_onmoveDelegate != null)
				m_onmoveDelegate(a);
		}

		/// <summary>
		/// For oncontrolselect the false returned with no handler is a fixed value, not something
		/// the event object supplies.
		/// </summary>
		public bool oncontrolselect(mshtml.IHTMLEventObj a)
		{
			return (m_oncontrolselectDelegate != null) ? m_oncontrolselectDelegate(a) : false;
		}

		public bool onmovestart(mshtml.IHTMLEventObj a)
		{
			return (m_onmovestartDelegate != null) ? m_onmovestartDelegate(a) : false;
		}

		public void onmoveend(mshtml.IHTMLEventObj a)
		{
			if (m_onmoveendDelegate != null)
				m_onmoveendDelegate(a);
		}

		public bool onresizestart(mshtml.IHTMLEventObj a)
		{
			return (m_onresizestartDelegate != null) ? m_onresizestartDelegate(a) : false;
		}

		public void onresizeend(mshtml.IHTMLEventObj a)
		{
			if (m_onresizeendDelegate != null)
				m_onresizeendDelegate(a);
		}

		/// <summary>
		/// Worked case: with m_onmousewheelDelegate null the result is false; after a handler that
		/// returns true is assigned, the same call returns true.
		/// </summary>
		public bool onmousewheel(mshtml.IHTMLEventObj a)
		{
			return (m_onmousewheelDelegate != null) ? m_onmousewheelDelegate(a) : false;
		}

		public bool onhelp(mshtml.IHTMLEventObj a)
		{
			return (m_onhelpDelegate != null) ? m_onhelpDelegate(a) : false;
		}

		/// <summary>
		/// The event object reaches the handler untouched, so any reading or change of event state
		/// happens in the handler.
		/// </summary>
		public bool onclick(mshtml.IHTMLEventObj a)
		{
			return (m_onclickDelegate != null) ? m_onclickDelegate(a) : false;
		}

		public bool ondblclick(mshtml.IHTMLEventObj a)
		{
			return (m_ondblclickDelegate != null) ? m_ondblclickDelegate(a) : false;
		}

		public bool onkeypress(mshtml.IHTMLEventObj a)
		{
			return (m_onkeypressDelegate != null) ? m_onkeypressDelegate(a) : false;
		}

		/// <summary>
		/// onkeydown and onkeyup are void while onkeypress is bool, so only a key-press handler can
		/// hand a value back.
		/// </summary>
		public void onkeydown(mshtml.IHTMLEventObj a)
		{
			if (m_onkeydownDelegate != null)
				m_onkeydownDelegate(a);
		}

		public void onkeyup(mshtml.IHTMLEventObj a)
		{
			if (m_onkeyupDelegate != null)
				m_onkeyupDelegate(a);
		}

		public void onmouseout(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseoutDelegate != null)
				m_onmouseoutDelegate(a);
		}

		public void onmouseover(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseoverDelegate != null)
				m_onmouseoverDelegate(a);
		}

		public void onmousemove(mshtml.IHTMLEventObj a)
		{
			if (m_onmousemoveDelegate != null)
				m_onmousemoveDelegate(a);
		}

		public void onmousedown(mshtml.IHTMLEventObj a)
		{
			if (m_onmousedownDelegate != null)
				m_onmousedownDelegate(a);
		}

		public void onmouseup(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseupDelegate != null)
				m_onmouseupDelegate(a);
		}

		/// <summary>
		/// A handler is needed here for onselectstart to ever return anything but false.
		/// </summary>
		public bool onselectstart(mshtml.IHTMLEventObj a)
		{
			return (m_onselectstartDelegate != null) ? m_onselectstartDelegate(a) : false;
		}

		public void onfilterchange(mshtml.IHTMLEventObj a)
		{
			if (m_onfilterchangeDelegate != null)
				m_onfilterchangeDelegate(a);
		}

		public bool ondragstart(mshtml.IHTMLEventObj a)
		{
			return (m_ondragstartDelegate != null) ? m_ondragstartDelegate(a) : false;
		}

		public bool onbeforeupdate(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforeupdateDelegate != null) ? m_onbeforeupdateDelegate(a) : false;
		}

		public void onafterupdate(mshtml.IHTMLEventObj a)
		{
			if (m_onafterupdateDelegate != null)
				m_onafterupdateDelegate(a);
		}

		/// <summary>
		/// onerrorupdate returns a value while onafterupdate does not, so only a handler attached
		/// here can answer the caller.
		/// </summary>
		public bool onerrorupdate(mshtml.IHTMLEventObj a)
		{
			return (m_onerrorupdateDelegate != null) ? m_onerrorupdateDelegate(a) : false;
		}

		public bool onrowexit(mshtml.IHTMLEventObj a)
		{
			return (m_onrowexitDelegate != null) ? m_onrowexitDelegate(a) : false;
		}

		public void onrowenter(mshtml.IHTMLEventObj a)
		{
			if (m_onrowenterDelegate != null)
				m_onrowenterDelegate(a);
		}

		public void ondatasetchanged(mshtml.IHTMLEventObj a)
		{
			if (m_ondatasetchangedDelegate != null)
				m_ondatasetchangedDelegate(a);
		}

		public void ondataavailable(mshtml.IHTMLEventObj a)
		{
			if (m_ondataavailableDelegate != null)
				m_ondataavailableDelegate(a);
		}

		public void ondatasetcomplete(mshtml.IHTMLEventObj a)
		{
			if (m_ondatasetcompleteDelegate != null)
				m_ondatasetcompleteDelegate(a);
		}

		public void onlosecapture(mshtml.IHTMLEventObj a)
		{
			if (m_onlosecaptureDelegate != null)
				m_onlosecaptureDelegate(a);
		}

		public void onpropertychange(mshtml.IHTMLEventObj a)
		{
			if (m_onpropertychangeDelegate != null)
				m_onpropertychangeDelegate(a);
		}

		public void onscroll(mshtml.IHTMLEventObj a)
		{
			if (m_onscrollDelegate != null)
				m_onscrollDelegate(a);
		}

		public void onfocus(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusDelegate != null)
				m_onfocusDelegate(a);
		}

		public void onblur(mshtml.IHTMLEventObj a)
		{
			if (m_onblurDelegate != null)
				m_onblurDelegate(a);
		}

		public void onresize(mshtml.IHTMLEventObj a)
		{
			if (m_onresizeDelegate != null)
				m_onresizeDelegate(a);
		}

		/// <summary>
		/// ondrag, ondragenter, ondragover and ondragstart return bool, while ondragend and
		/// ondragleave are void.
		/// </summary>
		public bool ondrag(mshtml.IHTMLEventObj a)
		{
			return (m_ondragDelegate != null) ? m_ondragDelegate(a) : false;
		}

		public void ondragend(mshtml.IHTMLEventObj a)
		{
			if (m_ondragendDelegate != null)
				m_ondragendDelegate(a);
		}

		public bool ondragenter(mshtml.IHTMLEventObj a)
		{
			return (m_ondragenterDelegate != null) ? m_ondragenterDelegate(a) : false;
		}

		public bool ondragover(mshtml.IHTMLEventObj a)
		{
			return (m_ondragoverDelegate != null) ? m_ondragoverDelegate(a) : false;
		}

		/// <summary>
		/// Because the constructor is internal, only code in this assembly can create the helper.
		/// </summary>
		internal HTMLAreaEvents2_SinkHelper()
		{
			// The cookie starts at 0 and the constructor gives it no other value.
			m_dwCookie = 0;
			// Nulling every delegate field sets the shared starting state that every event method
			// relies on: each null check fails, so void events do nothing and bool events return
			// false.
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
			// Assigning a delegate to a field after construction is what turns on dispatch for
			// that one event; the other events stay inert.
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
			// Each event has its own field, so setting or clearing one handler never affects
			// another event.
			m_ondragoverDelegate = null;
		}
	}
}
