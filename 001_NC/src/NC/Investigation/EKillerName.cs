/*
 * Killer names as bit flags that can be combined; no_killer is 999 rather than a single bit.
 */
using System;

namespace NC.Investigation
{
    [Flags]
    public enum EKillerName
    {
        none = 0,
        judge = 1,
        sandman = 2,
        angel = 4,

        no_killer = 999
    }
}
