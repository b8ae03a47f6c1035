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
    }
}
