/*
 * Declares the managed view of a COM dispatch-only event interface for anchor elements, which a
 * sink class implements so that the COM event source can call back once per event. Calls arrive
 * through IDispatch.Invoke carrying a DispId, and the runtime matches that id to the member
 * bearing the same DispId attribute rather than going by name or declaration order. Members
 * declared bool pass a value back to the caller, while the void ones give the source nothing back.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The Guid identifies the event interface the COM source raises and must stay exactly as
    /// written for a sink to be hooked up to it. InterfaceType 2 marks the interface as
    /// IDispatch-only, and TypeLibType 0x1010 combines the hidden (0x10) and dispatchable (0x1000)
    /// type-library flags.
    /// </summary>
    [Guid("3050F29D-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeLibType((short) 0x1010)]
    [ComImport]
    [InterfaceType((short) 2)]
    public interface HTMLAnchorEvents
    {
        /// <summary>
        /// Because binding goes by DispId, members can be reordered or renamed without effect, but
        /// editing a DispId detaches that handler from its event.
        /// </summary>
        [DispId(-2147418102), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onhelp();
        /// <summary>
        /// The ids -600 to -607, together with -609 further down, are the standard OLE stock-event
        /// identifiers for click, double-click, key, mouse-button, mouse-move and ready-state
        /// events; they are shared across controls rather than specific to this interface.
        /// </summary>
        [DispId(-600), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onclick();
        /// <summary>
        /// PreserveSig keeps each declared signature as written, with no HRESULT rewriting, so a
        /// bool result travels back as the call's own return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-601)]
        bool ondblclick();
        [DispId(-603), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onkeypress();
        /// <summary>
        /// Unlike keypress, keydown and keyup are declared void, so a sink has no return channel
        /// for them. Switching a member between void and bool changes what the source receives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-602)]
        void onkeydown();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-604)]
        void onkeyup();
        [DispId(-2147418103), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onmouseout();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418104)]
        void onmouseover();
        [DispId(-606), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onmousemove();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-605)]
        void onmousedown();
        [DispId(-607), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onmouseup();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418100)]
        bool onselectstart();
        [DispId(-2147418095), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onfilterchange();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418101), PreserveSig]
        bool ondragstart();
        [DispId(-2147418108), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onbeforeupdate();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418107)]
        void onafterupdate();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418099), PreserveSig]
        bool onerrorupdate();
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418106)]
        bool onrowexit();
        [DispId(-2147418105), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onrowenter();
        [DispId(-2147418098), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void ondatasetchanged();
        [DispId(-2147418097), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void ondataavailable();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418096)]
        void ondatasetcomplete();
        [DispId(-2147418094), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onlosecapture();
        [DispId(-2147418093), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onpropertychange();
        /// <summary>
        /// The positive ids from here on (0x3f6 up to 0x419) need not be contiguous or follow
        /// declaration order; for example, onbeforeactivate at 0x417 sits between members at 0x40a
        /// and 0x40b.
        /// </summary>
        [DispId(0x3f6), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onscroll();
        /// <summary>
        /// onfocus and onblur carry the two lowest of the large negative ids, -2147418111 and
        /// -2147418112, whose hex bit patterns are 0x80010001 and 0x80010000. This shows that the
        /// order of the list is unrelated to the id values.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418111)]
        void onfocus();
        [DispId(-2147418112), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onblur();
        [DispId(0x3f8), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onresize();
        /// <summary>
        /// Within the drag group, ondrag, ondragenter, ondragover and ondrop return bool, while
        /// ondragend and ondragleave are void.
        /// </summary>
        [PreserveSig, DispId(-2147418092), MethodImpl(MethodImplOptions.InternalCall)]
        bool ondrag();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418091)]
        void ondragend();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418090)]
        bool ondragenter();
        [DispId(-2147418089), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool ondragover();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-2147418088)]
        void ondragleave();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418087), PreserveSig]
        bool ondrop();
        /// <summary>
        /// Each clipboard operation has a before-event and a main event, and all six members return
        /// bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418083), PreserveSig]
        bool onbeforecut();
        [DispId(-2147418086), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool oncut();
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418082)]
        bool onbeforecopy();
        [PreserveSig, DispId(-2147418085), MethodImpl(MethodImplOptions.InternalCall)]
        bool oncopy();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418081), PreserveSig]
        bool onbeforepaste();
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall), DispId(-2147418084)]
        bool onpaste();
        [PreserveSig, DispId(0x3ff), MethodImpl(MethodImplOptions.InternalCall)]
        bool oncontextmenu();
        /// <summary>
        /// The row and cell data-change notifications are void, so the handler's outcome is not
        /// reported back.
        /// </summary>
        [DispId(-2147418080), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onrowsdelete();
        [DispId(-2147418079), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onrowsinserted();
        [DispId(-2147418078), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void oncellchange();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(-609)]
        void onreadystatechange();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x403)]
        void onbeforeeditfocus();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x406)]
        void onlayoutcomplete();
        [DispId(0x407), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onpage();
        /// <summary>
        /// The before-activation and before-deactivation members return bool, whereas onactivate
        /// and ondeactivate further down are void.
        /// </summary>
        [DispId(0x40a), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onbeforedeactivate();
        [PreserveSig, DispId(0x417), MethodImpl(MethodImplOptions.InternalCall)]
        bool onbeforeactivate();
        [DispId(0x40b), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onmove();
        [DispId(0x40c), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool oncontrolselect();
        [DispId(0x40e), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onmovestart();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x40f)]
        void onmoveend();
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall), DispId(0x410)]
        bool onresizestart();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x411)]
        void onresizeend();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x412)]
        void onmouseenter();
        [DispId(0x413), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onmouseleave();
        /// <summary>
        /// onmousewheel returns bool even though the neighbouring onmouseenter and onmouseleave are
        /// void.
        /// </summary>
        [DispId(0x409), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        bool onmousewheel();
        [DispId(0x414), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onactivate();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x415)]
        void ondeactivate();
        [MethodImpl(MethodImplOptions.InternalCall), PreserveSig, DispId(0x418)]
        void onfocusin();
        /// <summary>
        /// Adding a member for another event requires the source's exact DispId; an event whose id
        /// matches no member here has no managed method to reach.
        /// </summary>
        [DispId(0x419), MethodImpl(MethodImplOptions.InternalCall), PreserveSig]
        void onfocusout();
    }
}
