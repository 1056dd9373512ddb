/*
 * Releases remote key-store handles by unregistering the identifier of each handle listed in the
 * command from the mapper for this execution context. WithNode must be called before Execute. The
 * handles are processed in list order, and an exception from the mapper stops the loop, leaving
 * later handles registered.
 */
namespace QUASADEX.Security.Operations
{
  using Common;
  using QUASADEX.Interfaces;
  using QUASADEX.Operations;
  using QUASADEX.Security.Abstract;
  using QUASADEX.Commands.Security.Remoting;

  internal class RemoteKeyStoreCloseOperation
    : QUASADEX.Security.Operations.SecurityOperation
  {
    #region Value members ...
    private RemoteKeyStoreCloseCommand _node;
    #endregion

    #region Executable ...
    public
    RemoteKeyStoreCloseOperation(
      IExecutionContext           ec,
      OperationJournalWriter      journal = default(OperationJournalWriter)
      )
      : base(ec, journal)
    {
    } // RemoteKeyStoreCloseOperation ()


    public
    RemoteKeyStoreCloseOperation WithNode( RemoteKeyStoreCloseCommand node )
    {
      _node = node;
      return this;
    } // WithNode (..)


    public
    void Execute()
    {
      try
      {
        foreach ( var r in _node.Handles )
        {
          // Only the identifier is passed; the handle objects themselves are not touched here.
          Mapper.UnRegisterHandle( this.EC, r.Identifier );
        }
      }
      finally
      {
      }
    } // Execute () 
    #endregion
  } // RemoteKeyStoreCloseOperation
}
