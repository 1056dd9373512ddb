using Common;
using Cube.Converters;

namespace Cube.Interface.Transport.Messages {
}
