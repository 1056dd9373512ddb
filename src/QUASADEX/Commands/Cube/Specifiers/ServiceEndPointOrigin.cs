/*
 * Origin of a service endpoint, 0 to 4, with Unspecified as the zero default.
 */
namespace QUASADEX.Commands.Cube.Specifiers
{

public enum ServiceEndPointOrigin
{
    Unspecified        = 0,
    Manifest           = 1,
    SUR                = 2,
    User               = 3,
    ClusterManifest    = 4
}

}
