/*
 * Bit flags that can be combined; each member uses its own bit.
 */
using System;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    [Flags]
    public enum ProcFlags
    {
        Specs = 1,
        Vols = 2,
        NoQuery= 4
    }
}
