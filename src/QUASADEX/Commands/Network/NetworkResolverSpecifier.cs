namespace QUASADEX.Commands.Network
{
    /// <summary>
    /// A DNS resolver of NetworkSetupCommand's arguments, told apart from its FROM sources by type.
    /// </summary>
    public class NetworkResolverSpecifier : Specifier
    {
        public object Argument;
    }
}
