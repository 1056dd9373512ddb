using Common;
using Cube.Attributes;
using Cube.Converters;
using Cube.Diagnostics;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System.Collections.Immutable;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Cube.Interface.Network
{
}
