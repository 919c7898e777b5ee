/*
 * Registry change-notification filter flags as powers of two, so they combine with bitwise OR,
 * e.g. Key | Value = 5.
 */
using System;

namespace Alririo.CareCenter.ACCUtilities
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
}
