/*
 * Supplies the build tool specifier types as a fixed ITypeSet. BuildCommandTypeSet yields an
 * instance of it as its only nested set, so these types also reach callers through that composite.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the basic build tool specifier type set.</summary>
    public class BasicBuildToolSpecifierTypeSet : Common.ITypeSet
    {
        /// <summary>
        /// GetTypes yields the entries in this order, starting with BuildToolSpecifier and followed
        /// by the compiler, script, extension and shell specifiers.
        /// </summary>
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Commands.Build.BuildToolSpecifier),
            typeof(QUASADEX.Commands.Build.FrameworkToolSpecifier),
            typeof(QUASADEX.Commands.Build.AnsiCCompilerToolSpecifier),
            typeof(QUASADEX.Commands.Build.MicrosoftCompilerToolSpecifier),
            typeof(QUASADEX.Commands.Build.GccCompilerToolSpecifier),
            typeof(QUASADEX.Commands.Build.SuctionToolSpecifier),
            typeof(QUASADEX.Commands.Build.QuasadexExtensionBuildToolSpecifier),
            typeof(QUASADEX.Commands.Build.TypeScriptBuildToolSpecifier),
            typeof(QUASADEX.Commands.Build.JavaScriptCompressBuildToolSpecifier),
            typeof(QUASADEX.Commands.Build.WindowsCommandShellToolSpecifier)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Iterates lazily without copying, and each new enumeration walks the shared static
            // array from the start.
            foreach (System.Type type in _types)
            {
                yield return type;
            }
        }
    }
}
