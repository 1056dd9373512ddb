using Common;
using Cube.Attributes;
using Cube.Interface.Algorithm;
using Cube.Interface.Bulk;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Database;
using Cube.Interface.Events;
using Cube.Interface.Pubsub;
using Cube.Interface.Messages;
using Cube.Interface.Mark;
using Cube.Interface.Media;
using Cube.Interface.Transport;
using Cube.Interface.Network;
using Cube.Diagnostics;
using Cube.Database; 
using Cube.Database.Media;
using System.Collections.Concurrent;

namespace Cube.Interface.Algorithm {
}
