using Cube.Attributes;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Common;
using Cube.Interface.Messages;
using Cube.Converters;

namespace Cube.Interface.Network
{
}
