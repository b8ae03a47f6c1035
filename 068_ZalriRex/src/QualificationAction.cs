namespace ZalriRex
{
    /// <summary>
    /// What the dialer does with a contact after a qualification or a callback rule action
    /// (Qualification.Action, CallbackRuleAction.Action, EnumQualificationActions). The first members
    /// keep the order of the agent client's Belnolia.Client.QualificationAction; the script and dialer
    /// spellings of the same actions share their values, their own actions follow.
    /// </summary>
    public enum QualificationAction
    {
        None = 0,
        DoNotRetry = 1,
        RetryAt = 2,
        RetryNotBefore = 3,
        Callback = 4,
        ScheduledCallback = Callback,
        TargetedCallback = 5,
        AgentScheduledCallback = TargetedCallback,
        ChangeActivity = 6,
        BlackList = 7,
        Cancel = 8,
        OriginalAttempts = 9,
        NextAttempts = 10,
        GenericAttempts = 11,
        ImmediateCallback = 12,
        InMinutesCallback = 13,
        NotUsed1 = 14,
    }
}
