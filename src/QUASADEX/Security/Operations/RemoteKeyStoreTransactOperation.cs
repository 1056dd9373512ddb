/*
 * Serves one remote key-store call. It deserializes a service request from the command's binary
 * input, gets the server stub for the mapped key-store handle and the requested interface, runs
 * the request and returns the serialized response as binary content. The input, the key-store
 * handle and the request are lazy values resolved first inside Execute, so WithNode must be called
 * first, and any validation error they raise passes through Execute's catch block. That catch
 * block logs a warning with session details. It rethrows errors implementing IGeneralException
 * unchanged and wraps all others in RemoteKeyStoreException. Two trace flags add per-call I/O and
 * summary log lines.
 */
using System;
using System.IO;
using System.Text;

namespace QUASADEX.Security.Operations
{
  using Common;
  using QUASADEX;
  using QUASADEX.ContentTypes.Security;
  using QUASADEX.Exceptions;
  using QUASADEX.Extensions;
  using QUASADEX.Interfaces;
  using QUASADEX.Commands.Content.Specifiers;
  using QUASADEX.Commands.Security;
  using QUASADEX.Commands.Security.Remoting;
  using QUASADEX.Operations;
  using QUASADEX.Diagnostics;
  using QUASADEX.Commands.Network;
  using global::Security.Interfaces;
  using global::Security.Serialization;
  using System.Net;

