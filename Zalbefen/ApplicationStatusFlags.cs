/*
 * Bit flags for application status, so started and authenticated can be set together.
 */
using System;

namespace Zalbefen
{
    [Flags]
    public enum ApplicationStatusFlags
    {
        None = 0,
        IsStarted = 1,
        IsAuthenticated = 2
    }
}
