/*
 * DTMF tones numbered so that each digit's value equals the digit itself; Asterisk is 10, Pound
 * 11, A to D 12 to 15, and Backslash 16.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum DTMFCodes {
        Digit0,
        Digit1,
        Digit2,
        Digit3,
        Digit4,
        Digit5,
        Digit6,
        Digit7,
        Digit8,
        Digit9,
        Asterisk,
        Pound,
        A,
        B,
        C,
        D,
        Backslash,
    }
}
