/*
 * Audio host APIs numbered from zero: NA is 0 and AAudio 6.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum HostAPI {
        NA,
        WMME,
        WASAPI,
        Pulse,
        CoreAudio,
        OpenSLES,
        AAudio,
    }
}
