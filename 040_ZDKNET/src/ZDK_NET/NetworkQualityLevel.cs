using System.Runtime.CompilerServices;
namespace ZDK_NET {
    /// <summary>
    /// Pending is 0, below None at 1; order is not pure quality rank.
    /// </summary>
    public enum NetworkQualityLevel {
        Pending,
        None,
        VeryBad,
        Bad,
        Normal,
        Perfect,
        // The spellings of the SDK version the softphone (036) was written for.
        VeryPoor = VeryBad,
        Poor = Bad,
        Average = Normal,
        VeryGood = Perfect,
        Worst = Perfect + 1,
    }
}
