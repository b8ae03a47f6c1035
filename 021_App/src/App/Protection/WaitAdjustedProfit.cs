/*
 * Declares a callback that takes an initial profit and a wait duration and returns a float.
 */
namespace App.Protection
{
    internal delegate float WaitAdjustedProfit(float initialProfit, float waitDuration);
}
