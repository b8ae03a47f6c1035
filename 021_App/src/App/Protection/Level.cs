/*
 * Ranks three levels as integers 0 to 2, so Low < Medium < High when compared.
 */
namespace App.Protection
{
    internal enum Level
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
