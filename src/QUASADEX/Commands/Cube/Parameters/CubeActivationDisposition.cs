/*
 * Cube activation states with sparse values: NotActive 10, ActivationPending 100,
 * CertificateMissing 102 and Activated 200, with Unspecified 0 as the default.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Cube.Parameters
{
public enum CubeActivationDisposition
{
    Unspecified = 0,
    NotActive   = 10,
    ActivationPending = 100,
    CertificateMissing = 102,
    Activated   = 200
}
}
