/*
 * Serializable lock lifecycle states numbered 0 to 4.
 */
using System;

namespace DORLERIA.Collections.Data
{
    [Serializable]
    public enum LockState
    {
        Initial = 0,
        Waiting = 1,
        Active = 2,
        Released = 3,
        Cancelled = 4,
    }
}
