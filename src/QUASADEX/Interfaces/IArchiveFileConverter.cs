/*
 * Packs a source namespace into an archive and unpacks an archive into a destination, each under
 * an execution context.
 */
namespace QUASADEX.Interfaces
{

public interface IArchiveFileConverter
{
    INamespaceHandle Pack(IExecutionContext ec, INamespaceHandle source, INamespaceHandle archive);
    INamespaceHandle Unpack(IExecutionContext ec, INamespaceHandle archive, INamespaceHandle destination);
}
}
