namespace Belnolia.Api
{
    /// <summary>
    /// The contact's voice menu fields on the dispatcher (key = member name). The values run from 0 without
    /// gaps: they index the values GetItemData gives back for the keys of all members in order.
    /// </summary>
    internal enum LegacyCRIVIRNaming
    {
        CRIVRqueue,
        CRIVRVoicemail,
        CRIVRpositive,
        CRIVRmenu,
        CRIVRlqd,
        CRIVRactivity,
        CRIVRmusic,
        CRIVRdrop,
        CRIVRletdrop,
        CRIVRcallbackNr,
        CRIVRcallbackDate,
        CRIVRcallbackTime,
        CRIVRenqueue,
        CRIVRprof,
        CRIVRwait,
        CRIVRstate,
        CRIVRend,
        CRIVRskills,
        CRIVRlan,
        CRIVRplanning,
        CRIVRclosedActionType,
        CRIVRclosedActionParam,
        CRIVRclosedActionRerouteParam,
        CRIVRoverflow,
        CRIVRoverflowActionType,
        CRIVRoverflowActionParam,
        CRIVRoverflowActionRerouteParam,
    }

    /// <summary>
    /// The call parameters on the dispatcher (key = "x-cr-" + member name), indexed after the CRIVR fields.
    /// </summary>
    internal enum LegacyXCRNaming
    {
        acc,
        act,
        actlan,
        ani,
        cid,
        dnis,
        ivr,
        ivrcfg,
        lan,
        mon,
        prevact,
        prevcon,
        prov,
    }

    /// <summary>
    /// The contact's routing fields on the dispatcher (key = "@@" + member name).
    /// </summary>
    internal enum LegacyAtAtNaming
    {
        Skills,
        Language,
    }
}
