#pragma warning disable 1591

namespace mshtml {
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;

	/// <summary>
	/// With ClassInterfaceType.None no class interface is exposed to COM, so COM callers can reach
	/// this object only through the interfaces it implements, here HTMLStyleElementEvents2. FHidden
	/// marks the type as hidden in type library browsers.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class HTMLStyleElementEvents2_SinkHelper : HTMLStyleElementEvents2
	{
		/// <summary>
		/// Integer state that the constructor sets to zero; no event method reads or writes it.
		/// </summary>
		int m_dwCookie;
		/// <summary>
		/// Each delegate field holds the handler for the one event method with the matching name.
		/// Null means no handler, which the methods treat as "do nothing". A handler for one event
		/// never fires for another.
		/// </summary>
		HTMLStyleElementEvents2_ondragleaveEventHandler m_ondragleaveDelegate;
		
		HTMLStyleElementEvents2_ondropEventHandler m_ondropDelegate;
		
		HTMLStyleElementEvents2_onbeforecutEventHandler m_onbeforecutDelegate;
		
		HTMLStyleElementEvents2_oncutEventHandler m_oncutDelegate;
		
		HTMLStyleElementEvents2_onbeforecopyEventHandler m_onbeforecopyDelegate;
		
		HTMLStyleElementEvents2_oncopyEventHandler m_oncopyDelegate;
		
		HTMLStyleElementEvents2_onbeforepasteEventHandler m_onbeforepasteDelegate;
		
		HTMLStyleElementEvents2_onpasteEventHandler m_onpasteDelegate;
		
		HTMLStyleElementEvents2_oncontextmenuEventHandler m_oncontextmenuDelegate;
		
		HTMLStyleElementEvents2_onrowsdeleteEventHandler m_onrowsdeleteDelegate;
		
		HTMLStyleElementEvents2_onrowsinsertedEventHandler m_onrowsinsertedDelegate;
		
		HTMLStyleElementEvents2_oncellchangeEventHandler m_oncellchangeDelegate;
		
		HTMLStyleElementEvents2_onreadystatechangeEventHandler m_onreadystatechangeDelegate;
		
		HTMLStyleElementEvents2_onlayoutcompleteEventHandler m_onlayoutcompleteDelegate;
		
		HTMLStyleElementEvents2_onpageEventHandler m_onpageDelegate;
		
		HTMLStyleElementEvents2_onmouseenterEventHandler m_onmouseenterDelegate;
		
		HTMLStyleElementEvents2_onmouseleaveEventHandler m_onmouseleaveDelegate;
		
		HTMLStyleElementEvents2_onactivateEventHandler m_onactivateDelegate;
		
		HTMLStyleElementEvents2_ondeactivateEventHandler m_ondeactivateDelegate;
		
		HTMLStyleElementEvents2_onbeforedeactivateEventHandler m_onbeforedeactivateDelegate;
		
		HTMLStyleElementEvents2_onbeforeactivateEventHandler m_onbeforeactivateDelegate;
		
		HTMLStyleElementEvents2_onfocusinEventHandler m_onfocusinDelegate;
		
		HTMLStyleElementEvents2_onfocusoutEventHandler m_onfocusoutDelegate;
		
		HTMLStyleElementEvents2_onmoveEventHandler m_onmoveDelegate;
		
		HTMLStyleElementEvents2_oncontrolselectEventHandler m_oncontrolselectDelegate;
		
		HTMLStyleElementEvents2_onmovestartEventHandler m_onmovestartDelegate;
		
		HTMLStyleElementEvents2_onmoveendEventHandler m_onmoveendDelegate;
		
		HTMLStyleElementEvents2_onresizestartEventHandler m_onresizestartDelegate;
		
		HTMLStyleElementEvents2_onresizeendEventHandler m_onresizeendDelegate;
		
		HTMLStyleElementEvents2_onmousewheelEventHandler m_onmousewheelDelegate;
		
		HTMLStyleElementEvents2_onloadEventHandler m_onloadDelegate;
		
		HTMLStyleElementEvents2_onerrorEventHandler m_onerrorDelegate;
		
		HTMLStyleElementEvents2_onhelpEventHandler m_onhelpDelegate;
		
		HTMLStyleElementEvents2_onclickEventHandler m_onclickDelegate;
		
		HTMLStyleElementEvents2_ondblclickEventHandler m_ondblclickDelegate;
		
		HTMLStyleElementEvents2_onkeypressEventHandler m_onkeypressDelegate;
		
		HTMLStyleElementEvents2_onkeydownEventHandler m_onkeydownDelegate;
		
		HTMLStyleElementEvents2_onkeyupEventHandler m_onkeyupDelegate;
		
		HTMLStyleElementEvents2_onmouseoutEventHandler m_onmouseoutDelegate;
		
		HTMLStyleElementEvents2_onmouseoverEventHandler m_onmouseoverDelegate;
		
		HTMLStyleElementEvents2_onmousemoveEventHandler m_onmousemoveDelegate;
		
		HTMLStyleElementEvents2_onmousedownEventHandler m_onmousedownDelegate;
		
		HTMLStyleElementEvents2_onmouseupEventHandler m_onmouseupDelegate;
		
		HTMLStyleElementEvents2_onselectstartEventHandler m_onselectstartDelegate;
		
		HTMLStyleElementEvents2_onfilterchangeEventHandler m_onfilterchangeDelegate;
		
		HTMLStyleElementEvents2_ondragstartEventHandler m_ondragstartDelegate;
		
		HTMLStyleElementEvents2_onbeforeupdateEventHandler m_onbeforeupdateDelegate;
		
		HTMLStyleElementEvents2_onafterupdateEventHandler m_onafterupdateDelegate;
		
		HTMLStyleElementEvents2_onerrorupdateEventHandler m_onerrorupdateDelegate;
		
		HTMLStyleElementEvents2_onrowexitEventHandler m_onrowexitDelegate;
		
		HTMLStyleElementEvents2_onrowenterEventHandler m_onrowenterDelegate;
		
		HTMLStyleElementEvents2_ondatasetchangedEventHandler m_ondatasetchangedDelegate;
		
		HTMLStyleElementEvents2_ondataavailableEventHandler m_ondataavailableDelegate;
		
		HTMLStyleElementEvents2_ondatasetcompleteEventHandler m_ondatasetcompleteDelegate;
		
		HTMLStyleElementEvents2_onlosecaptureEventHandler m_onlosecaptureDelegate;
		
		HTMLStyleElementEvents2_onpropertychangeEventHandler m_onpropertychangeDelegate;
		
		HTMLStyleElementEvents2_onscrollEventHandler m_onscrollDelegate;
		
		HTMLStyleElementEvents2_onfocusEventHandler m_onfocusDelegate;
		
		HTMLStyleElementEvents2_onblurEventHandler m_onblurDelegate;
		
		HTMLStyleElementEvents2_onresizeEventHandler m_onresizeDelegate;
		
		HTMLStyleElementEvents2_ondragEventHandler m_ondragDelegate;
		
		HTMLStyleElementEvents2_ondragendEventHandler m_ondragendDelegate;
		
		HTMLStyleElementEvents2_ondragenterEventHandler m_ondragenterDelegate;
		
		HTMLStyleElementEvents2_ondragoverEventHandler m_ondragoverDelegate;
		
		/// <summary>
		/// Void event: when a handler is set it is invoked with the event object, and nothing is
		/// returned to the caller.
		/// </summary>
		public void ondragleave([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			// The null check is what lets an event with no handler arrive harmlessly; invoking a
			// null delegate would throw NullReferenceException back into the caller.
			if ((this.m_ondragleaveDelegate != null)) {
				this.m_ondragleaveDelegate(a);
			}
		}
		
		/// <summary>
		/// Bool event: the handler's result is returned as is. For example, a drop handler
		/// returning true makes ondrop return true, while with no handler set ondrop returns false.
		/// </summary>
		public bool ondrop([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondropDelegate != null)) {
				// If several handlers were combined into this one delegate, all of them run in
				// order, but only the last one's bool comes back to the caller.
				return this.m_ondropDelegate(a);
			}
			else {
				// False is the fixed answer whenever no handler is attached, so callers of any
				// bool event here always get a definite value.
				return false;
			}
		}
		
		public bool onbeforecut([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onbeforecutDelegate != null)) {
				return this.m_onbeforecutDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool oncut([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_oncutDelegate != null)) {
				return this.m_oncutDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool onbeforecopy([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onbeforecopyDelegate != null)) {
				return this.m_onbeforecopyDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool oncopy([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_oncopyDelegate != null)) {
				return this.m_oncopyDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool onbeforepaste([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onbeforepasteDelegate != null)) {
				return this.m_onbeforepasteDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool onpaste([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onpasteDelegate != null)) {
				return this.m_onpasteDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool oncontextmenu([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_oncontextmenuDelegate != null)) {
				return this.m_oncontextmenuDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Same void forwarding as ondragleave. The rows and cell events here only notify their
		/// handler and give nothing back.
		/// </summary>
		public void onrowsdelete([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onrowsdeleteDelegate != null)) {
				this.m_onrowsdeleteDelegate(a);
			}
		}
		
		public void onrowsinserted([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onrowsinsertedDelegate != null)) {
				this.m_onrowsinsertedDelegate(a);
			}
		}
		
		public void oncellchange([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_oncellchangeDelegate != null)) {
				this.m_oncellchangeDelegate(a);
			}
		}
		
		/// <summary>
		/// A readystatechange with no handler set is ignored; nothing is recorded or replayed for a
		/// handler attached later.
		/// </summary>
		public void onreadystatechange([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onreadystatechangeDelegate != null)) {
				this.m_onreadystatechangeDelegate(a);
			}
		}
		
		public void onlayoutcomplete([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onlayoutcompleteDelegate != null)) {
				this.m_onlayoutcompleteDelegate(a);
			}
		}
		
		public void onpage([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onpageDelegate != null)) {
				this.m_onpageDelegate(a);
			}
		}
		
		public void onmouseenter([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmouseenterDelegate != null)) {
				this.m_onmouseenterDelegate(a);
			}
		}
		
		public void onmouseleave([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmouseleaveDelegate != null)) {
				this.m_onmouseleaveDelegate(a);
			}
		}
		
