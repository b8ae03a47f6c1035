/*
 * Names two switch states; Off is 0, so an uninitialized SwitchState reads as Off.
 */
namespace App.Protection
{
    internal enum SwitchState
    {
        Off = 0,
        On = 1
    }
}
