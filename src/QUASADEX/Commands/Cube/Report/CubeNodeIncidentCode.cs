/*
 * Node incident codes grouped by hundreds: 200 and 201 for connection and routes, 400 for
 * Disconnected, 500 and 501 for connection failures, and Unspecified at 0.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Cube.Report
{

public enum CubeNodeIncidentCode
{
    Unspecified             = 0,
    Connected               = 200,
    RouteAvailable          = 201,
    Disconnected            = 400,
    ConnectError            = 500,
    Unreachable             = 501
}

}
