/*
 * Opens a key store through a supervisor for a remote caller and returns a reference holding only
 * an identifier registered with Mapper. Callers set the supervisor and command node through the
 * fluent With methods before calling Execute. Execute opens a journal, validates the container and
 * label from the node, opens the store, and registers the handle. The journal is always ended with
 * the last log template, and any failure is logged at error severity and rethrown wrapped.
 */
using System;

namespace QUASADEX.Security.Operations
{
  using Common;
  using QUASADEX.Interfaces;
  using QUASADEX.Commands;
  using QUASADEX.Commands.Security;
  using QUASADEX.Commands.Security.Remoting;
  using QUASADEX.Extensions;
  using QUASADEX.Security.Abstract;
  using QUASADEX.Operations;
  using QUASADEX.Exceptions;

  internal class RemoteKeyStoreOpenOperation
    : SecurityOperation
  {
    #region Value members ...
    /// <summary>
    /// Stays null until WithSupervisor is called; the Supervisor property turns that into an
    /// ArgumentException.
    /// </summary>
    private
    IKeyStoreSupervisor _supervisor;

    /// <summary>
    /// Must be set through WithNode before Execute, because both validation helpers read Label and
    /// Container from it directly.
    /// </summary>
    private
    RemoteKeyStoreOpenCommand _node;

    private
    ISecurityHandleMapper _mapper;
    #endregion

    #region Supervisor property ...
    /// <summary>
    /// Hides the inherited Supervisor; reading it before WithSupervisor throws.
    /// </summary>
    protected new
    IKeyStoreSupervisor Supervisor
    {
      get
        => _supervisor
            ?? throw new ArgumentException( "E2173-11: supervisor required." );
    }
    #endregion

    #region Executable ...
    public
    RemoteKeyStoreOpenOperation(
      IExecutionContext           ec,
      OperationJournalWriter      journal = default(OperationJournalWriter)
      )
      : base(ec, journal)
    {
    } // RemoteKeyStoreOpenOperation (..)


    public
    RemoteKeyStoreOpenOperation WithHandleMapper( ISecurityHandleMapper mapper )
    {
      _mapper = mapper;
      return this;
    } // WithHandleMapper ( .. )


    public
    RemoteKeyStoreOpenOperation WithSupervisor( IKeyStoreSupervisor kss )
    {
      _supervisor = kss;
      return this;
    } // WithSupervisor (..)


    public
    RemoteKeyStoreOpenOperation WithNode( RemoteKeyStoreOpenCommand argument )
    {
      _node = argument;
      return this;
    } // WithNode (..)


    public
    RemoteKeyStoreReference Execute()
    {
      var                     result = default(RemoteKeyStoreReference);
      // Journal disposal follows ShowVerbose on success but is forced on failure.
      bool                    dispose = ShowVerbose;
      var                     template = Log.CreateDebug().WithHeader( $"M2175-29: RKS open ..." );
      IKeyStoreHandle         keystore;

      
      CreateJournal();

      try
      {
        // The collection is validated first, so its journal entry is written even when the label
        // is then rejected.
        var                   collection = ValidateCollectionIdentifier();
        var                   label = ValidateLabel();

        // Validation of container and label runs before the supervisor is touched, so bad
        // arguments never open a store.
        keystore = Supervisor.Open( this.EC, new CollectionKeyStoreSpecifier(), collection, label );
        result = new RemoteKeyStoreReference();
        // Callers receive only the mapped identifier, never the key-store handle itself.
        result.Identifier = Mapper.RegisterHandle(keystore);

        template = template.WithHeader( $"M2175-29: RKS open {label.Quote()} successful." ).WithSeverity(LogSeverity.Debug);
      }
      catch ( Exception error )
      {
        // A failed open always disposes the journal, whatever ShowVerbose says.
        dispose = true;

        template = template.WithSeverity(LogSeverity.Error).WithHeader( $"M2175-30: RKS open failed [{error.GetType().Name}]:" )
          .WithExceptionData(error);

        // The original exception becomes the inner exception; the finally block still ends the
        // journal before this propagates.
        throw new SecurityRemotingException( "E2175-08: RKS open error.", error );
      }

      finally
      {
        EndJournal( template, dispose ) ;
      }


      return result;
    } // Execute () 
    #endregion

    #region Helpers ...
    private
    string ValidateLabel()
    {
      // Null, empty or whitespace-only labels such as "  " are rejected; an accepted label is
      // returned untrimmed.
      if ( string.IsNullOrWhiteSpace( _node.Label ) )
        throw new ArgumentException( "E2173-12: key-store label required." );

      return _node.Label;
    } // ValidateLabel ()


    private
    string ValidateCollectionIdentifier()
    {
      string                  result;

      // A null container becomes "." and skips host-name validation; an empty string goes to
      // ValidateHostName instead.
      if ( _node.Container is null )
      {
        // A missing container means ".", recorded in the journal like any accepted host name.
        result = ".";
      }
      else if ( NameValidation.ValidateHostName( _node.Container ) )
      {
        result = _node.Container;
      }
      else
      {
        throw
          new ArgumentException( $"E2173-40: container identifier {_node.Container.Quote()} was not accepted." );
      }

      // Only accepted identifiers reach the journal, because rejected names throw before this
      // line.
      Journal.Write("CollectionIdentifier", result);

      return result;
    } // ValidateCollectionIdentifier ()
    #endregion
  } // RemoteKeyStoreOpenOperation
}
