using Common;
using Cube.Attributes;
using Cube.Converters;
using Cube.Diagnostics;
using Cube.Diagnostics.Json;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Cryptography;
using Cube.Interface.Namespace;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System.Collections.Immutable;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Cube.Interface.Algorithm
{
}
