/*
 * Value types an extension parameter can declare; STRING is an alias with the same value as
 * String.
 */
using System;

namespace Belnolia.Applications.AgentExtensions
{
    public enum SimpleDataType
    {
        String,
        STRING = String,
        Int,
        Float,
        DateTime
    }
}
