/*
 * Supplies the target platform types and the install, install-platform and install-list command
 * types as a fixed ITypeSet.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the install command type set.</summary>
    public class InstallCommandTypeSet : Common.ITypeSet
    {
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.StereoTypes.ApplicationTargetPlatform),
            typeof(QUASADEX.StereoTypes.DefaultTargetPlatform),
            typeof(QUASADEX.Commands.Install.InstallCommand),
            typeof(QUASADEX.Commands.Install.InstallPlatformCommand),
            typeof(QUASADEX.Commands.Install.InstallListCommand)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Yields lazily in array order. ApplicationTargetPlatform and the three install
            // commands are also listed in BasicCommandTypeSet.
            foreach (System.Type type in _types)
            {
                yield return type;
            }
        }
    }
}
