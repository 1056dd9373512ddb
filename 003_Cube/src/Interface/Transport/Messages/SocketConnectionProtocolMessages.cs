using Common;
using Cube.Converters;
using Cube.Transport.NcEndpoint;

namespace Cube.Interface.Transport.Messages {
}
