using System.Collections.Generic;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts anchors from and to the forms the commands use.
    /// </summary>
    public interface IAnchorConverter
    {
        Anchor ConvertToAnchor(IExecutionContext ec, object argument);

        IEnumerable<byte[]> ConvertToAnchorBytes(IExecutionContext ec, object argument);
    }
}