  internal class RemoteKeyStoreTransactOperation
    : SecurityOperation
  {
    #region Value members ...
    /// <summary>
    /// The same serializer reads the request and writes the response.
    /// </summary>
    private readonly
    ServiceMessageSerializer _serializer = new ServiceMessageSerializer();

    private readonly
    Lazy<BinaryContentSpecifier> _input;

    /// <summary>
    /// Filled from the command on the first call to ValidateHandleIdentifier.
    /// </summary>
    private
    RemoteKeyStoreReference _remotehandle;

    private readonly
    Lazy<ServiceRequest> _request;

    private readonly
    Lazy<IKeyStoreHandle> _handle;

    /// <summary>
    /// Cache for Caller; it stays null until a calling principal is found.
    /// </summary>
    private IPrincipalHandle _caller;
    #endregion

    #region Caller property ...
    protected new IPrincipalHandle Caller
    {
      get
        => ValidateCaller();
    }
    #endregion
    #region ContentType property ...
    protected ContentType ContentType
    {
      // Reading ContentType forces Input validation, so a missing input fails here.
      get
        => Input.ContentType;
    }
    #endregion
    #region Input property ...
    protected BinaryContentSpecifier Input
    {
      get
        => _input.Value;
    }
    #endregion
    #region KeyStore property ...
    protected
    IKeyStoreHandle KeyStore
    {
      get => _handle.Value;
    } // KeyStore
    #endregion
    #region Node property ...
    protected RemoteKeyStoreTransactCommand Node
    {
      get;
      private set;
    } // Node
    #endregion
    #region Request property ...
    protected ServiceRequest Request
    {
      get
        => _request.Value;
    } // Request
    #endregion

    #region Executable ...
    public
    RemoteKeyStoreTransactOperation(
      IExecutionContext           ec,
      OperationJournalWriter      journal = default(OperationJournalWriter)
      )
      : base(ec, journal)
    {
      // The true flag makes each value computed only once, even under concurrent reads.
      _input = new Lazy<BinaryContentSpecifier>( ValidateInput, true );
      _handle = new Lazy<IKeyStoreHandle>( ValidateHandle, true );
      _request = new Lazy<ServiceRequest>( ValidateRequest, true );
    } // RemoteKeyStoreTransactOperation () 
    #endregion

    #region Helpers ...
    protected
    bool ShowIO
    {
      get
        => ClassTrace.IsTraceEnabled( typeof( RemoteKeyStoreIOTraceFlag ) );
    } // ShowIO


    protected
    bool ShowSummary
    {
      get
        => ClassTrace.IsTraceEnabled( typeof( RemoteKeyStoreSummaryTraceFlag ) );
    } // ShowSummary


    private
    string GetSessionDebugInfo()
    {
      var                     result = new StringBuilder();

      // The session description is always written. The endpoint line is added only for a network
      // session that has a client endpoint.
      result.AppendLine( $"RemoteSession: [{this.EC.Options.RemoteSession}]" );

      if ( this.EC.Options.RemoteSession is NetworkSessionDescriptor nd )
      {
        if ( nd.ClientEndPoint is EndPoint ep )
        {
          result.AppendLine( $"EndPoint: {ep}" );
        }
      }

      return result.ToString();
    }


    public
    RemoteKeyStoreTransactOperation WithNode( RemoteKeyStoreTransactCommand argument )
    {
      Node = argument;
      return this;
    } // WithNode (..)


    public
    RemoteKeyStoreTransactResult Execute()
    {
      var                     result = default(RemoteKeyStoreTransactResult);
      IKeyStoreServiceServerStub
                              stub;
      ServiceResponse         response;
      ServiceRequest          request;
      string                  methodname = null;


      try
      {
        // Deserialization runs here, before the content-type check below, so a malformed payload
        // fails with the request error rather than the content-type error.
        request = Request;

        if ( ContentType is SecurityRemotingProtocolContentType )
        {
          // The first use of KeyStore maps the handle identifier. The stub is chosen by key store
          // and interface type together.
          stub = Mapper.GetServiceStub( KeyStore, request.InterfaceType );
          // Set only after a stub is found, so the warning names the method only for failures from
          // this point on.
          methodname = request.InterfaceType.Name + "." + request.MethodName;

          // {0,-30} left-aligns the interface name in a 30-character field, so the request and
          // response lines line up.
          if ( ShowIO ) Log.CreateDebug().WithHeader( "M2173-26: ----> [{0,-30}] ----- [{1}] on [{2}]", request.InterfaceType.Name, request.MethodName, KeyStore ).Submit();

          response = stub.Transact( request );

          if ( ShowIO ) Log.CreateDebug().WithHeader( "M2173-37: <---- [{0,-30}]", request.InterfaceType.Name ).Submit();

          result = new RemoteKeyStoreTransactResult();
          result.Output = SerializeResponse( response );

          if ( ShowSummary )
          {
            Log.CreateDebug().WithHeader( "M2174-15: RKS {0}.{1}", request.InterfaceType.Name, request.MethodName ).Submit();
          }
        }
        else
        {
          throw
            new NotSupportedException( $"E2173-45: RKS unsupported input content-type [{ContentType}]." );
        }
      }
      catch ( Exception error )
      {
        // Every failure is logged before it is rethrown or wrapped, including validation errors
        // from the lazy values.
        Log.CreateWarning().WithHeader( $"W2395-06: RKS transact{(methodname == null ? null : " method [" + methodname + "]")} error [{error.GetType().Name}]:" )
          .WithData( GetSessionDebugInfo() )
          .WithExceptionData( error )
          .Submit();

        // Errors that already implement IGeneralException are rethrown with "throw;", which keeps
        // their type and stack trace.
        if ( error is IGeneralException )
        {
          throw;
        }

        throw new RemoteKeyStoreException( "E2209-13: RKS transaction failed.", error );
      }

      finally
      {
      }

      return result;
    } // Execute () 


    private
    ServiceRequest ValidateRequest()
    {
      ServiceRequest          result;

      using ( Stream content = ContentConverter.ConvertToStream( this.EC, Input ) )
      {
        // Any deserialized object other than a ServiceRequest is rejected.
        switch ( _serializer.Deserialize( content ) )
        {
          case ServiceRequest r:

            result = r;
            break;

          default:

            throw
              new ArgumentException( $"E2173-21: RKS expected a [{nameof( ServiceRequest )}]." );
        }
      }

      return result;
    } // ValidateRequest ()


    private IPrincipalHandle ValidateCaller()
    {
      var tmp = this._caller;

      if( tmp == null )
      { 
        // A missing calling principal raises PrincipalRequiredException, and nothing is cached, so
        // the next read tries again.
        tmp = EC.GetCallingPrincipal()
          ?? throw new PrincipalRequiredException("E2176-13: remote key-store transact caller required.") ;
      }
      return(this._caller = tmp);
    } // ValidateCaller ()


    private
    IKeyStoreHandle ValidateHandle()
    {
      IKeyStoreHandle         result;
      string                  handleid;


      handleid = ValidateHandleIdentifier();
      // The mapper's result is cast; anything that is not a key-store handle, or no result at all,
      // becomes a mapping exception.
      result = Mapper.MapHandle( this.EC, handleid ) as IKeyStoreHandle;

      if ( result == null )
      {
        throw 
          new SecurityHandleMappingException( $"E2175-06: RKS key-store handle {handleid.Quote()} was not mapped." );
      }

      return result;
    } // ValidateHandle ()


    private
    BinaryContentSpecifier ValidateInput()
    {
      BinaryContentSpecifier result;

      if ( (result = Node.Input) == null )
      {
        throw
          new ArgumentException( $"E2173-24: remote key-store transaction was missing input." );
      }

      return result;
    } // ValidateInput ()


    private
    string ValidateHandleIdentifier()
    {
      if ( _remotehandle == null )
      {
        // The command's handle reference is cached, but its identifier is checked again on every
        // call.
        _remotehandle = Node.Handle ?? throw new ArgumentException( "E2173-22: remote handle required." );
      }

      return _remotehandle.Identifier ?? throw new ArgumentException( "E2173-23: missing remote handle identifier." );
    } // ValidateHandleIdentifier ()


    private
    BinaryContentSpecifier SerializeResponse( ServiceResponse response )
    {
      BinaryContentSpecifier  result;

      using ( var buffer = new MemoryStream() )
      {
        _serializer.Serialize( response, buffer );
        // Rewound so the specifier's content starts at the first serialized byte.
        buffer.Position = 0;

        result = new BinaryContentSpecifier( buffer );
      }

      return result;
    } // SerializeResponse ()
    #endregion
  } // RemoteKeyStoreTransactOperation
}
