/*
 * Relays each event declared by the HTMLInputImageEvents interface to a delegate field of matching
 * name, so callers can handle single events without implementing the whole interface. Each handler
 * first checks its delegate. Void handlers do nothing when it is unset. Bool handlers return false
 * without calling anything when it is unset, and otherwise pass the delegate's result back to the
 * event source. The internal constructor starts the cookie at zero and every delegate at null, so
 * a new instance answers each event as unhandled until its fields are assigned.
 * ClassInterfaceType.None means COM sees the class only through the interfaces it implements, and
 * FHidden keeps the type out of type-library browsing.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace mshtml
{
	[global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden), global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
	public sealed partial class HTMLInputImageEvents_SinkHelper : global::mshtml.HTMLInputImageEvents
	{
		/// <summary>
		/// Every void handler below follows this shape. It invokes the matching delegate when one
		/// is set and otherwise drops the event. Nothing is returned, so the event source gets no
		/// answer either way.
		/// </summary>
		public void onabort()
		{
			if (m_onabortDelegate != null)
			{
				m_onabortDelegate();
			}
		}

		public void onactivate()
		{
			if (m_onactivateDelegate != null)
			{
				m_onactivateDelegate();
			}
		}

		public void onafterupdate()
		{
			if (m_onafterupdateDelegate != null)
			{
				m_onafterupdateDelegate();
			}
		}

		/// <summary>
		/// Every bool handler follows this shape. The &amp;&amp; short-circuits, so an unset
		/// delegate yields false and is never invoked. A set delegate's own return value is passed
		/// back unchanged.
		/// </summary>
		public bool onbeforeactivate()
		{
			return m_onbeforeactivateDelegate != null && m_onbeforeactivateDelegate();
		}

		/// <summary>
		/// The before-clipboard handlers (copy, cut, paste) and the clipboard actions themselves
		/// all return bool, so each can send an answer back. With no delegate that answer is false.
		/// </summary>
		public bool onbeforecopy()
		{
			return m_onbeforecopyDelegate != null && m_onbeforecopyDelegate();
		}

		public bool onbeforecut()
		{
			return m_onbeforecutDelegate != null && m_onbeforecutDelegate();
		}

		public bool onbeforedeactivate()
		{
			return m_onbeforedeactivateDelegate != null && m_onbeforedeactivateDelegate();
		}

		public void onbeforeeditfocus()
		{
			if (m_onbeforeeditfocusDelegate != null)
			{
				m_onbeforeeditfocusDelegate();
			}
		}

		public bool onbeforepaste()
		{
			return m_onbeforepasteDelegate != null && m_onbeforepasteDelegate();
		}

		public bool onbeforeupdate()
		{
			return m_onbeforeupdateDelegate != null && m_onbeforeupdateDelegate();
		}

		public void onblur()
		{
			if (m_onblurDelegate != null)
			{
				m_onblurDelegate();
			}
		}

		public void oncellchange()
		{
			if (m_oncellchangeDelegate != null)
			{
				m_oncellchangeDelegate();
			}
		}

		/// <summary>
		/// Worked case: with no click delegate the call returns false. Once a delegate returning
		/// true is assigned, the same call returns true, and the delegate runs exactly once per
		/// call.
		/// </summary>
		public bool onclick()
		{
			return m_onclickDelegate != null && m_onclickDelegate();
		}

		public bool oncontextmenu()
		{
			return m_oncontextmenuDelegate != null && m_oncontextmenuDelegate();
		}

		public bool oncontrolselect()
		{
			return m_oncontrolselectDelegate != null && m_oncontrolselectDelegate();
		}

		public bool oncopy()
		{
			return m_oncopyDelegate != null && m_oncopyDelegate();
		}

		public bool oncut()
		{
			return m_oncutDelegate != null && m_oncutDelegate();
		}

		public void ondataavailable()
		{
			if (m_ondataavailableDelegate != null)
			{
				m_ondataavailableDelegate();
			}
		}

		public void ondatasetchanged()
		{
			if (m_ondatasetchangedDelegate != null)
			{
				m_ondatasetchangedDelegate();
			}
		}

		public void ondatasetcomplete()
		{
			if (m_ondatasetcompleteDelegate != null)
			{
				m_ondatasetcompleteDelegate();
			}
		}

		public bool ondblclick()
		{
			return m_ondblclickDelegate != null && m_ondblclickDelegate();
		}

		public void ondeactivate()
		{
			if (m_ondeactivateDelegate != null)
			{
				m_ondeactivateDelegate();
			}
		}

		/// <summary>
		/// Among the drag events, drag, dragenter, dragover, dragstart and drop return bool.
		/// Dragend and dragleave are void and cannot answer the source.
		/// </summary>
		public bool ondrag()
		{
			return m_ondragDelegate != null && m_ondragDelegate();
		}

		public void ondragend()
		{
			if (m_ondragendDelegate != null)
			{
				m_ondragendDelegate();
			}
		}

		public bool ondragenter()
		{
			return m_ondragenterDelegate != null && m_ondragenterDelegate();
		}

		public void ondragleave()
		{
			if (m_ondragleaveDelegate != null)
			{
				m_ondragleaveDelegate();
			}
		}

		public bool ondragover()
		{
			return m_ondragoverDelegate != null && m_ondragoverDelegate();
		}

		public bool ondragstart()
		{
			return m_ondragstartDelegate != null && m_ondragstartDelegate();
		}

		public bool ondrop()
		{
			return m_ondropDelegate != null && m_ondropDelegate();
		}

		public void onerror()
		{
			if (m_onerrorDelegate != null)
			{
				m_onerrorDelegate();
			}
		}

		/// <summary>
		/// Unlike onerror above, which is void, this handler returns the delegate's bool, or false
		/// when no delegate is set.
		/// </summary>
		public bool onerrorupdate()
		{
			return m_onerrorupdateDelegate != null && m_onerrorupdateDelegate();
		}

		public void onfilterchange()
		{
			if (m_onfilterchangeDelegate != null)
			{
				m_onfilterchangeDelegate();
			}
		}

		public void onfocus()
		{
			if (m_onfocusDelegate != null)
			{
				m_onfocusDelegate();
			}
		}

		public void onfocusin()
		{
			if (m_onfocusinDelegate != null)
			{
				m_onfocusinDelegate();
			}
		}

		public void onfocusout()
		{
			if (m_onfocusoutDelegate != null)
			{
				m_onfocusoutDelegate();
			}
		}

		public bool onhelp()
		{
			return m_onhelpDelegate != null && m_onhelpDelegate();
		}

		public void onkeydown()
		{
			if (m_onkeydownDelegate != null)
			{
				m_onkeydownDelegate();
			}
		}

		/// <summary>
		/// Only the keypress stage reports a value back. Keydown and keyup, on either side of it,
		/// are void.
		/// </summary>
		public bool onkeypress()
		{
			return m_onkeypressDelegate != null && m_onkeypressDelegate();
		}

		public void onkeyup()
		{
			if (m_onkeyupDelegate != null)
			{
				m_onkeyupDelegate();
			}
		}

		public void onlayoutcomplete()
		{
			if (m_onlayoutcompleteDelegate != null)
			{
				m_onlayoutcompleteDelegate();
			}
		}

		public void onload()
		{
			if (m_onloadDelegate != null)
			{
				m_onloadDelegate();
			}
		}

		public void onlosecapture()
		{
			if (m_onlosecaptureDelegate != null)
			{
				m_onlosecaptureDelegate();
			}
		}

		public void onmousedown()
		{
			if (m_onmousedownDelegate != null)
			{
				m_onmousedownDelegate();
			}
		}

		public void onmouseenter()
		{
			if (m_onmouseenterDelegate != null)
			{
				m_onmouseenterDelegate();
			}
		}

		public void onmouseleave()
		{
			if (m_onmouseleaveDelegate != null)
			{
				m_onmouseleaveDelegate();
			}
		}

		public void onmousemove()
		{
			if (m_onmousemoveDelegate != null)
			{
				m_onmousemoveDelegate();
			}
		}

		public void onmouseout()
		{
			if (m_onmouseoutDelegate != null)
			{
				m_onmouseoutDelegate();
			}
		}

		public void onmouseover()
		{
			if (m_onmouseoverDelegate != null)
			{
				m_onmouseoverDelegate();
			}
		}

		public void onmouseup()
		{
			if (m_onmouseupDelegate != null)
			{
				m_onmouseupDelegate();
			}
		}

		/// <summary>
		/// The other mouse handlers around it are void, but the wheel handler returns the
		/// delegate's bool, or false when none is set.
		/// </summary>
		public bool onmousewheel()
		{
			return m_onmousewheelDelegate != null && m_onmousewheelDelegate();
		}

		public void onmove()
		{
			if (m_onmoveDelegate != null)
			{
				m_onmoveDelegate();
			}
		}

		public void onmoveend()
		{
			if (m_onmoveendDelegate != null)
			{
				m_onmoveendDelegate();
			}
		}

		/// <summary>
		/// In both the move and the resize groups, only the start event returns a bool. The ongoing
		/// and end events are void.
		/// </summary>
		public bool onmovestart()
		{
			return m_onmovestartDelegate != null && m_onmovestartDelegate();
		}

		public void onpage()
		{
			if (m_onpageDelegate != null)
			{
				m_onpageDelegate();
			}
		}

		public bool onpaste()
		{
			return m_onpasteDelegate != null && m_onpasteDelegate();
		}

		public void onpropertychange()
		{
			if (m_onpropertychangeDelegate != null)
			{
				m_onpropertychangeDelegate();
			}
		}

		public void onreadystatechange()
		{
			if (m_onreadystatechangeDelegate != null)
			{
				m_onreadystatechangeDelegate();
			}
		}

		public void onresize()
		{
			if (m_onresizeDelegate != null)
			{
				m_onresizeDelegate();
			}
		}

		public void onresizeend()
		{
			if (m_onresizeendDelegate != null)
			{
				m_onresizeendDelegate();
			}
		}

		public bool onresizestart()
		{
			return m_onresizestartDelegate != null && m_onresizestartDelegate();
		}

		public void onrowenter()
		{
			if (m_onrowenterDelegate != null)
			{
				m_onrowenterDelegate();
			}
		}

		/// <summary>
		/// Row exit is the only row event here that returns a value. Rowenter, rowsdelete and
		/// rowsinserted are void.
		/// </summary>
		public bool onrowexit()
		{
			return m_onrowexitDelegate != null && m_onrowexitDelegate();
		}

		public void onrowsdelete()
		{
			if (m_onrowsdeleteDelegate != null)
			{
				m_onrowsdeleteDelegate();
			}
		}

		public void onrowsinserted()
		{
			if (m_onrowsinsertedDelegate != null)
			{
				m_onrowsinsertedDelegate();
			}
		}

		public void onscroll()
		{
			if (m_onscrollDelegate != null)
			{
				m_onscrollDelegate();
			}
		}

		/// <summary>
		/// Like the other bool handlers, this one yields false rather than throwing when its
		/// delegate is missing.
		/// </summary>
		public bool onselectstart()
		{
			return m_onselectstartDelegate != null && m_onselectstartDelegate();
		}

		/// <summary>
		/// The constructor is internal, so only code in the same assembly can create a sink. It
		/// stores nothing but the starting values below, and every handler stays inert until its
		/// delegate field is assigned.
		/// </summary>
		internal HTMLInputImageEvents_SinkHelper()
		{
			m_dwCookie = 0;
			// Setting each delegate to null matches the default value of a reference-type field.
			// On a fresh instance, each handler's null check therefore takes the no-op or
			// return-false path.
			m_onabortDelegate = null;
			m_onactivateDelegate = null;
			m_onafterupdateDelegate = null;
			m_onbeforeactivateDelegate = null;
			m_onbeforecopyDelegate = null;
			m_onbeforecutDelegate = null;
			m_onbeforedeactivateDelegate = null;
			m_onbeforeeditfocusDelegate = null;
			m_onbeforepasteDelegate = null;
			m_onbeforeupdateDelegate = null;
			m_onblurDelegate = null;
			m_oncellchangeDelegate = null;
			m_onclickDelegate = null;
			m_oncontextmenuDelegate = null;
			m_oncontrolselectDelegate = null;
			m_oncopyDelegate = null;
			m_oncutDelegate = null;
			m_ondataavailableDelegate = null;
			m_ondatasetchangedDelegate = null;
			m_ondatasetcompleteDelegate = null;
			m_ondblclickDelegate = null;
			m_ondeactivateDelegate = null;
			m_ondragDelegate = null;
			m_ondragendDelegate = null;
			m_ondragenterDelegate = null;
			m_ondragleaveDelegate = null;
			m_ondragoverDelegate = null;
			m_ondragstartDelegate = null;
			m_ondropDelegate = null;
			m_onerrorDelegate = null;
			m_onerrorupdateDelegate = null;
			m_onfilterchangeDelegate = null;
			m_onfocusDelegate = null;
			m_onfocusinDelegate = null;
			m_onfocusoutDelegate = null;
			m_onhelpDelegate = null;
			m_onkeydownDelegate = null;
			m_onkeypressDelegate = null;
			m_onkeyupDelegate = null;
			m_onlayoutcompleteDelegate = null;
			m_onloadDelegate = null;
			m_onlosecaptureDelegate = null;
			m_onmousedownDelegate = null;
			m_onmouseenterDelegate = null;
			m_onmouseleaveDelegate = null;
			m_onmousemoveDelegate = null;
			m_onmouseoutDelegate = null;
			m_onmouseoverDelegate = null;
			m_onmouseupDelegate = null;
			m_onmousewheelDelegate = null;
			m_onmoveDelegate = null;
			m_onmoveendDelegate = null;
			m_onmovestartDelegate = null;
			m_onpageDelegate = null;
			m_onpasteDelegate = null;
			m_onpropertychangeDelegate = null;
			m_onreadystatechangeDelegate = null;
			m_onresizeDelegate = null;
			m_onresizeendDelegate = null;
			m_onresizestartDelegate = null;
			m_onrowenterDelegate = null;
			m_onrowexitDelegate = null;
			m_onrowsdeleteDelegate = null;
			m_onrowsinsertedDelegate = null;
			m_onscrollDelegate = null;
			// This is the final assignment. Every handler defined above now has its delegate
			// cleared, each named exactly once in this list, so none is left holding a value when
			// construction ends.
			m_onselectstartDelegate = null;
		}
	}
}
