using Common;
using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Bulk;
using Cube.Interface.Certificates;

namespace Cube.Interface.Promotion {
}
