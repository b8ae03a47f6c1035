/*
 * Routes calls on a script element's event interface to plain .NET delegates: the class implements
 * HTMLScriptEvents, and each interface method checks one matching delegate field and invokes it
 * with no arguments. These delegate fields are the only state the methods share. The internal
 * constructor sets m_dwCookie to zero and every delegate field to null, so a new instance reacts
 * to nothing until handlers are assigned. Methods declared void skip the call when their field is
 * null. Methods returning bool pass back the delegate's result, and return false when no delegate
 * is set.
 */
namespace mshtml{
    using System.Runtime.InteropServices;
    

    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLScriptEvents_SinkHelper : HTMLScriptEvents
    {
        /// <summary>
        /// Void handlers have nothing to return, so an unassigned m_ondragleaveDelegate just means
        /// the event is ignored; without the null check, an unset field would throw
        /// NullReferenceException back into the caller.
        /// </summary>
        public void ondragleave()
        {
            if (null != m_ondragleaveDelegate)
           	{
           		m_ondragleaveDelegate();
           	}
           	
        }

        /// <summary>
        /// Each bool handler has the same shape: start from false, replace it with the delegate's
        /// result only when a delegate is assigned, then return it. With no delegate the caller
        /// gets false; with a delegate returning true, true passes through unchanged.
        /// </summary>
        public bool ondrop()
        {
            // This false is what the caller receives whenever m_ondropDelegate is null.
            bool functionReturnValue = false;
            if (null != m_ondropDelegate)
           	{
           		// A C# delegate can hold several combined handlers; all of them run in order, but
           		// only the last one's return value is stored here. For example, handlers returning
           		// true then false give false.
           		functionReturnValue = m_ondropDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Follows the ondrop pattern: the result comes only from m_onbeforecutDelegate, and the
        /// method returns false when that field is null.
        /// </summary>
        public bool onbeforecut()
        {
            bool functionReturnValue = false;
            if (null != m_onbeforecutDelegate)
           	{
           		functionReturnValue = m_onbeforecutDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// The result is false unless m_oncutDelegate is assigned, in which case its return value
        /// is passed back as is.
        /// </summary>
        public bool oncut()
        {
            bool functionReturnValue = false;
            if (null != m_oncutDelegate)
           	{
           		functionReturnValue = m_oncutDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Follows the default-false pattern; the result is whatever m_onbeforecopyDelegate
        /// returns, or false if it is unset.
        /// </summary>
        public bool onbeforecopy()
        {
            bool functionReturnValue = false;
            if (null != m_onbeforecopyDelegate)
           	{
           		functionReturnValue = m_onbeforecopyDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_oncopyDelegate's result, or false when no handler is assigned.
        /// </summary>
        public bool oncopy()
        {
            bool functionReturnValue = false;
            if (null != m_oncopyDelegate)
           	{
           		functionReturnValue = m_oncopyDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_onbeforepasteDelegate's result, or false when no handler is assigned.
        /// </summary>
        public bool onbeforepaste()
        {
            bool functionReturnValue = false;
            if (null != m_onbeforepasteDelegate)
           	{
           		functionReturnValue = m_onbeforepasteDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_onpasteDelegate's result, or false when the field is null.
        /// </summary>
        public bool onpaste()
        {
            bool functionReturnValue = false;
            if (null != m_onpasteDelegate)
           	{
           		functionReturnValue = m_onpasteDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_oncontextmenuDelegate's result, or false when the field is null.
        /// </summary>
        public bool oncontextmenu()
        {
            bool functionReturnValue = false;
            if (null != m_oncontextmenuDelegate)
           	{
           		functionReturnValue = m_oncontextmenuDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Void handlers from here through onpage only forward the call when their field is set. An
        /// exception thrown by the delegate is not caught here, so it reaches the caller.
        /// </summary>
        public void onrowsdelete()
        {
            if (null != m_onrowsdeleteDelegate)
           	{
           		m_onrowsdeleteDelegate();
           	}
           	
        }

        public void onrowsinserted()
        {
            if (null != m_onrowsinsertedDelegate)
           	{
           		m_onrowsinsertedDelegate();
           	}
           	
        }

        public void oncellchange()
        {
            if (null != m_oncellchangeDelegate)
           	{
           		m_oncellchangeDelegate();
           	}
           	
        }

        /// <summary>
        /// Checking the field before each call lets handlers be assigned or cleared at any time
        /// after construction. Each call reads the field's current value.
        /// </summary>
        public void onreadystatechange()
        {
            if (null != m_onreadystatechangeDelegate)
           	{
           		m_onreadystatechangeDelegate();
           	}
           	
        }

        public void onbeforeeditfocus()
        {
            if (null != m_onbeforeeditfocusDelegate)
           	{
           		m_onbeforeeditfocusDelegate();
           	}
           	
        }

        public void onlayoutcomplete()
        {
            if (null != m_onlayoutcompleteDelegate)
           	{
           		m_onlayoutcompleteDelegate();
           	}
           	
        }

        public void onpage()
        {
            if (null != m_onpageDelegate)
           	{
           		m_onpageDelegate();
           	}
           	
        }

        /// <summary>
        /// This bool handler and onbeforeactivate below follow the default-false pattern. Each
        /// reflects only its own field, so the two results are independent.
        /// </summary>
        public bool onbeforedeactivate()
        {
            bool functionReturnValue = false;
            if (null != m_onbeforedeactivateDelegate)
           	{
           		functionReturnValue = m_onbeforedeactivateDelegate();
           	}
           	
            return functionReturnValue;
        }

        public bool onbeforeactivate()
        {
            bool functionReturnValue = false;
            if (null != m_onbeforeactivateDelegate)
           	{
           		functionReturnValue = m_onbeforeactivateDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// The move, resize and mouse-enter or mouse-leave handlers mix the two shapes.
        /// onmovestart, onresizestart and onmousewheel return bool; the rest are void.
        /// </summary>
        public void onmove()
        {
            if (null != m_onmoveDelegate)
           	{
           		m_onmoveDelegate();
           	}
           	
        }

        /// <summary>
        /// Returns m_oncontrolselectDelegate's result, or false when the field is null.
        /// </summary>
        public bool oncontrolselect()
        {
            bool functionReturnValue = false;
            if (null != m_oncontrolselectDelegate)
           	{
           		functionReturnValue = m_oncontrolselectDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_onmovestartDelegate's result, or false when the field is null. The matching
        /// onmoveend below is void and returns nothing.
        /// </summary>
        public bool onmovestart()
        {
            bool functionReturnValue = false;
            if (null != m_onmovestartDelegate)
           	{
           		functionReturnValue = m_onmovestartDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void onmoveend()
        {
            if (null != m_onmoveendDelegate)
           	{
           		m_onmoveendDelegate();
           	}
           	
        }

        /// <summary>
        /// Returns m_onresizestartDelegate's result, or false when the field is null. onresizeend
        /// below is void.
        /// </summary>
        public bool onresizestart()
        {
            bool functionReturnValue = false;
            if (null != m_onresizestartDelegate)
           	{
           		functionReturnValue = m_onresizestartDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void onresizeend()
        {
            if (null != m_onresizeendDelegate)
           	{
           		m_onresizeendDelegate();
           	}
           	
        }

        public void onmouseenter()
        {
            if (null != m_onmouseenterDelegate)
           	{
           		m_onmouseenterDelegate();
           	}
           	
        }

        public void onmouseleave()
        {
            if (null != m_onmouseleaveDelegate)
           	{
           		m_onmouseleaveDelegate();
           	}
           	
        }

        /// <summary>
        /// onmousewheel is the only bool-returning method among the mouse handlers. The other mouse
        /// methods are void and ignore any handler result.
        /// </summary>
        public bool onmousewheel()
        {
            bool functionReturnValue = false;
            if (null != m_onmousewheelDelegate)
           	{
           		functionReturnValue = m_onmousewheelDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// The activate, deactivate, focus and error handlers here are void, so an unset field
        /// simply skips the call.
        /// </summary>
        public void onactivate()
        {
            if (null != m_onactivateDelegate)
           	{
           		m_onactivateDelegate();
           	}
           	
        }

        public void ondeactivate()
        {
            if (null != m_ondeactivateDelegate)
           	{
           		m_ondeactivateDelegate();
           	}
           	
        }

        public void onfocusin()
        {
            if (null != m_onfocusinDelegate)
           	{
           		m_onfocusinDelegate();
           	}
           	
        }

        public void onfocusout()
        {
            if (null != m_onfocusoutDelegate)
           	{
           		m_onfocusoutDelegate();
           	}
           	
        }

        public void onerror()
        {
            if (null != m_onerrorDelegate)
           	{
           		m_onerrorDelegate();
           	}
           	
        }

        /// <summary>
        /// onhelp, onclick, ondblclick and onkeypress return bool with a default of false. The
        /// key-down and key-up handlers that follow are void.
        /// </summary>
        public bool onhelp()
        {
            bool functionReturnValue = false;
            if (null != m_onhelpDelegate)
           	{
           		functionReturnValue = m_onhelpDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_onclickDelegate's result, or false when no handler is assigned.
        /// </summary>
        public bool onclick()
        {
            bool functionReturnValue = false;
            if (null != m_onclickDelegate)
           	{
           		functionReturnValue = m_onclickDelegate();
           	}
           	
            return functionReturnValue;
        }

        public bool ondblclick()
        {
            bool functionReturnValue = false;
            if (null != m_ondblclickDelegate)
           	{
           		functionReturnValue = m_ondblclickDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// onkeypress returns the delegate's result. onkeydown and onkeyup below do not.
        /// </summary>
        public bool onkeypress()
        {
            bool functionReturnValue = false;
            if (null != m_onkeypressDelegate)
           	{
           		functionReturnValue = m_onkeypressDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void onkeydown()
        {
            if (null != m_onkeydownDelegate)
           	{
           		m_onkeydownDelegate();
           	}
           	
        }

        public void onkeyup()
        {
            if (null != m_onkeyupDelegate)
           	{
           		m_onkeyupDelegate();
           	}
           	
        }

        /// <summary>
        /// Mouse movement and button handlers from here through onmouseup are void and only forward
        /// the call.
        /// </summary>
        public void onmouseout()
        {
            if (null != m_onmouseoutDelegate)
           	{
           		m_onmouseoutDelegate();
           	}
           	
        }

        public void onmouseover()
        {
            if (null != m_onmouseoverDelegate)
           	{
           		m_onmouseoverDelegate();
           	}
           	
        }

        public void onmousemove()
        {
            if (null != m_onmousemoveDelegate)
           	{
           		m_onmousemoveDelegate();
           	}
           	
        }

        public void onmousedown()
        {
            if (null != m_onmousedownDelegate)
           	{
           		m_onmousedownDelegate();
           	}
           	
        }

        public void onmouseup()
        {
            if (null != m_onmouseupDelegate)
           	{
           		m_onmouseupDelegate();
           	}
           	
        }

        /// <summary>
        /// Returns m_onselectstartDelegate's result, or false when the field is null.
        /// </summary>
        public bool onselectstart()
        {
            bool functionReturnValue = false;
            if (null != m_onselectstartDelegate)
           	{
           		functionReturnValue = m_onselectstartDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void onfilterchange()
        {
            if (null != m_onfilterchangeDelegate)
           	{
           		m_onfilterchangeDelegate();
           	}
           	
        }

        /// <summary>
        /// Returns m_ondragstartDelegate's result, or false when the field is null. Related drag
        /// handlers appear further down: ondrag, ondragenter and ondragover return bool, and
        /// ondragend is void.
        /// </summary>
        public bool ondragstart()
        {
            bool functionReturnValue = false;
            if (null != m_ondragstartDelegate)
           	{
           		functionReturnValue = m_ondragstartDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// onbeforeupdate, onerrorupdate and onrowexit return bool with a default of false.
        /// onafterupdate, onrowenter and the data-set handlers are void.
        /// </summary>
        public bool onbeforeupdate()
        {
            bool functionReturnValue = false;
            if (null != m_onbeforeupdateDelegate)
           	{
           		functionReturnValue = m_onbeforeupdateDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void onafterupdate()
        {
            if (null != m_onafterupdateDelegate)
           	{
           		m_onafterupdateDelegate();
           	}
           	
        }

        public bool onerrorupdate()
        {
            bool functionReturnValue = false;
            if (null != m_onerrorupdateDelegate)
           	{
           		functionReturnValue = m_onerrorupdateDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_onrowexitDelegate's result, or false when the field is null.
        /// </summary>
        public bool onrowexit()
        {
            bool functionReturnValue = false;
            if (null != m_onrowexitDelegate)
           	{
           		functionReturnValue = m_onrowexitDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void onrowenter()
        {
            if (null != m_onrowenterDelegate)
           	{
           		m_onrowenterDelegate();
           	}
           	
        }

        /// <summary>
        /// The data-set, capture, property, scroll, focus, blur and resize handlers through
        /// onresize are void and only forward the call.
        /// </summary>
        public void ondatasetchanged()
        {
            if (null != m_ondatasetchangedDelegate)
           	{
           		m_ondatasetchangedDelegate();
           	}
           	
        }

        public void ondataavailable()
        {
            if (null != m_ondataavailableDelegate)
           	{
           		m_ondataavailableDelegate();
           	}
           	
        }

        public void ondatasetcomplete()
        {
            if (null != m_ondatasetcompleteDelegate)
           	{
           		m_ondatasetcompleteDelegate();
           	}
           	
        }

        public void onlosecapture()
        {
            if (null != m_onlosecaptureDelegate)
           	{
           		m_onlosecaptureDelegate();
           	}
           	
        }

        public void onpropertychange()
        {
            if (null != m_onpropertychangeDelegate)
           	{
           		m_onpropertychangeDelegate();
           	}
           	
        }

        public void onscroll()
        {
            if (null != m_onscrollDelegate)
           	{
           		m_onscrollDelegate();
           	}
           	
        }

        public void onfocus()
        {
            if (null != m_onfocusDelegate)
           	{
           		m_onfocusDelegate();
           	}
           	
        }

        public void onblur()
        {
            if (null != m_onblurDelegate)
           	{
           		m_onblurDelegate();
           	}
           	
        }

        public void onresize()
        {
            if (null != m_onresizeDelegate)
           	{
           		m_onresizeDelegate();
           	}
           	
        }

        /// <summary>
        /// Returns m_ondragDelegate's result, or false when the field is null.
        /// </summary>
        public bool ondrag()
        {
            bool functionReturnValue = false;
            if (null != m_ondragDelegate)
           	{
           		functionReturnValue = m_ondragDelegate();
           	}
           	
            return functionReturnValue;
        }

        public void ondragend()
        {
            if (null != m_ondragendDelegate)
           	{
           		m_ondragendDelegate();
           	}
           	
        }

        /// <summary>
        /// Returns m_ondragenterDelegate's result, or false when the field is null.
        /// </summary>
        public bool ondragenter()
        {
            bool functionReturnValue = false;
            if (null != m_ondragenterDelegate)
           	{
           		functionReturnValue = m_ondragenterDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Returns m_ondragoverDelegate's result, or false when no handler is assigned.
        /// </summary>
        public bool ondragover()
        {
            bool functionReturnValue = false;
            if (null != m_ondragoverDelegate)
           	{
           		functionReturnValue = m_ondragoverDelegate();
           	}
           	
            return functionReturnValue;
        }

        /// <summary>
        /// Because the constructor is internal, only code in the same assembly can create the
        /// helper. It starts every delegate field at null, so each void method does nothing and
        /// each bool method returns false until a handler is assigned.
        /// </summary>
        internal HTMLScriptEvents_SinkHelper()
        {
        	// None of the handler methods above read m_dwCookie; the constructor starts it at
        	// zero.
        	m_dwCookie = 0;
        	// The fields are cleared in the same order as the methods above. When adding a
        	// handler, declare its field, clear it here and add a dispatch method so all three
        	// stay in step.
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
        	// Last field cleared. The assignments don't depend on each other, so their order has
        	// no effect on the starting state.
        	m_ondragoverDelegate = null;
        }
    }
}
