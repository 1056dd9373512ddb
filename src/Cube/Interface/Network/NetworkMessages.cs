using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Cube.Attributes;
using Cube.Converters;

namespace Cube.Interface.Network
{
}
