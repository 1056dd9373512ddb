using Common;
using Cube.Converters;
using Cube.Transport.Network;


namespace Cube.Interface.Transport.Messages {
}
