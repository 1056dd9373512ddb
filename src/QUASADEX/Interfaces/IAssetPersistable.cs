/*
 * Exposes an untyped initializer object through GetInitializer.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{

public interface IAssetPersistable
{
    object GetInitializer();
}
}
