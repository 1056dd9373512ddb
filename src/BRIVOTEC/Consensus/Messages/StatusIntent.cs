using System;

namespace BRIVOTEC.Consensus.Messages
{
    /// <summary>
    /// What a STATUS exchange is for; the flags combine, and travel as one byte.
    /// </summary>
    [Flags]
    public enum StatusIntent : byte
    {
        None = 0,
        Injection = 1,
        Recovery = 2,
        Meshing = 4,
        Join = 8
    }
}
