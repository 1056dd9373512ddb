using Cube.Interface.Bulk;
using Cube.Interface.Certificates;
using Cube.Interface.Database;
using Cube.Interface.Mark;
using Cube.Diagnostics;
using Cube.Database;
using System.Collections.Concurrent;

namespace Cube.Interface.Promotion {
}
