/*
 * Receives HTML script-element events through the HTMLScriptEvents2 interface and forwards each
 * one to a delegate field that callers assign on this partial class. Every event method checks its
 * own field first; with no delegate set, the event is dropped. Methods declared void simply call
 * the delegate, while methods declared bool pass the delegate's result back to whoever raised the
 * event, and report false when nothing is assigned. The internal constructor starts every delegate
 * field and the cookie field in their unset state, so handlers are attached only by later
 * assignment.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed partial class HTMLScriptEvents2_SinkHelper : HTMLScriptEvents2
	{
		/// <summary>
		/// Void events have no result to report, so a missing delegate means the event is ignored
		/// and the call returns normally without touching the argument.
		/// </summary>
		public void ondragleave(mshtml.IHTMLEventObj a)
		{
			if (m_ondragleaveDelegate != null)
			{
				m_ondragleaveDelegate(a);
			}
		}

		/// <summary>
		/// The &amp;&amp; short-circuits: when no delegate is assigned the delegate is never
		/// invoked and false is returned. With one assigned, its bool result becomes the return
		/// value, so a handler returning true yields true.
		/// </summary>
		public bool ondrop(mshtml.IHTMLEventObj a)
		{
			return (m_ondropDelegate != null) && (m_ondropDelegate(a));
		}

		/// <summary>
		/// Same pattern as ondrop; the event object is handed to the delegate unchanged and only
		/// its bool answer comes back.
		/// </summary>
		public bool onbeforecut(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforecutDelegate != null) && (m_onbeforecutDelegate(a));
		}

		public bool oncut(mshtml.IHTMLEventObj a)
		{
			return (m_oncutDelegate != null) && (m_oncutDelegate(a));
		}

		public bool onbeforecopy(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforecopyDelegate != null) && (m_onbeforecopyDelegate(a));
		}

		public bool oncopy(mshtml.IHTMLEventObj a)
		{
			return (m_oncopyDelegate != null) && (m_oncopyDelegate(a));
		}

		public bool onbeforepaste(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforepasteDelegate != null) && (m_onbeforepasteDelegate(a));
		}

		public bool onpaste(mshtml.IHTMLEventObj a)
		{
			return (m_onpasteDelegate != null) && (m_onpasteDelegate(a));
		}

		/// <summary>
		/// With no handler assigned, oncontextmenu reports false, exactly as every other bool event
		/// here does in that case.
		/// </summary>
		public bool oncontextmenu(mshtml.IHTMLEventObj a)
		{
			return (m_oncontextmenuDelegate != null) && (m_oncontextmenuDelegate(a));
		}

		/// <summary>
		/// Unlike the bool members, this one has nothing to return, so it uses an if statement
		/// rather than an &amp;&amp; expression.
		/// </summary>
		public void onrowsdelete(mshtml.IHTMLEventObj a)
		{
			if (m_onrowsdeleteDelegate != null)
			{
				m_onrowsdeleteDelegate(a);
			}
		}

		public void onrowsinserted(mshtml.IHTMLEventObj a)
		{
			if (m_onrowsinsertedDelegate != null)
			{
				m_onrowsinsertedDelegate(a);
			}
		}

		public void oncellchange(mshtml.IHTMLEventObj a)
		{
			if (m_oncellchangeDelegate != null)
			{
				m_oncellchangeDelegate(a);
			}
		}

		/// <summary>
		/// The event object passed in is the only data a handler receives; this helper adds nothing
		/// and keeps nothing from it.
		/// </summary>
		public void onreadystatechange(mshtml.IHTMLEventObj a)
		{
			if (m_onreadystatechangeDelegate != null)
			{
				m_onreadystatechangeDelegate(a);
			}
		}

		public void onlayoutcomplete(mshtml.IHTMLEventObj a)
		{
			if (m_onlayoutcompleteDelegate != null)
			{
				m_onlayoutcompleteDelegate(a);
			}
		}

		public void onpage(mshtml.IHTMLEventObj a)
		{
			if (m_onpageDelegate != null)
			{
				m_onpageDelegate(a);
			}
		}

		public void onmouseenter(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseenterDelegate != null)
			{
				m_onmouseenterDelegate(a);
			}
		}

		public void onmouseleave(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseleaveDelegate != null)
			{
				m_onmouseleaveDelegate(a);
			}
		}

		public void onactivate(mshtml.IHTMLEventObj a)
		{
			if (m_onactivateDelegate != null)
			{
				m_onactivateDelegate(a);
			}
		}

		public void ondeactivate(mshtml.IHTMLEventObj a)
		{
			if (m_ondeactivateDelegate != null)
			{
				m_ondeactivateDelegate(a);
			}
		}

		/// <summary>
		/// The before-activation pair returns the handler's answer, whereas onactivate and
		/// ondeactivate above are void and return nothing.
		/// </summary>
		public bool onbeforedeactivate(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforedeactivateDelegate != null) && (m_onbeforedeactivateDelegate(a));
		}

		public bool onbeforeactivate(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforeactivateDelegate != null) && (m_onbeforeactivateDelegate(a));
		}

		public void onfocusin(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusinDelegate != null)
			{
				m_onfocusinDelegate(a);
			}
		}

		public void onfocusout(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusoutDelegate != null)
			{
				m_onfocusoutDelegate(a);
			}
		}

		public void onmove(mshtml.IHTMLEventObj a)
		{
			if (m_onmoveDelegate != null)
			{
				m_onmoveDelegate(a);
			}
		}

		/// <summary>
		/// Returns false if no handler is set; otherwise it returns whatever the assigned delegate
		/// returns for this event object.
		/// </summary>
		public bool oncontrolselect(mshtml.IHTMLEventObj a)
		{
			return (m_oncontrolselectDelegate != null) && (m_oncontrolselectDelegate(a));
		}

		public bool onmovestart(mshtml.IHTMLEventObj a)
		{
			return (m_onmovestartDelegate != null) && (m_onmovestartDelegate(a));
		}

		public void onmoveend(mshtml.IHTMLEventObj a)
		{
			if (m_onmoveendDelegate != null)
			{
				m_onmoveendDelegate(a);
			}
		}

		/// <summary>
		/// onresizestart returns a bool, but its companion onresizeend below is void, so only the
		/// start of a resize can report a result from a handler.
		/// </summary>
		public bool onresizestart(mshtml.IHTMLEventObj a)
		{
			return (m_onresizestartDelegate != null) && (m_onresizestartDelegate(a));
		}

		public void onresizeend(mshtml.IHTMLEventObj a)
		{
			if (m_onresizeendDelegate != null)
			{
				m_onresizeendDelegate(a);
			}
		}

		/// <summary>
		/// The wheel event is one of the bool members, so a handler's true or false value is passed
		/// back to the caller.
		/// </summary>
		public bool onmousewheel(mshtml.IHTMLEventObj a)
		{
			return (m_onmousewheelDelegate != null) && (m_onmousewheelDelegate(a));
		}

		public void onerror(mshtml.IHTMLEventObj a)
		{
			if (m_onerrorDelegate != null)
			{
				m_onerrorDelegate(a);
			}
		}

		public bool onhelp(mshtml.IHTMLEventObj a)
		{
			return (m_onhelpDelegate != null) && (m_onhelpDelegate(a));
		}

		/// <summary>
		/// Trace: with m_onclickDelegate unset, onclick returns false and calls nothing; once a
		/// delegate returning true is assigned, onclick returns true.
		/// </summary>
		public bool onclick(mshtml.IHTMLEventObj a)
		{
			return (m_onclickDelegate != null) && (m_onclickDelegate(a));
		}

		public bool ondblclick(mshtml.IHTMLEventObj a)
		{
			return (m_ondblclickDelegate != null) && (m_ondblclickDelegate(a));
		}

		public bool onkeypress(mshtml.IHTMLEventObj a)
		{
			return (m_onkeypressDelegate != null) && (m_onkeypressDelegate(a));
		}

		/// <summary>
		/// Among key events only onkeypress returns a bool; onkeydown and onkeyup just invoke their
		/// delegate when one is set.
		/// </summary>
		public void onkeydown(mshtml.IHTMLEventObj a)
		{
			if (m_onkeydownDelegate != null)
			{
				m_onkeydownDelegate(a);
			}
		}

		public void onkeyup(mshtml.IHTMLEventObj a)
		{
			if (m_onkeyupDelegate != null)
			{
				m_onkeyupDelegate(a);
			}
		}

		public void onmouseout(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseoutDelegate != null)
			{
				m_onmouseoutDelegate(a);
			}
		}

		public void onmouseover(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseoverDelegate != null)
			{
				m_onmouseoverDelegate(a);
			}
		}

		public void onmousemove(mshtml.IHTMLEventObj a)
		{
			if (m_onmousemoveDelegate != null)
			{
				m_onmousemoveDelegate(a);
			}
		}

		public void onmousedown(mshtml.IHTMLEventObj a)
		{
			if (m_onmousedownDelegate != null)
			{
				m_onmousedownDelegate(a);
			}
		}

		public void onmouseup(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseupDelegate != null)
			{
				m_onmouseupDelegate(a);
			}
		}

		/// <summary>
		/// Follows the bool pattern: false without a handler, the handler's own result otherwise.
		/// </summary>
		public bool onselectstart(mshtml.IHTMLEventObj a)
		{
			return (m_onselectstartDelegate != null) && (m_onselectstartDelegate(a));
		}

		public void onfilterchange(mshtml.IHTMLEventObj a)
		{
			if (m_onfilterchangeDelegate != null)
			{
				m_onfilterchangeDelegate(a);
			}
		}

		/// <summary>
		/// ondragstart returns the handler's result, but ondragend further down is void and has no
		/// result to report.
		/// </summary>
		public bool ondragstart(mshtml.IHTMLEventObj a)
		{
			return (m_ondragstartDelegate != null) && (m_ondragstartDelegate(a));
		}

		public bool onbeforeupdate(mshtml.IHTMLEventObj a)
		{
			return (m_onbeforeupdateDelegate != null) && (m_onbeforeupdateDelegate(a));
		}

		public void onafterupdate(mshtml.IHTMLEventObj a)
		{
			if (m_onafterupdateDelegate != null)
			{
				m_onafterupdateDelegate(a);
			}
		}

		/// <summary>
		/// Data-binding events are split the same way: onbeforeupdate, onerrorupdate and onrowexit
		/// return bool, while onafterupdate and onrowenter are void.
		/// </summary>
		public bool onerrorupdate(mshtml.IHTMLEventObj a)
		{
			return (m_onerrorupdateDelegate != null) && (m_onerrorupdateDelegate(a));
		}

		public bool onrowexit(mshtml.IHTMLEventObj a)
		{
			return (m_onrowexitDelegate != null) && (m_onrowexitDelegate(a));
		}

		public void onrowenter(mshtml.IHTMLEventObj a)
		{
			if (m_onrowenterDelegate != null)
			{
				m_onrowenterDelegate(a);
			}
		}

		public void ondatasetchanged(mshtml.IHTMLEventObj a)
		{
			if (m_ondatasetchangedDelegate != null)
			{
				m_ondatasetchangedDelegate(a);
			}
		}

		public void ondataavailable(mshtml.IHTMLEventObj a)
		{
			if (m_ondataavailableDelegate != null)
			{
				m_ondataavailableDelegate(a);
			}
		}

		public void ondatasetcomplete(mshtml.IHTMLEventObj a)
		{
			if (m_ondatasetcompleteDelegate != null)
			{
				m_ondatasetcompleteDelegate(a);
			}
		}

		public void onlosecapture(mshtml.IHTMLEventObj a)
		{
			if (m_onlosecaptureDelegate != null)
			{
				m_onlosecaptureDelegate(a);
			}
		}

		public void onpropertychange(mshtml.IHTMLEventObj a)
		{
			if (m_onpropertychangeDelegate != null)
			{
				m_onpropertychangeDelegate(a);
			}
		}

		public void onscroll(mshtml.IHTMLEventObj a)
		{
			if (m_onscrollDelegate != null)
			{
				m_onscrollDelegate(a);
			}
		}

		public void onfocus(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusDelegate != null)
			{
				m_onfocusDelegate(a);
			}
		}

		public void onblur(mshtml.IHTMLEventObj a)
		{
			if (m_onblurDelegate != null)
			{
				m_onblurDelegate(a);
			}
		}

		public void onresize(mshtml.IHTMLEventObj a)
		{
			if (m_onresizeDelegate != null)
			{
				m_onresizeDelegate(a);
			}
		}

		/// <summary>
		/// ondrag, ondragenter and ondragover all return the handler's bool, or false when none is
		/// assigned.
		/// </summary>
		public bool ondrag(mshtml.IHTMLEventObj a)
		{
			return (m_ondragDelegate != null) && (m_ondragDelegate(a));
		}

		public void ondragend(mshtml.IHTMLEventObj a)
		{
			if (m_ondragendDelegate != null)
			{
				m_ondragendDelegate(a);
			}
		}

		public bool ondragenter(mshtml.IHTMLEventObj a)
		{
			return (m_ondragenterDelegate != null) && (m_ondragenterDelegate(a));
		}

		/// <summary>
		/// This is the last interface member; every event method in this class reads only its own
		/// delegate field and no shared state.
		/// </summary>
		public bool ondragover(mshtml.IHTMLEventObj a)
		{
			return (m_ondragoverDelegate != null) && (m_ondragoverDelegate(a));
		}

		/// <summary>
		/// Being internal, the helper can only be created by code in the same assembly, which then
		/// assigns the delegates it needs.
		/// </summary>
		internal HTMLScriptEvents2_SinkHelper()
		{
			// The cookie field starts at zero, its unset value.
			m_dwCookie = 0;
			// Each of the following assignments leaves a handler unset, so until a delegate is
			// stored, the matching void event does nothing and the matching bool event returns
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
			m_onerrorDelegate = null;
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
			// After this line every delegate that the event methods above read has been set to
			// null.
			m_ondragoverDelegate = null;
		}
	}
}
