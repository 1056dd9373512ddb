using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Consensus;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using Cube.Diagnostics;
using System.Collections.Immutable;

namespace Cube.Interface.Pubsub {
}
