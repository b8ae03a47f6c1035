/*
 * Gain control modes numbered from zero, with Off as 0 and Hardware as 5.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AutomaticGainControlType {
        Off,
        SoftwareAnalog,
        SoftwareDigitalV1,
        SoftwareDigitalV2,
        SoftwareHybrid,
        Hardware,
    }
}
