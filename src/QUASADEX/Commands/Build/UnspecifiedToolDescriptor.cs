using QUASADEX;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Data model for a build tool which has an unspecified build tool type
    /// </summary>
    public sealed class UnspecifiedToolDescriptor : BuildToolDescriptor
    {
    }
}
