/*
 * Builds an OAuth handshake handler from a command node. The node's service identity is converted
 * into a principal handle and cached. Two objects are then created through ObjectFactory from the
 * target: a server target factory bound to that identity, and a session installer bound to that
 * factory. The handler receives the identity and the installer.
 */
namespace Communication.Server.DIGID.Operations
{
using System;

using QUASADEX;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Operations;

using Common;

using Commands = Communication.Server.DIGID.Commands;
	
internal class OAuthHandshakeHandlerOperation : StandardOperation
{
	public OAuthHandshakeHandlerOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
	{
	}

	protected Commands.OAuthHandshakeHandlerFactory Node { get; private set; }

	public OAuthHandshakeHandlerOperation WithNode(Commands. OAuthHandshakeHandlerFactory node)
    {
		Node = node;
		return this;
    }

	/// <summary>
	/// Goes through ValidateServiceIdentity on every read, but after the first success the cached
	/// handle is returned.
	/// </summary>
	protected IPrincipalHandle ServiceIdentity
	{
		get { return ValidateServiceIdentity(); }
	}

    public object Execute()
    {
		// validity of arguments is checked first:
		var service = ValidateServiceIdentity();

        OAuthHandshakeHandler ret;
        try
        {
            var factory = ObjectFactory.CreateInstance<IServerTargetFactory>(base.Target, service, null);
		    ITargetSessionInstaller installer = ObjectFactory.CreateInstance<ITargetSessionInstaller>(this.Target, factory);
		    ret = new OAuthHandshakeHandler(service, installer);
        }
        finally
        {
        }

        return ret;


	}
        
	/// <summary>
	/// The cached handle wins. Otherwise the node argument is converted, and a null result throws.
	/// Failures are not cached, so a later call tries again.
	/// </summary>
	private IPrincipalHandle ValidateServiceIdentity()
	{
		var ret = _serviceidentity
		    ?? SecurityConverter.ConvertToPrincipalHandle(EC, Node.ServiceIdentity, true, null) 
			?? throw new ArgumentException("E2164-08: service identity required.");
		
		_serviceidentity = ret;
		return ret;
	}

	private IPrincipalHandle _serviceidentity;
}
}
