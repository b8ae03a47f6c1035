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
    }
}
