/*
 * Bit flags that combine with |; None (0) means no option.
 */
using System;

namespace Belnolia.Applications
{
    [Flags]
    public enum LoginOptions 
        {
        None = 0,
        IntegratedAuthentication = 1,
        UseComputerName = 2,
        }
}
