/*
 * Receives HTML label event notifications through the mshtml.HTMLLabelEvents interface and passes
 * each one to its own delegate field. Every event method reads its matching m_<event>Delegate
 * field and invokes it when the field is set; otherwise it does nothing. Void methods just run the
 * handler. Bool methods pass the handler's result back to the caller and report false when no
 * handler is stored. The internal constructor starts the helper with m_dwCookie at zero and every
 * delegate field null, so a new instance does nothing until its fields are assigned.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed partial class HTMLLabelEvents_SinkHelper : mshtml.HTMLLabelEvents
	{
		/// <summary>
		/// This is a void event. The null check stops an unset field from throwing
		/// NullReferenceException. With no handler stored, the call returns without doing anything.
		/// </summary>
		public void ondragleave()
		{
			if (m_ondragleaveDelegate != null)
			{
				m_ondragleaveDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a bool event. When a handler is stored, its result is returned as-is. With no
		/// handler, default(bool) is returned. For example, a handler returning true makes this
		/// return true, and an empty field makes it return false.
		/// </summary>
		public bool ondrop()
		{
			// The local holds the handler's result only so it can be returned. On the no-handler
			// path it is never assigned or read.
			bool ondropRetValue;
			if (m_ondropDelegate != null)
			{
				ondropRetValue = m_ondropDelegate();
				return ondropRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// This follows the same pattern as ondrop. Each bool method from here through onpaste
		/// differs only in the delegate field it reads.
		/// </summary>
		public bool onbeforecut()
		{
			bool onbeforecutRetValue;
			if (m_onbeforecutDelegate != null)
			{
				onbeforecutRetValue = m_onbeforecutDelegate();
				return onbeforecutRetValue;
			}

			return default(bool);
		}

		public bool oncut()
		{
			bool oncutRetValue;
			if (m_oncutDelegate != null)
			{
				oncutRetValue = m_oncutDelegate();
				return oncutRetValue;
			}

			return default(bool);
		}

		public bool onbeforecopy()
		{
			bool onbeforecopyRetValue;
			if (m_onbeforecopyDelegate != null)
			{
				onbeforecopyRetValue = m_onbeforecopyDelegate();
				return onbeforecopyRetValue;
			}

			return default(bool);
		}

		public bool oncopy()
		{
			bool oncopyRetValue;
			if (m_oncopyDelegate != null)
			{
				oncopyRetValue = m_oncopyDelegate();
				return oncopyRetValue;
			}

			return default(bool);
		}

		public bool onbeforepaste()
		{
			bool onbeforepasteRetValue;
			if (m_onbeforepasteDelegate != null)
			{
				onbeforepasteRetValue = m_onbeforepasteDelegate();
				return onbeforepasteRetValue;
			}

			return default(bool);
		}

		public bool onpaste()
		{
			bool onpasteRetValue;
			if (m_onpasteDelegate != null)
			{
				onpasteRetValue = m_onpasteDelegate();
				return onpasteRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// Like every other bool method, this returns false when its field is null. The caller
		/// cannot tell an absent handler from one that returned false.
		/// </summary>
		public bool oncontextmenu()
		{
			bool oncontextmenuRetValue;
			if (m_oncontextmenuDelegate != null)
			{
				oncontextmenuRetValue = m_oncontextmenuDelegate();
				return oncontextmenuRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// The row and cell events from here through oncellchange are void. Whatever the handler
		/// does, nothing flows back to the caller.
		/// </summary>
		public void onrowsdelete()
		{
			if (m_onrowsdeleteDelegate != null)
			{
				m_onrowsdeleteDelegate();
				return;
			}
		}

		public void onrowsinserted()
		{
			if (m_onrowsinsertedDelegate != null)
			{
				m_onrowsinsertedDelegate();
				return;
			}
		}

		public void oncellchange()
		{
			if (m_oncellchangeDelegate != null)
			{
				m_oncellchangeDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a void method with the same shape as ondragleave. It invokes the handler once
		/// and returns early, but the early return changes nothing because the method ends there
		/// anyway.
		/// </summary>
		public void onreadystatechange()
		{
			if (m_onreadystatechangeDelegate != null)
			{
				m_onreadystatechangeDelegate();
				return;
			}
		}

		public void onbeforeeditfocus()
		{
			if (m_onbeforeeditfocusDelegate != null)
			{
				m_onbeforeeditfocusDelegate();
				return;
			}
		}

		public void onlayoutcomplete()
		{
			if (m_onlayoutcompleteDelegate != null)
			{
				m_onlayoutcompleteDelegate();
				return;
			}
		}

		public void onpage()
		{
			if (m_onpageDelegate != null)
			{
				m_onpageDelegate();
				return;
			}
		}

		/// <summary>
		/// A C# delegate field can hold several handlers combined together. If it does, each is
		/// invoked in order and only the last handler's bool is returned here.
		/// </summary>
		public bool onbeforedeactivate()
		{
			bool onbeforedeactivateRetValue;
			if (m_onbeforedeactivateDelegate != null)
			{
				onbeforedeactivateRetValue = m_onbeforedeactivateDelegate();
				return onbeforedeactivateRetValue;
			}

			return default(bool);
		}

		public bool onbeforeactivate()
		{
			bool onbeforeactivateRetValue;
			if (m_onbeforeactivateDelegate != null)
			{
				onbeforeactivateRetValue = m_onbeforeactivateDelegate();
				return onbeforeactivateRetValue;
			}

			return default(bool);
		}

		public void onmove()
		{
			if (m_onmoveDelegate != null)
			{
				m_onmoveDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a bool method. A stored handler decides the returned value, and false is used
		/// when none is stored.
		/// </summary>
		public bool oncontrolselect()
		{
			bool oncontrolselectRetValue;
			if (m_oncontrolselectDelegate != null)
			{
				oncontrolselectRetValue = m_oncontrolselectDelegate();
				return oncontrolselectRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// This is the bool event for the start of a move. The matching onmove and onmoveend below
		/// are void, so only this one passes a result back.
		/// </summary>
		public bool onmovestart()
		{
			bool onmovestartRetValue;
			if (m_onmovestartDelegate != null)
			{
				onmovestartRetValue = m_onmovestartDelegate();
				return onmovestartRetValue;
			}

			return default(bool);
		}

		public void onmoveend()
		{
			if (m_onmoveendDelegate != null)
			{
				m_onmoveendDelegate();
				return;
			}
		}

		/// <summary>
		/// This is the bool event for the start of a resize. The matching onresizeend is void.
		/// </summary>
		public bool onresizestart()
		{
			bool onresizestartRetValue;
			if (m_onresizestartDelegate != null)
			{
				onresizestartRetValue = m_onresizestartDelegate();
				return onresizestartRetValue;
			}

			return default(bool);
		}

		public void onresizeend()
		{
			if (m_onresizeendDelegate != null)
			{
				m_onresizeendDelegate();
				return;
			}
		}

		public void onmouseenter()
		{
			if (m_onmouseenterDelegate != null)
			{
				m_onmouseenterDelegate();
				return;
			}
		}

		public void onmouseleave()
		{
			if (m_onmouseleaveDelegate != null)
			{
				m_onmouseleaveDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a bool event. The mouse-wheel handler's return value reaches the caller
		/// directly, and it is false if the field is empty.
		/// </summary>
		public bool onmousewheel()
		{
			bool onmousewheelRetValue;
			if (m_onmousewheelDelegate != null)
			{
				onmousewheelRetValue = m_onmousewheelDelegate();
				return onmousewheelRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// The activation and focus events from here through onfocusout are all void. They only
		/// invoke their handlers when those are set.
		/// </summary>
		public void onactivate()
		{
			if (m_onactivateDelegate != null)
			{
				m_onactivateDelegate();
				return;
			}
		}

		public void ondeactivate()
		{
			if (m_ondeactivateDelegate != null)
			{
				m_ondeactivateDelegate();
				return;
			}
		}

		public void onfocusin()
		{
			if (m_onfocusinDelegate != null)
			{
				m_onfocusinDelegate();
				return;
			}
		}

		public void onfocusout()
		{
			if (m_onfocusoutDelegate != null)
			{
				m_onfocusoutDelegate();
				return;
			}
		}

		public bool onhelp()
		{
			bool onhelpRetValue;
			if (m_onhelpDelegate != null)
			{
				onhelpRetValue = m_onhelpDelegate();
				return onhelpRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// Click, double-click and keypress are bool methods. Each returns its handler's result, or
		/// false with no handler.
		/// </summary>
		public bool onclick()
		{
			bool onclickRetValue;
			if (m_onclickDelegate != null)
			{
				onclickRetValue = m_onclickDelegate();
				return onclickRetValue;
			}

			return default(bool);
		}

		public bool ondblclick()
		{
			bool ondblclickRetValue;
			if (m_ondblclickDelegate != null)
			{
				ondblclickRetValue = m_ondblclickDelegate();
				return ondblclickRetValue;
			}

			return default(bool);
		}

		public bool onkeypress()
		{
			bool onkeypressRetValue;
			if (m_onkeypressDelegate != null)
			{
				onkeypressRetValue = m_onkeypressDelegate();
				return onkeypressRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// The key and mouse events from here through onmouseup are void. Their handlers' outcomes
		/// never reach the event source through this class.
		/// </summary>
		public void onkeydown()
		{
			if (m_onkeydownDelegate != null)
			{
				m_onkeydownDelegate();
				return;
			}
		}

		public void onkeyup()
		{
			if (m_onkeyupDelegate != null)
			{
				m_onkeyupDelegate();
				return;
			}
		}

		public void onmouseout()
		{
			if (m_onmouseoutDelegate != null)
			{
				m_onmouseoutDelegate();
				return;
			}
		}

		public void onmouseover()
		{
			if (m_onmouseoverDelegate != null)
			{
				m_onmouseoverDelegate();
				return;
			}
		}

		public void onmousemove()
		{
			if (m_onmousemoveDelegate != null)
			{
				m_onmousemoveDelegate();
				return;
			}
		}

		public void onmousedown()
		{
			if (m_onmousedownDelegate != null)
			{
				m_onmousedownDelegate();
				return;
			}
		}

		public void onmouseup()
		{
			if (m_onmouseupDelegate != null)
			{
				m_onmouseupDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a bool event. It returns the stored handler's result, or false if the field is
		/// null.
		/// </summary>
		public bool onselectstart()
		{
			bool onselectstartRetValue;
			if (m_onselectstartDelegate != null)
			{
				onselectstartRetValue = m_onselectstartDelegate();
				return onselectstartRetValue;
			}

			return default(bool);
		}

		public void onfilterchange()
		{
			if (m_onfilterchangeDelegate != null)
			{
				m_onfilterchangeDelegate();
				return;
			}
		}

		/// <summary>
		/// This is the bool event for the start of a drag. The later ondrag, ondragenter and
		/// ondragover methods also return bool, while ondragend and ondragleave are void.
		/// </summary>
		public bool ondragstart()
		{
			bool ondragstartRetValue;
			if (m_ondragstartDelegate != null)
			{
				ondragstartRetValue = m_ondragstartDelegate();
				return ondragstartRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// The data-binding events alternate between bool and void. onbeforeupdate, onerrorupdate
		/// and onrowexit return a value, while onafterupdate and onrowenter do not.
		/// </summary>
		public bool onbeforeupdate()
		{
			bool onbeforeupdateRetValue;
			if (m_onbeforeupdateDelegate != null)
			{
				onbeforeupdateRetValue = m_onbeforeupdateDelegate();
				return onbeforeupdateRetValue;
			}

			return default(bool);
		}

		public void onafterupdate()
		{
			if (m_onafterupdateDelegate != null)
			{
				m_onafterupdateDelegate();
				return;
			}
		}

		public bool onerrorupdate()
		{
			bool onerrorupdateRetValue;
			if (m_onerrorupdateDelegate != null)
			{
				onerrorupdateRetValue = m_onerrorupdateDelegate();
				return onerrorupdateRetValue;
			}

			return default(bool);
		}

		public bool onrowexit()
		{
			bool onrowexitRetValue;
			if (m_onrowexitDelegate != null)
			{
				onrowexitRetValue = m_onrowexitDelegate();
				return onrowexitRetValue;
			}

			return default(bool);
		}

		public void onrowenter()
		{
			if (m_onrowenterDelegate != null)
			{
				m_onrowenterDelegate();
				return;
			}
		}

		/// <summary>
		/// The dataset events from here through ondatasetcomplete are void. Each only runs its own
		/// field's handler.
		/// </summary>
		public void ondatasetchanged()
		{
			if (m_ondatasetchangedDelegate != null)
			{
				m_ondatasetchangedDelegate();
				return;
			}
		}

		public void ondataavailable()
		{
			if (m_ondataavailableDelegate != null)
			{
				m_ondataavailableDelegate();
				return;
			}
		}

		public void ondatasetcomplete()
		{
			if (m_ondatasetcompleteDelegate != null)
			{
				m_ondatasetcompleteDelegate();
				return;
			}
		}

		/// <summary>
		/// The void events from here through onresize each check their own field, so a handler set
		/// for one event never runs for another.
		/// </summary>
		public void onlosecapture()
		{
			if (m_onlosecaptureDelegate != null)
			{
				m_onlosecaptureDelegate();
				return;
			}
		}

		public void onpropertychange()
		{
			if (m_onpropertychangeDelegate != null)
			{
				m_onpropertychangeDelegate();
				return;
			}
		}

		public void onscroll()
		{
			if (m_onscrollDelegate != null)
			{
				m_onscrollDelegate();
				return;
			}
		}

		public void onfocus()
		{
			if (m_onfocusDelegate != null)
			{
				m_onfocusDelegate();
				return;
			}
		}

		public void onblur()
		{
			if (m_onblurDelegate != null)
			{
				m_onblurDelegate();
				return;
			}
		}

		public void onresize()
		{
			if (m_onresizeDelegate != null)
			{
				m_onresizeDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a bool event. It returns the drag handler's result, or false with no handler.
		/// </summary>
		public bool ondrag()
		{
			bool ondragRetValue;
			if (m_ondragDelegate != null)
			{
				ondragRetValue = m_ondragDelegate();
				return ondragRetValue;
			}

			return default(bool);
		}

		public void ondragend()
		{
			if (m_ondragendDelegate != null)
			{
				m_ondragendDelegate();
				return;
			}
		}

		/// <summary>
		/// This is a bool event. It returns the handler's result for drag enter, or false when the
		/// field is null.
		/// </summary>
		public bool ondragenter()
		{
			bool ondragenterRetValue;
			if (m_ondragenterDelegate != null)
			{
				ondragenterRetValue = m_ondragenterDelegate();
				return ondragenterRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// This is the last event method and has the same bool pattern. It returns the handler's
		/// value, or false when none is stored.
		/// </summary>
		public bool ondragover()
		{
			bool ondragoverRetValue;
			if (m_ondragoverDelegate != null)
			{
				ondragoverRetValue = m_ondragoverDelegate();
				return ondragoverRetValue;
			}

			return default(bool);
		}

		/// <summary>
		/// The constructor is internal, so only code in the same assembly can create a helper. It
		/// assigns the cookie and every delegate field explicitly. C# would already give them 0 and
		/// null, so these lines just spell out the starting state: no handler stored, void events
		/// do nothing, and bool events report false.
		/// </summary>
		internal HTMLLabelEvents_SinkHelper()
		{
			// m_dwCookie is set to zero here, before any delegate field is assigned.
			m_dwCookie = 0;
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
			// This is the last field reset. The order follows the event methods above and has no
			// effect on behavior.
			m_ondragoverDelegate = null;
		}
	}
}
