/*
 * Configuration contract exposing only the default container directory string.
 */
namespace DORLERIA.Collections.Abstract
{
    interface ICollectionFactoryParameters
    {
        string DefaultContainerDirectory { get; }
    }
}
