using System;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// What a refresh of a principal renews; the flags combine. Force, Reset and Wait change how
    /// the refresh runs, All renews every part.
    /// </summary>
    [Flags]
    public enum PrincipalRefreshOption
    {
        Refresh = 1,
        Certificate = 2,
        CertificateStatus = 4,
        ObtainChain = 8,
        Requery = 16,
        Update = 32,
        Reset = 64,
        Wait = 128,
        Force = 256,
        All = Refresh | Certificate | CertificateStatus | ObtainChain | Requery | Update,
    }
}
