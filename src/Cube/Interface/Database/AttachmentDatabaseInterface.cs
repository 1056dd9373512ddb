using Cube.Attributes;
using Cube.Database;
using Cube.Database.Media;
using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using Cube.Interface.Media;
using Common;

namespace Cube.Interface.Database {
}
