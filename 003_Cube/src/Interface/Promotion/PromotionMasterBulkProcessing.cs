using Common;
using Cube.Attributes;
using Cube.Converters;
using Cube.Bulk.Datagram;
using Cube.Interface.Bulk;
using Cube.Interface.Certificates;
using Cube.Namespace;

namespace Cube.Interface.Promotion {
}
