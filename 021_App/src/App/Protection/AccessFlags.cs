/*
 * Combines three power-of-two options bitwise through [Flags]; None means no option is set.
 */
namespace App.Protection
{
    using System;

    [Flags]
    internal enum AccessFlags
    {
        None = 0,
        OptionOne = 1,
        OptionTwo = 2,
        OptionThree = 4
    }
}
