namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The controller's names for the recording mode flags (RecordingSettings.Mode &amp; X): recording
    /// made at the end of the call or at the consultation, and the single-file mode.
    /// </summary>
    public static class RecordingModeFlags
    {
        public const RecordingMode TransferForMoreExtensiveRecording = RecordingMode.CALL_END;
        public const RecordingMode RecordingStartOnConsultationMade = RecordingMode.CONSULT;
        public const RecordingMode ConsiderSingleFileRecordingMode = RecordingMode.SingleFile;
    }

    /// <summary>
    /// The other names the controller gives the recording mode flags that keep a call from being
    /// recorded when an agent takes it (the 0x1 and 0x8 bits its offer handler tests).
    /// </summary>
    public static class DebugMode
    {
        public const RecordingMode FlowDirection = RecordingMode.CALL_END;
        public const RecordingMode DoNotRecord = RecordingMode.Session;
    }
}
