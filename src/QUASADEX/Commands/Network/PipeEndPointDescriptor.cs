/*
 * Pipe end point descriptor whose grammar takes one string as PipeName, serialized under tag 16.
 */
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        general-string . PipeName = $ .
    ")]
    public class PipeEndPointDescriptor : SerializableNetworkEndPointDescriptor
    {
        #region - - - - - Serialized fields - - - - - 

        [SerializationSyntax(16L)]
        public string PipeName;
		#endregion
	}
}
