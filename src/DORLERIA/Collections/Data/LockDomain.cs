/*
 * Serializable lock scope; WorldWithConsensus is an alias with MasterRepository's value.
 */
using System;

namespace DORLERIA.Collections.Data
{
    [Serializable]
    public enum LockDomain
    {
        Local = 0,
        MasterRepository = 1,
        WorldWithConsensus = MasterRepository,
    }
}