		public void onactivate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onactivateDelegate != null)) {
				this.m_onactivateDelegate(a);
			}
		}
		
		public void ondeactivate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondeactivateDelegate != null)) {
				this.m_ondeactivateDelegate(a);
			}
		}
		
		/// <summary>
		/// The before-activate and before-deactivate events return the handler's bool, while
		/// onactivate and ondeactivate above are void. Only the "before" pair can pass a result
		/// back; with no handler both return false.
		/// </summary>
		public bool onbeforedeactivate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onbeforedeactivateDelegate != null)) {
				return this.m_onbeforedeactivateDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool onbeforeactivate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onbeforeactivateDelegate != null)) {
				return this.m_onbeforeactivateDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public void onfocusin([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onfocusinDelegate != null)) {
				this.m_onfocusinDelegate(a);
			}
		}
		
		public void onfocusout([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onfocusoutDelegate != null)) {
				this.m_onfocusoutDelegate(a);
			}
		}
		
		public void onmove([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmoveDelegate != null)) {
				this.m_onmoveDelegate(a);
			}
		}
		
		/// <summary>
		/// Controlselect, movestart and resizestart return the handler's bool, but their matching
		/// end events, onmoveend and onresizeend, are void. Only the start of a move or resize gets
		/// an answer back.
		/// </summary>
		public bool oncontrolselect([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_oncontrolselectDelegate != null)) {
				return this.m_oncontrolselectDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool onmovestart([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmovestartDelegate != null)) {
				return this.m_onmovestartDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public void onmoveend([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmoveendDelegate != null)) {
				this.m_onmoveendDelegate(a);
			}
		}
		
		public bool onresizestart([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onresizestartDelegate != null)) {
				return this.m_onresizestartDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public void onresizeend([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onresizeendDelegate != null)) {
				this.m_onresizeendDelegate(a);
			}
		}
		
		/// <summary>
		/// Mousewheel returns a bool while onmousemove and the other mouse movement events further
		/// down are void. A wheel event with no handler yields false.
		/// </summary>
		public bool onmousewheel([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmousewheelDelegate != null)) {
				return this.m_onmousewheelDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Load and error are void. An exception thrown by the handler is not caught here and
		/// leaves through this method to the caller.
		/// </summary>
		public void onload([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onloadDelegate != null)) {
				this.m_onloadDelegate(a);
			}
		}
		
		public void onerror([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onerrorDelegate != null)) {
				this.m_onerrorDelegate(a);
			}
		}
		
		public bool onhelp([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onhelpDelegate != null)) {
				return this.m_onhelpDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Click and double-click return the handler's result, while onmousedown and onmouseup are
		/// void. For a click with a handler that returns false, onclick returns false, which is the
		/// same value as the no-handler case, so callers cannot tell the two apart.
		/// </summary>
		public bool onclick([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onclickDelegate != null)) {
				return this.m_onclickDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public bool ondblclick([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondblclickDelegate != null)) {
				return this.m_ondblclickDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Of the three key events only keypress returns a bool; onkeydown and onkeyup below
		/// forward the event and return nothing.
		/// </summary>
		public bool onkeypress([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onkeypressDelegate != null)) {
				return this.m_onkeypressDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Void: whatever the keydown handler returns, if anything, is dropped because the
		/// invocation is a plain statement.
		/// </summary>
		public void onkeydown([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onkeydownDelegate != null)) {
				this.m_onkeydownDelegate(a);
			}
		}
		
		public void onkeyup([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onkeyupDelegate != null)) {
				this.m_onkeyupDelegate(a);
			}
		}
		
		public void onmouseout([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmouseoutDelegate != null)) {
				this.m_onmouseoutDelegate(a);
			}
		}
		
		public void onmouseover([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmouseoverDelegate != null)) {
				this.m_onmouseoverDelegate(a);
			}
		}
		
		public void onmousemove([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmousemoveDelegate != null)) {
				this.m_onmousemoveDelegate(a);
			}
		}
		
		public void onmousedown([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmousedownDelegate != null)) {
				this.m_onmousedownDelegate(a);
			}
		}
		
		public void onmouseup([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onmouseupDelegate != null)) {
				this.m_onmouseupDelegate(a);
			}
		}
		
		/// <summary>
		/// Selectstart returns the handler's bool, or false when none is set, like the other bool
		/// events.
		/// </summary>
		public bool onselectstart([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onselectstartDelegate != null)) {
				return this.m_onselectstartDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public void onfilterchange([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onfilterchangeDelegate != null)) {
				this.m_onfilterchangeDelegate(a);
			}
		}
		
		/// <summary>
		/// Dragstart returns a bool, as do ondrag, ondragenter and ondragover near the end.
		/// Ondragend and ondragleave are void.
		/// </summary>
		public bool ondragstart([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondragstartDelegate != null)) {
				return this.m_ondragstartDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Beforeupdate and errorupdate return the handler's bool, while afterupdate is void. Only
		/// the update events before and on error pass a result back.
		/// </summary>
		public bool onbeforeupdate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onbeforeupdateDelegate != null)) {
				return this.m_onbeforeupdateDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public void onafterupdate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onafterupdateDelegate != null)) {
				this.m_onafterupdateDelegate(a);
			}
		}
		
		public bool onerrorupdate([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onerrorupdateDelegate != null)) {
				return this.m_onerrorupdateDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Rowexit returns a bool but the following onrowenter is void. Leaving a row can report a
		/// result; entering one cannot.
		/// </summary>
		public bool onrowexit([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onrowexitDelegate != null)) {
				return this.m_onrowexitDelegate(a);
			}
			else {
				return false;
			}
		}
		
		public void onrowenter([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onrowenterDelegate != null)) {
				this.m_onrowenterDelegate(a);
			}
		}
		
		/// <summary>
		/// The three data-set events are void and only forward the event object to their handlers.
		/// </summary>
		public void ondatasetchanged([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondatasetchangedDelegate != null)) {
				this.m_ondatasetchangedDelegate(a);
			}
		}
		
		public void ondataavailable([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondataavailableDelegate != null)) {
				this.m_ondataavailableDelegate(a);
			}
		}
		
		public void ondatasetcomplete([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondatasetcompleteDelegate != null)) {
				this.m_ondatasetcompleteDelegate(a);
			}
		}
		
		public void onlosecapture([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onlosecaptureDelegate != null)) {
				this.m_onlosecaptureDelegate(a);
			}
		}
		
		/// <summary>
		/// Propertychange is void. The handler gets the same event object the caller passed in,
		/// with no copy or change made here.
		/// </summary>
		public void onpropertychange([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onpropertychangeDelegate != null)) {
				this.m_onpropertychangeDelegate(a);
			}
		}
		
		public void onscroll([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onscrollDelegate != null)) {
				this.m_onscrollDelegate(a);
			}
		}
		
		public void onfocus([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onfocusDelegate != null)) {
				this.m_onfocusDelegate(a);
			}
		}
		
		public void onblur([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onblurDelegate != null)) {
				this.m_onblurDelegate(a);
			}
		}
		
		/// <summary>
		/// Resize is void, unlike onresizestart above, which returns the handler's bool.
		/// </summary>
		public void onresize([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_onresizeDelegate != null)) {
				this.m_onresizeDelegate(a);
			}
		}
		
		/// <summary>
		/// Drag returns the handler's bool, or false when none is attached.
		/// </summary>
		public bool ondrag([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondragDelegate != null)) {
				return this.m_ondragDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Dragend is void, so the handler's outcome cannot reach the caller.
		/// </summary>
		public void ondragend([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondragendDelegate != null)) {
				this.m_ondragendDelegate(a);
			}
		}
		
		public bool ondragenter([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondragenterDelegate != null)) {
				return this.m_ondragenterDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Dragover follows the same bool pattern as ondragenter: the handler's result, or false
		/// with no handler.
		/// </summary>
		public bool ondragover([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj a) {
			if ((this.m_ondragoverDelegate != null)) {
				return this.m_ondragoverDelegate(a);
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// The constructor is internal, so only code in the same assembly can create a sink. It
		/// leaves the object with a zero cookie and no handlers, which means every event method
		/// starts out as a no-op and every bool method returns false.
		/// </summary>
		internal HTMLStyleElementEvents2_SinkHelper() {
			// The assignments here repeat the defaults C# already gives fields (zero and null), so
			// the starting state would be the same without them. Any new field should still get a
			// matching line to keep this list complete.
			this.m_dwCookie = 0;
			// From here on, each delegate field in declaration order is set to null, one line per
			// event method above.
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
			this.m_onlayoutcompleteDelegate = null;
			this.m_onpageDelegate = null;
			this.m_onmouseenterDelegate = null;
			this.m_onmouseleaveDelegate = null;
			this.m_onactivateDelegate = null;
			this.m_ondeactivateDelegate = null;
			this.m_onbeforedeactivateDelegate = null;
			this.m_onbeforeactivateDelegate = null;
			this.m_onfocusinDelegate = null;
			this.m_onfocusoutDelegate = null;
			this.m_onmoveDelegate = null;
			this.m_oncontrolselectDelegate = null;
			this.m_onmovestartDelegate = null;
			this.m_onmoveendDelegate = null;
			this.m_onresizestartDelegate = null;
			this.m_onresizeendDelegate = null;
			this.m_onmousewheelDelegate = null;
			this.m_onloadDelegate = null;
			this.m_onerrorDelegate = null;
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
			// This is the last delegate field, so after this line no handler is attached to any
			// event.
			this.m_ondragoverDelegate = null;
		}
	}
}
#pragma warning restore 1591
