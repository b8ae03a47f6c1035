/*
 * Recording file formats numbered from zero: WAV is 0 and MP3 1.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioFileFormat {
        WAV,
        MP3,
    }
}
