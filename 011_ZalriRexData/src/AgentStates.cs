namespace ZalriRex.Data
{
    /// <summary>
    /// Undefined is zero, so an unset field reads as Undefined. Existing numbers must not change.
    /// </summary>
    public enum AgentStates
    {
        Undefined = 0,
        Off = 1,
        Login = 2,
        Pause = 3,
        Waiting = 4,
        OnLine = 5,
        WrapUp = 6,
        Logout = 7,
        Supervision = 8,
        Preview = 9,
        WaitingForVoice = 10,
        QualityControl = 11,
        Administration = 12,
        Reporting = 13,
        Alerting = 14,
    }

}
