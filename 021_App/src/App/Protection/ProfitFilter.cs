/*
 * Declares a callback that takes one float profit and returns a float.
 */
namespace App.Protection
{
    internal delegate float ProfitFilter(float Profit);
}
