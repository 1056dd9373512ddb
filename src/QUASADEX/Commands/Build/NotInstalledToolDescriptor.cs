using QUASADEX;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Data model for a build package which is not available
    /// </summary>
    public sealed class NotInstalledToolDescriptor : BuildToolDescriptor
    {
        public NotInstalledToolDescriptor() { }

        /// <summary>
        /// Builds the descriptor for a tool that has been asked for but is not there, leaving every
        /// field other than the specifier and state unset.
        /// </summary>
        public NotInstalledToolDescriptor(BuildToolSpecifier specifier)
        {
            Specifier = specifier;
            // The absent state is the only marker of a missing tool, because this constructor sets
            // no package, path or type.
            State = ObjectState.absent;
        }
    }
}
