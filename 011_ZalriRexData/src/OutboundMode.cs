namespace ZalriRex.Data
{
    /// <summary>
    /// Dialing mode of an outbound contact; 1 to 9 in the order ConvertList maps them. The other
    /// spellings the tree uses share the value of their mode.
    /// </summary>
    public enum OutboundMode
    {
        Undefined = 0,
        CallbacksOnly = 1,
        Callback = CallbacksOnly,
        Preview = 2,
        PREVIEW = Preview,
        Progressive = 3,
        ProgressiveMode = Progressive,
        Power = 4,
        PowerMode = Power,
        Predictive = 5,
        Fixed = 6,
        RestrictedPower = 7,
        Search = 8,
        Workflow = 9,
        TrialDialing = 10,
    }
}
