/*
 * Composes the build tool specifier set with the build element, command, result and transform
 * types. GetTypeSets names the one nested set, GetAdditionalTypes yields the static array, and
 * GetTypes passes this instance to CompositeTypeSetHelper to combine them.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Composes the build tool specifiers together with the build command types.</summary>
    public class BuildCommandTypeSet : Common.ICompositeTypeSet, Common.ITypeSet
    {
        private static readonly System.Type[] _additionalTypes = new System.Type[]
        {
            typeof(QUASADEX.Commands.Build.BuildElement),
            typeof(QUASADEX.Commands.Build.BuildShellScriptElement),
            typeof(QUASADEX.Commands.Build.Results.BuildVersionResult),
            typeof(QUASADEX.Commands.Build.BuildCommand),
            typeof(QUASADEX.Commands.Build.BuildToolControlCommand),
            typeof(QUASADEX.Commands.Build.BuildToolListCommand),
            typeof(QUASADEX.Commands.Build.BuildExtensionCommand),
            typeof(QUASADEX.Commands.Build.BuildActionCommand),
            typeof(QUASADEX.Commands.Build.BuildVersionInquiryCommand),
            typeof(QUASADEX.Commands.Build.BuildTransform),
            typeof(QUASADEX.Commands.Build.SuctionTransform)
        };

        /// <summary>
        /// Yields a fresh BasicBuildToolSpecifierTypeSet on each enumeration, and it is the only
        /// nested set.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Common.ITypeSet> GetTypeSets()
        {
            yield return new BasicBuildToolSpecifierTypeSet();
        }

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Delegates in the same way as BasicCommandTypeSet: the helper, not this class,
            // decides how the nested types and the additional types are combined.
            return Common.CompositeTypeSetHelper.GetAllTypes(this);
        }

        public System.Collections.Generic.IEnumerable<System.Type> GetAdditionalTypes()
        {
            // Walks the shared static array lazily, in declaration order.
            foreach (System.Type type in _additionalTypes)
            {
                yield return type;
            }
        }
    }
}
