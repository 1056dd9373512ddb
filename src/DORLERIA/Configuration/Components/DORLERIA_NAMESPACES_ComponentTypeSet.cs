/*
 * Holds a private static array of Type references for namespace, file-system, resource-mapper,
 * comparer, comparer-strategy and repository-selector types. The array is read-only, and the class
 * declares no members that read it.
 */
using DORLERIA;
using DORLERIA.Comparers;
using DORLERIA.Converters;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Namespaces;
using DORLERIA.Namespaces.Strategies;
using System;

namespace DORLERIA.Configuration.Components
{
    internal class DORLERIA_NAMESPACES_ComponentTypeSet
    {
        /// <summary>
        /// Each typeof entry is resolved at compile time, so every listed type must exist and be
        /// accessible from this assembly.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof(INamespace),
            typeof(INamespaceIO),
            typeof(INamespaceWithRepository),
            typeof(INamespaceWithContainerSupport),
            typeof(RootNamespace),
            typeof(ObservableNamespace),
            typeof(NamespaceExtensions),
            typeof(FileSystemOperations),
            typeof(IFileSystemProjector),
            typeof(BuiltInResourceMapper),
            typeof(NamespaceComparer),
            typeof(ForceNamespaceComparerStrategy),
            typeof(CopyNamespaceComparerStrategy),
            typeof(UpdateNamespaceComparerStrategy),
            typeof(INamespaceRepositorySelector),
};
    }
}
