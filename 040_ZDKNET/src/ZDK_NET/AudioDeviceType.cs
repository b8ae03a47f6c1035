using System.Runtime.CompilerServices;
namespace ZDK_NET {
    /// <summary>
    /// Values count up from zero; Unknown comes last at 3.
    /// </summary>
    public enum AudioDeviceType {
        Input,
        Output,
        InputAndOutput,
        Unknown,
        // The spellings of the SDK version the softphone (036) was written for.
        Both = InputAndOutput,
        Virtual = Unknown + 1,
    }
}
