/*
 * A change set store that also exposes its storage handle.
 */
using DORLERIA.Interfaces;

namespace QUASADEX.Interfaces
{

public interface IChangeSetStoreWithStorage : IChangeSetStore
{
    IStorageHandle Storage { get; }
}
}
