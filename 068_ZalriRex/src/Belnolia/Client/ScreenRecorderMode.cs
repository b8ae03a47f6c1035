namespace Belnolia.Client
{
    /// <summary>
    /// When the agent's screen is recorded (Setting, Campaign and activity ScreenRecording). The admin
    /// takes the highest value of the three levels, PowerOnly at any level winning, so the values rank
    /// the modes. The admin's two renderings spell Unknown/PowerOnly as Default/Never.
    /// </summary>
    public enum ScreenRecorderMode
    {
        Unknown = 0,
        Default = Unknown,
        RecordIfPossible = 1,
        PowerOnly = 2,
        Never = PowerOnly,
    }
}
