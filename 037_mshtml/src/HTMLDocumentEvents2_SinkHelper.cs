using System.Runtime.InteropServices;
namespace mshtml
{
	/// <summary>Exposes the methods of an event-handling object implemented by the caller to handle events triggered by <see cref="N:mshtml.HTMLDocumentEvents2"></see>.</summary>
	[ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed partial class HTMLDocumentEvents2_SinkHelper : HTMLDocumentEvents2
	{
		/// <summary>Fires on a target element just before it receives focus. This event is the opposite of onfocusout.</summary>
		public void onfocusin(IHTMLEventObj a)
		{
			// Each handler field is checked before the call because an unset delegate would throw
			// when invoked. An event that arrives with no handler set is dropped without any
			// effect.
			if (this.m_onfocusinDelegate != null)
			{
				// The event object is passed through unchanged. Any reading of its properties, or
				// any change to them, is left entirely to the handler.
				this.m_onfocusinDelegate(a);
				// The early return changes nothing, since the method ends here either way. Void
				// events have no answer to give back to the browser, whatever the handler does.
				return;
			}
		}
		/// <summary>Fires on a target element after it loses focus. This event is the opposite of onfocusin.</summary>
		public void onfocusout(IHTMLEventObj a)
		{
			if (this.m_onfocusoutDelegate != null)
			{
				this.m_onfocusoutDelegate(a);
				return;
			}
		}
		/// <summary>Fires on the document.activeElement element and then fires the activate event at the current activeElement element itself. It is not cancelable and does not bubble.</summary>
		public void onactivate(IHTMLEventObj a)
		{
			if (this.m_onactivateDelegate != null)
			{
				this.m_onactivateDelegate(a);
				return;
			}
		}
		/// <summary>Fires on the element losing activeElement status and then on the document.activeElement element. It is not cancelable and does not bubble.</summary>
		public void ondeactivate(IHTMLEventObj a)
		{
			if (this.m_ondeactivateDelegate != null)
			{
				this.m_ondeactivateDelegate(a);
				return;
			}
		}
		/// <summary>Fires when an object is about to become the active element or when a selection is about to occur within an object, this event fires after onlosecapture. This event is cancelable.</summary>
		public bool onbeforeactivate(IHTMLEventObj a)
		{
			// Cancelable events return the handler's answer to the browser. With no handler the &&
			// short-circuits to false, so the handler is never called and nothing is asked of it.
			return this.m_onbeforeactivateDelegate != null && this.m_onbeforeactivateDelegate(a);
		}
		/// <summary>Fires when an object is about to become inactive, occurring before all selection and activation changes. The onbeforedeactivate event is cancelable and cannot be delegated.</summary>
		public bool onbeforedeactivate(IHTMLEventObj a)
		{
			return this.m_onbeforedeactivateDelegate != null && this.m_onbeforedeactivateDelegate(a);
		}
		/// <summary>Fires when the user clicks the Help (F1) key or chooses Help from the browser menu. The event bubbles up through the object hierarchy until it is handled. This event is cancelable.</summary>
		public bool onhelp(IHTMLEventObj a)
		{
			return this.m_onhelpDelegate != null && this.m_onhelpDelegate(a);
		}
		/// <summary>Fires when the user clicks the left mouse button on an element on the document. This event, which bubbles up through the document hierarchy, can be canceled during any part of its bubble phase.</summary>
		public bool onclick(IHTMLEventObj a)
		{
			// A click reports back whatever the handler returns. When no handler is registered the
			// browser always receives false.
			return this.m_onclickDelegate != null && this.m_onclickDelegate(a);
		}
		/// <summary>Fires when the user double-clicks the left mouse button on an element on the document. This event, which bubbles up through the document hierarchy, can be canceled during any part of its bubble phase.</summary>
		public bool ondblclick(IHTMLEventObj a)
		{
			return this.m_ondblclickDelegate != null && this.m_ondblclickDelegate(a);
		}
		/// <summary>Fires when the user presses any key while an element has focus. The event bubbles up through the object hierarchy until it is handled.</summary>
		public void onkeydown(IHTMLEventObj a)
		{
			if (this.m_onkeydownDelegate != null)
			{
				this.m_onkeydownDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the user releases a key while an element has focus. The event bubbles up through the object hierarchy until it is handled. The onkeyup event is fired to read-only elements but cannot be used to change values because the read-only element is blocking the key-focus. This event is not cancelable.</summary>
		public void onkeyup(IHTMLEventObj a)
		{
			if (this.m_onkeyupDelegate != null)
			{
				this.m_onkeyupDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the user presses an alphanumeric key while an element has focus. Bubbles to the Document object.</summary>
		public bool onkeypress(IHTMLEventObj a)
		{
			// Key presses are the only key event here that returns an answer. Key down and key up
			// go through void methods and give no result to the browser.
			return this.m_onkeypressDelegate != null && this.m_onkeypressDelegate(a);
		}
		/// <summary>Fires when the user presses the left or right mouse button on an element on the document. The event bubbles up through the document hierarchy until it is handled. This event cannot be canceled.</summary>
		public void onmousedown(IHTMLEventObj a)
		{
			// Mouse down is void, so a handler cannot pass an answer back through this method.
			// Mouse wheel and context menu, by contrast, do return the handler's result.
			if (this.m_onmousedownDelegate != null)
			{
				this.m_onmousedownDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the user moves the mouse over an element on the document. This event bubbles up through the document hierarchy.</summary>
		public void onmousemove(IHTMLEventObj a)
		{
			if (this.m_onmousemoveDelegate != null)
			{
				this.m_onmousemoveDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the user releases a mouse button while the mouse is over an element on the document. This event bubbles up through the document hierarchy.</summary>
		public void onmouseup(IHTMLEventObj a)
		{
			if (this.m_onmouseupDelegate != null)
			{
				this.m_onmouseupDelegate(a);
				return;
			}
		}
		/// <summary>Sent when the cursor moves away from an element (such as a map area) or text that has this event attached.</summary>
		public void onmouseout(IHTMLEventObj a)
		{
			if (this.m_onmouseoutDelegate != null)
			{
				this.m_onmouseoutDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the user moves the mouse pointer into an object, such as a map area, or text in an object tag that hyperlinks to another Web page. The event bubbles up through the object hierarchy until it is handled.</summary>
		public void onmouseover(IHTMLEventObj a)
		{
			if (this.m_onmouseoverDelegate != null)
			{
				this.m_onmouseoverDelegate(a);
				return;
			}
		}
		/// <summary>Fires whenever the readyState property of an object changes and on method completion. This event cannot be canceled and does not bubble.</summary>
		public void onreadystatechange(IHTMLEventObj a)
		{
			if (this.m_onreadystatechangeDelegate != null)
			{
				this.m_onreadystatechangeDelegate(a);
				return;
			}
		}
		/// <summary>Fires before data is replicated to a control or object bound to a data source.</summary>
		public bool onbeforeupdate(IHTMLEventObj a)
		{
			// Before-update returns the handler's answer. The matching after-update is void, so
			// only the step before the data transfer gets a result.
			return this.m_onbeforeupdateDelegate != null && this.m_onbeforeupdateDelegate(a);
		}
		/// <summary>Fires immediately after the data from the bound data source is transferred to the bound HTML elements.</summary>
		public void onafterupdate(IHTMLEventObj a)
		{
			if (this.m_onafterupdateDelegate != null)
			{
				this.m_onafterupdateDelegate(a);
				return;
			}
		}
		/// <summary>Fires, in a bound element, before a new row of data is retrieved and bound data is transferred.</summary>
		public bool onrowexit(IHTMLEventObj a)
		{
			// Row exit returns the handler's answer, while row enter is void. Only the step that
			// leaves a row can hand a result back.
			return this.m_onrowexitDelegate != null && this.m_onrowexitDelegate(a);
		}
		/// <summary>Fires after bound data is transferred to the bound elements and a new row of data is made current.</summary>
		public void onrowenter(IHTMLEventObj a)
		{
			if (this.m_onrowenterDelegate != null)
			{
				this.m_onrowenterDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the user starts to drag a text selection or selected object.</summary>
		public bool ondragstart(IHTMLEventObj a)
		{
			return this.m_ondragstartDelegate != null && this.m_ondragstartDelegate(a);
		}
		/// <summary>Fires when a selection process starts. The event bubbles up through the object hierarchy until it is handled. This event is cancelable.</summary>
		public bool onselectstart(IHTMLEventObj a)
		{
			return this.m_onselectstartDelegate != null && this.m_onselectstartDelegate(a);
		}
		/// <summary>Fires when an error occurs and the bound data is not updated. This event is cancelable.</summary>
		public bool onerrorupdate(IHTMLEventObj a)
		{
			// An error during update returns the handler's answer, and false when no handler is
			// set.
			return this.m_onerrorupdateDelegate != null && this.m_onerrorupdateDelegate(a);
		}
		/// <summary>Fires when the user clicks the right mouse button in the client area, opening the context menu. The event bubbles up through the object hierarchy until it is handled.</summary>
		public bool oncontextmenu(IHTMLEventObj a)
		{
			return this.m_oncontextmenuDelegate != null && this.m_oncontextmenuDelegate(a);
		}
		/// <summary>Fires when the Stop button is clicked, before the browser begins to stop loading the page.</summary>
		public bool onstop(IHTMLEventObj a)
		{
			return this.m_onstopDelegate != null && this.m_onstopDelegate(a);
		}
		/// <summary>
		/// Row deletion has no summary, but it follows the same void pattern as the other
		/// data-binding notifications.
		/// </summary>
		public void onrowsdelete(IHTMLEventObj a)
		{
			if (this.m_onrowsdeleteDelegate != null)
			{
				this.m_onrowsdeleteDelegate(a);
				return;
			}
		}
		/// <summary>
		/// Row insertion is void as well, so any handler result is thrown away.
		/// </summary>
		public void onrowsinserted(IHTMLEventObj a)
		{
			if (this.m_onrowsinsertedDelegate != null)
			{
				this.m_onrowsinsertedDelegate(a);
				return;
			}
		}
		/// <summary>Fires when data changes in the data provider.</summary>
		public void oncellchange(IHTMLEventObj a)
		{
			if (this.m_oncellchangeDelegate != null)
			{
				this.m_oncellchangeDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the property of an object changes.</summary>
		public void onpropertychange(IHTMLEventObj a)
		{
			if (this.m_onpropertychangeDelegate != null)
			{
				this.m_onpropertychangeDelegate(a);
				return;
			}
		}
		/// <summary>Notifies the first consumer that this DSO has reconstructed its internal cache of data and that previous data-access indexes are now invalid.</summary>
		public void ondatasetchanged(IHTMLEventObj a)
		{
			if (this.m_ondatasetchangedDelegate != null)
			{
				this.m_ondatasetchangedDelegate(a);
				return;
			}
		}
		/// <summary>Fires when offered new data from an underlying data set.</summary>
		public void ondataavailable(IHTMLEventObj a)
		{
			if (this.m_ondataavailableDelegate != null)
			{
				this.m_ondataavailableDelegate(a);
				return;
			}
		}
		/// <summary>Fires when a DSO provides all available data.</summary>
		public void ondatasetcomplete(IHTMLEventObj a)
		{
			if (this.m_ondatasetcompleteDelegate != null)
			{
				this.m_ondatasetcompleteDelegate(a);
				return;
			}
		}
		/// <summary>Fires before an element gains focus for editing.</summary>
		public void onbeforeeditfocus(IHTMLEventObj a)
		{
			if (this.m_onbeforeeditfocusDelegate != null)
			{
				this.m_onbeforeeditfocusDelegate(a);
				return;
			}
		}
		/// <summary>Fires when the selection state of a document changes.</summary>
		public void onselectionchange(IHTMLEventObj a)
		{
			if (this.m_onselectionchangeDelegate != null)
			{
				this.m_onselectionchangeDelegate(a);
				return;
			}
		}
		/// <summary>Fires before an object is selected.</summary>
		public bool oncontrolselect(IHTMLEventObj a)
		{
			// Control select returns the handler's answer. The related selection-change
			// notification is void and returns nothing.
			return this.m_oncontrolselectDelegate != null && this.m_oncontrolselectDelegate(a);
		}
		/// <summary>Fires when the user rolls the mouse wheel button.</summary>
		public bool onmousewheel(IHTMLEventObj a)
		{
			// Mouse wheel, unlike the other mouse methods, returns the handler's answer. It gives
			// false when no handler is set.
			return this.m_onmousewheelDelegate != null && this.m_onmousewheelDelegate(a);
		}
		/// <summary>
		/// Only code in the same assembly can create a sink, so every handler field starts unset
		/// and each event method does nothing, or returns false, until a handler is assigned. The
		/// cookie starts at zero before any connection is recorded in it.
		/// </summary>
		internal HTMLDocumentEvents2_SinkHelper()
		{
			// The cookie is kept on the sink so the connection it stands for can be found again
			// when the sink is later detached. Zero means nothing has been recorded yet.
			this.m_dwCookie = 0;
			this.m_onfocusinDelegate = null;
			this.m_onfocusoutDelegate = null;
			this.m_onactivateDelegate = null;
			this.m_ondeactivateDelegate = null;
			this.m_onbeforeactivateDelegate = null;
			this.m_onbeforedeactivateDelegate = null;
			this.m_onhelpDelegate = null;
			this.m_onclickDelegate = null;
			this.m_ondblclickDelegate = null;
			this.m_onkeydownDelegate = null;
			this.m_onkeyupDelegate = null;
			this.m_onkeypressDelegate = null;
			this.m_onmousedownDelegate = null;
			this.m_onmousemoveDelegate = null;
			this.m_onmouseupDelegate = null;
			this.m_onmouseoutDelegate = null;
			this.m_onmouseoverDelegate = null;
			this.m_onreadystatechangeDelegate = null;
			this.m_onbeforeupdateDelegate = null;
			this.m_onafterupdateDelegate = null;
			this.m_onrowexitDelegate = null;
			this.m_onrowenterDelegate = null;
			this.m_ondragstartDelegate = null;
			this.m_onselectstartDelegate = null;
			this.m_onerrorupdateDelegate = null;
			this.m_oncontextmenuDelegate = null;
			this.m_onstopDelegate = null;
			this.m_onrowsdeleteDelegate = null;
			this.m_onrowsinsertedDelegate = null;
			this.m_oncellchangeDelegate = null;
			this.m_onpropertychangeDelegate = null;
			this.m_ondatasetchangedDelegate = null;
			this.m_ondataavailableDelegate = null;
			this.m_ondatasetcompleteDelegate = null;
			this.m_onbeforeeditfocusDelegate = null;
			this.m_onselectionchangeDelegate = null;
			this.m_oncontrolselectDelegate = null;
			this.m_onmousewheelDelegate = null;
		}
	}
}
