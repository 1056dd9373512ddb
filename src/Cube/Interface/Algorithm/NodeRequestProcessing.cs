using Cube.Attributes;
using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using Cube.Interface.Database;
using Cube.Interface.Events;
using Cube.Diagnostics;
using Cube.Database; 
using System.Diagnostics.CodeAnalysis;

namespace Cube.Interface.Algorithm {
}
