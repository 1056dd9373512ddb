using Common;
using Cube.Attributes;
using Cube.Converters;
using Cube.Diagnostics;
using Cube.Interface.Bulk;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus; 
using Cube.Interface.Database;
using Cube.Interface.Events;
using Cube.Interface.Mark;
using Cube.Interface.Media;
using Cube.Interface.Messages; 
using Cube.Interface.Network;
using Cube.Interface.Promotion;
using Cube.Security;
using Cube.Transport.Network;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Cube.Interface.Promotion {
}
