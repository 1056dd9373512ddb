using Cube.Attributes;
using Cube.Interface.Bulk;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Database;
using Cube.Interface.Events;
using Cube.Interface.Media;
using Cube.Interface.Messages;
using Cube.Interface.Mark; 
using Cube.Interface.Network;
using Cube.Interface.Promotion;
using Cube.Diagnostics;
using Cube.Database; 
using Cube.Security;
using Common;
using System.Diagnostics.CodeAnalysis;

namespace Cube.Interface.Algorithm {
}
