/*
 * Camera sensor positions numbered from zero: NA is 0 and Front 2.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum CameraSensorLocation {
        NA,
        Back,
        Front,
    }
}
