using System.Runtime.InteropServices;

namespace mshtml
{
	/// <summary>
	///  Defines the event methods for the Select object.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed partial class HTMLSelectElementEvents2_SinkHelper : mshtml.HTMLSelectElementEvents2 {
	
		
		/// <summary>
		/// Only code in this assembly can create the sink. Field initializers run before a
		/// constructor body, so these assignments override any initial values. A new sink therefore
		/// forwards nothing until a handler is stored.
		/// </summary>
		internal HTMLSelectElementEvents2_SinkHelper()
		{
			// The cookie starts at zero. No event method below reads or changes it, so it plays no
			// part in forwarding.
			m_dwCookie = 0;

			// While a field stays null, the matching void method returns without doing anything
			// and the matching bool method returns false.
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
			m_ondragoverDelegate = null;
		}
	
		/// <summary>
		///  Fires when the user moves the mouse out of a valid drop target during a 
		/// drag operation.
		/// </summary>
		public void ondragleave(mshtml.IHTMLEventObj a)
		{
			// This is the pattern for every void event. The handler is called only when one is
			// stored. Because the method returns nothing, the handler cannot answer the event. The
			// cast assumes the field holds exactly this handler type, and any other delegate type
			// makes it throw InvalidCastException. Each method's void or bool return must match
			// the member of HTMLSelectElementEvents2 it implements, so a signature cannot be
			// changed here alone.
			if (m_ondragleaveDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_ondragleaveEventHandler)m_ondragleaveDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the drop has been made over a valid target element.
		/// </summary>
		public bool ondrop(mshtml.IHTMLEventObj a)
		{
			// This is the pattern for every bool event. The result starts as false, and false is
			// what the caller gets whenever no handler is stored.
			bool cancel = false;
			if (m_ondropDelegate != null)
			{
			 	// The handler's result is passed back unchanged. If the stored delegate combines
			 	// several handlers, all of them run but only the last one's return value is kept,
			 	// under multicast delegate rules. An exception thrown by a handler is not caught
			 	// here and reaches the caller.
			 	cancel = ((mshtml.HTMLSelectElementEvents2_ondropEventHandler)m_ondropDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the source object before the current selection is deleted from the 
		/// document.
		/// </summary>
		public bool onbeforecut(mshtml.IHTMLEventObj a)
		{
			// Cut, copy and paste each have a before event and a main event, and all six pass the
			// handler's result back.
			bool cancel = false;
			if (m_onbeforecutDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onbeforecutEventHandler)m_onbeforecutDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the source object when the selection is deleted from the document 
		/// and added to the clipboard.
		/// </summary>
		public bool oncut(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_oncutDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_oncutEventHandler)m_oncutDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the source element before a selection is copied to the clipboard.
		/// </summary>
		public bool onbeforecopy(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onbeforecopyDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onbeforecopyEventHandler)m_onbeforecopyDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the source element when the selection is copied to the clipboard.
		/// </summary>
		public bool oncopy(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_oncopyDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_oncopyEventHandler)m_oncopyDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the target element before a paste operation to get the data on the 
		/// clipboard.
		/// </summary>
		public bool onbeforepaste(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onbeforepasteDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onbeforepasteEventHandler)m_onbeforepasteDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the target object when the user pastes data, transferring the data 
		/// from the system clipboard to the document.
		/// </summary>
		public bool onpaste(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onpasteDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onpasteEventHandler)m_onpasteDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when the user clicks the right mouse button in the client area, opening 
		/// the context menu.
		/// </summary>
		public bool oncontextmenu(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_oncontextmenuDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_oncontextmenuEventHandler)m_oncontextmenuDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when rows are about to be deleted from the current data set.
		/// </summary>
		public void onrowsdelete(mshtml.IHTMLEventObj a)
		{
			if (m_onrowsdeleteDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onrowsdeleteEventHandler)m_onrowsdeleteDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when a row is inserted in the current data set.
		/// </summary>
		public void onrowsinserted(mshtml.IHTMLEventObj a)
		{
			if (m_onrowsinsertedDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onrowsinsertedEventHandler)m_onrowsinsertedDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires for the currently active data object when the data in the object changes.
		/// </summary>
		public void oncellchange(mshtml.IHTMLEventObj a)
		{
			if (m_oncellchangeDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_oncellchangeEventHandler)m_oncellchangeDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires on an object when its readyState property changes.
		/// </summary>
		public void onreadystatechange(mshtml.IHTMLEventObj a)
		{
			// This event, like the layout, page, data set and property events, only notifies and
			// carries no result.
			if (m_onreadystatechangeDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onreadystatechangeEventHandler)m_onreadystatechangeDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when a layout process completes.
		/// </summary>
		public void onlayoutcomplete(mshtml.IHTMLEventObj a)
		{
			if (m_onlayoutcompleteDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onlayoutcompleteEventHandler)m_onlayoutcompleteDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when a page is printed.
		/// </summary>
		public void onpage(mshtml.IHTMLEventObj a)
		{
			if (m_onpageDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onpageEventHandler)m_onpageDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the pointer moves into the object.
		/// </summary>
		public void onmouseenter(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseenterDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmouseenterEventHandler)m_onmouseenterDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the pointer moves out of the object's bounds.
		/// </summary>
		public void onmouseleave(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseleaveDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmouseleaveEventHandler)m_onmouseleaveDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires on the object that is the currentElement after the document.activeElement 
		/// object is changed.
		/// </summary>
		public void onactivate(mshtml.IHTMLEventObj a)
		{
			if (m_onactivateDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onactivateEventHandler)m_onactivateDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires on the current document.activeElement  just before the object becomes 
		/// deactivated and the activeElement changes.
		/// </summary>
		public void ondeactivate(mshtml.IHTMLEventObj a)
		{
			// This notification returns nothing. A handler can answer a change of active element
			// only through onbeforedeactivate or onbeforeactivate.
			if (m_ondeactivateDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_ondeactivateEventHandler)m_ondeactivateDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires on an object when it is being deactivated.
		/// </summary>
		public bool onbeforedeactivate(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onbeforedeactivateDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onbeforedeactivateEventHandler)m_onbeforedeactivateDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on an object just before it is activated.
		/// </summary>
		public bool onbeforeactivate(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onbeforeactivateDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onbeforeactivateEventHandler)m_onbeforeactivateDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires for the document.activeElement object when focus is transferred to it.
		/// </summary>
		public void onfocusin(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusinDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onfocusinEventHandler)m_onfocusinDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires for the document.activeElement object when focus is being transferred 
		/// elsewhere.
		/// </summary>
		public void onfocusout(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusoutDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onfocusoutEventHandler)m_onfocusoutDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the object is moved. 
		/// </summary>
		public void onmove(mshtml.IHTMLEventObj a)
		{
			// Of the three move events, only onmovestart returns a result, while onmove and
			// onmoveend are notifications only.
			if (m_onmoveDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmoveEventHandler)m_onmoveDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when a user is about to select a control on a page.
		/// </summary>
		public bool oncontrolselect(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_oncontrolselectDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_oncontrolselectEventHandler)m_oncontrolselectDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when the object starts to move.
		/// </summary>
		public bool onmovestart(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onmovestartDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onmovestartEventHandler)m_onmovestartDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires after the object is moved.
		/// </summary>
		public void onmoveend(mshtml.IHTMLEventObj a)
		{
			if (m_onmoveendDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmoveendEventHandler)m_onmoveendDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user begins to resize the object.
		/// </summary>
		public bool onresizestart(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onresizestartDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onresizestartEventHandler)m_onresizestartDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires after the user finishes resizing the object.
		/// </summary>
		public void onresizeend(mshtml.IHTMLEventObj a)
		{
			// Of the resize events, only onresizestart passes a result back, while this method and
			// onresize return nothing.
			if (m_onresizeendDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onresizeendEventHandler)m_onresizeendDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the wheel button on a mouse is rotated on any element.
		/// </summary>
		public bool onmousewheel(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onmousewheelDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onmousewheelEventHandler)m_onmousewheelDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires after a selection from the list box has changed.
		/// </summary>
		public void onchange(mshtml.IHTMLEventObj a)
		{
			// A change of selection is reported with no return value, so its handler's outcome is
			// not passed to the caller.
			if (m_onchangeDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onchangeEventHandler)m_onchangeDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires for the object with focus when the user presses F1.
		/// </summary>
		public bool onhelp(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onhelpDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onhelpEventHandler)m_onhelpDelegate)(a);
			}
			return cancel;
		}
		
		
		/// <summary>
		///  Fires when the left mouse button is clicked.
		/// </summary>
		public bool onclick(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onclickDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onclickEventHandler)m_onclickDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when the left mouse button is clicked twice over the object.
		/// </summary>
		public bool ondblclick(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_ondblclickDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_ondblclickEventHandler)m_ondblclickDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when the user presses an alphanumeric key.
		/// </summary>
		public bool onkeypress(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onkeypressDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onkeypressEventHandler)m_onkeypressDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when the user presses any key.
		/// </summary>
		public void onkeydown(mshtml.IHTMLEventObj a)
		{
			// Key down and key up return nothing, so a handler cannot answer them. Of the key
			// events, only onkeypress passes a result back.
			if (m_onkeydownDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onkeydownEventHandler)m_onkeydownDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user releases a key.
		/// </summary>
		public void onkeyup(mshtml.IHTMLEventObj a)
		{
			if (m_onkeyupDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onkeyupEventHandler)m_onkeyupDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user moves the mouse pointer outside the boundaries of the 
		/// object.
		/// </summary>
		public void onmouseout(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseoutDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmouseoutEventHandler)m_onmouseoutDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user moves the mouse pointer into the object.
		/// </summary>
		public void onmouseover(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseoverDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmouseoverEventHandler)m_onmouseoverDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user moves the mouse over the object.
		/// </summary>
		public void onmousemove(mshtml.IHTMLEventObj a)
		{
			if (m_onmousemoveDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmousemoveEventHandler)m_onmousemoveDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user presses the left, right, or middle mouse button.
		/// </summary>
		public void onmousedown(mshtml.IHTMLEventObj a)
		{
			// The button press and release events return nothing. Of the button events, only
			// onclick and ondblclick pass a result back.
			if (m_onmousedownDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmousedownEventHandler)m_onmousedownDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user releases the mouse button.
		/// </summary>
		public void onmouseup(mshtml.IHTMLEventObj a)
		{
			if (m_onmouseupDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onmouseupEventHandler)m_onmouseupDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user begins a selection operation within an element.
		/// </summary>
		public bool onselectstart(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onselectstartDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onselectstartEventHandler)m_onselectstartDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires when a visual filter completes a transition.
		/// </summary>
		public void onfilterchange(mshtml.IHTMLEventObj a)
		{
			if (m_onfilterchangeDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onfilterchangeEventHandler)m_onfilterchangeDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the element is first dragged.
		/// </summary>
		public bool ondragstart(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_ondragstartDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_ondragstartEventHandler)m_ondragstartDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires for the data object before the data in the data source object is updated.
		/// </summary>
		public bool onbeforeupdate(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onbeforeupdateDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onbeforeupdateEventHandler)m_onbeforeupdateDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires for the data object after the data is transferred from the object to 
		/// the data provider.
		/// </summary>
		public void onafterupdate(mshtml.IHTMLEventObj a)
		{
			// No result is returned after an update. The update events that pass a result back are
			// onbeforeupdate and onerrorupdate.
			if (m_onafterupdateDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onafterupdateEventHandler)m_onafterupdateDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires for the data object when an error occurs while updating data in the data 
		/// source object.
		/// </summary>
		public bool onerrorupdate(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onerrorupdateDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onerrorupdateEventHandler)m_onerrorupdateDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires for the data object just before the current row changes.
		/// </summary>
		public bool onrowexit(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_onrowexitDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_onrowexitEventHandler)m_onrowexitDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires for the data object when the current row changes.
		/// </summary>
		public void onrowenter(mshtml.IHTMLEventObj a)
		{
			// Entering a row returns nothing. onrowexit is the row event that passes a result
			// back.
			if (m_onrowenterDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onrowenterEventHandler)m_onrowenterDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the data set exposed by a data source object changes.
		/// </summary>
		public void ondatasetchanged(mshtml.IHTMLEventObj a)
		{
			if (m_ondatasetchangedDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_ondatasetchangedEventHandler)m_ondatasetchangedDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires to indicate that data is available from the data source object.
		/// </summary>
		public void ondataavailable(mshtml.IHTMLEventObj a)
		{
			if (m_ondataavailableDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_ondataavailableEventHandler)m_ondataavailableDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when data transfer is complete.
		/// </summary>
		public void ondatasetcomplete(mshtml.IHTMLEventObj a)
		{
			if (m_ondatasetcompleteDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_ondatasetcompleteEventHandler)m_ondatasetcompleteDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the mouse is moved away from an object that has been capturing 
		/// mouse events.
		/// </summary>
		public void onlosecapture(mshtml.IHTMLEventObj a)
		{
			if (m_onlosecaptureDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onlosecaptureEventHandler)m_onlosecaptureDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when a property of the object has changed.
		/// </summary>
		public void onpropertychange(mshtml.IHTMLEventObj a)
		{
			if (m_onpropertychangeDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onpropertychangeEventHandler)m_onpropertychangeDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the user repositions the scroll box in the scroll bar on the object.
		/// </summary>
		public void onscroll(mshtml.IHTMLEventObj a)
		{
			if (m_onscrollDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onscrollEventHandler)m_onscrollDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when an object receives the focus.
		/// </summary>
		public void onfocus(mshtml.IHTMLEventObj a)
		{
			if (m_onfocusDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onfocusEventHandler)m_onfocusDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when an object loses the focus.
		/// </summary>
		public void onblur(mshtml.IHTMLEventObj a)
		{
			if (m_onblurDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onblurEventHandler)m_onblurDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires when the size of the object is about to change. This event does not occur 
		/// when the object is being resized based on user interaction.
		/// </summary>
		public void onresize(mshtml.IHTMLEventObj a)
		{
			if (m_onresizeDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_onresizeEventHandler)m_onresizeDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires on the source object continuously during a drag operation.
		/// </summary>
		public bool ondrag(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_ondragDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_ondragEventHandler)m_ondragDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the source object when the user releases the mouse at the close of 
		/// a drag operation.
		/// </summary>
		public void ondragend(mshtml.IHTMLEventObj a)
		{
			// Of the drag events, ondragstart, ondrag, ondragenter, ondragover and ondrop pass a
			// result back, while ondragleave and ondragend do not.
			if (m_ondragendDelegate != null)
			{
				((mshtml.HTMLSelectElementEvents2_ondragendEventHandler)m_ondragendDelegate)(a);
			}
		}
		
		/// <summary>
		///  Fires on the target element when the user drags the object to a valid drop 
		/// target.
		/// </summary>
		public bool ondragenter(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_ondragenterDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_ondragenterEventHandler)m_ondragenterDelegate)(a);
			}
			return cancel;
		}
		
		/// <summary>
		///  Fires on the target object when the user moves the mouse over a valid drop 
		/// target.
		/// </summary>
		public bool ondragover(mshtml.IHTMLEventObj a)
		{
			bool cancel = false;
			if (m_ondragoverDelegate != null)
			{
			 	cancel = ((mshtml.HTMLSelectElementEvents2_ondragoverEventHandler)m_ondragoverDelegate)(a);
			}
			return cancel;
		}

	};
}
