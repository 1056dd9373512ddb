using QUASADEX.Commands.Network;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts cube network objects from and to the forms the commands use.
    /// </summary>
    public interface ICubeConverter
    {
        /// <summary>
        /// Parses a cube: URI into its endpoint descriptor.
        /// </summary>
        CubeNetworkEndPointDescriptor ParseToCubeNetworkEndPoint(string uri);

        ObjectState ConvertServiceLevelToObjectState(Cube.Interface.Certificates.NodeServiceLevel level);

        Cube.Interface.Security.IAttachmentSigner ConvertToAttachmentSigner(IExecutionContext ec, global::Security.ISecurityPrincipal signer);
    }
}
