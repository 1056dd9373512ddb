/*
 * Builds a digital identity handler for the target from up to three raw arguments. The arguments
 * are set by the fluent With methods. Execute converts the manager principal and the key store
 * collection, and attaches a password service only when both are present.
 */
namespace Communication.Server.DIGID.Operations
{
using System;

using QUASADEX;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

using Communication.Server.DIGID.Preferences;
	
internal class DigitalIdentityHandlerOperation : StandardOperation
{
	public DigitalIdentityHandlerOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
	{
	}

	/* top-level operations */

	public DigitalIdentityHandlerOperation WithPasswordIdentity(object argument)
	{
		_manageridentity = argument;
		return this;
	}

	public DigitalIdentityHandlerOperation WithKeyStoreCollection(object argument)
	{
		_collection = argument;
		return this;
	}

	public DigitalIdentityHandlerOperation WithActivationSender(object argument)
	{
		_activationsender = argument;
		return this;
	}

    /// <summary>
    /// Builds the handler. A password service is attached only when both a manager principal and a
    /// key store collection are given; otherwise the service is null. The service carries the
    /// activation sender, if one is given.
    /// </summary>
    public DigitalIdentityHandler Execute()
    {
        DigitalIdentityHandler ret;
		IPrincipalHandle manager = null;
		IKeyStoreContainerHandle collection = null;
		PasswordService service = null;

        try
		{
			// Both conversions run before the handler is built, so a bad argument fails here, even
			// when the other argument is missing.
			manager = ValidatePasswordManager();
			collection = ValidateKeyStoreCollection();
			if(manager != null && collection != null)
			{
				// The activation sender is passed through raw without conversion; it may be null.
				service = new PasswordService(manager, collection) { ActivationSender = _activationsender };
			}
			ret = new DigitalIdentityHandler(Target, service);
		}
        finally
		{
		}
        return ret;
    }

	/// <summary>
	/// A null argument means no collection and gives null without error. A conversion failure is
	/// wrapped in an ApplicationException that keeps the cause as its inner exception.
	/// </summary>
	private IKeyStoreContainerHandle ValidateKeyStoreCollection()
	{
		try
		{
			if (_collection == null)
			{
				return null;
			}
			return SecurityConverter.ConvertToKeyStoreContainerHandle(EC, _collection, null, null);
		}
		catch(Exception x)
		{
			throw new ApplicationException("E2107-58: digital identity handler requires a key store collection.", x);
		}
	} 

	/// <summary>
	/// Same pattern for the manager principal: null gives null, and a failed conversion is wrapped
	/// with the cause attached.
	/// </summary>
	private IPrincipalHandle ValidatePasswordManager()
	{
		try
		{
			if (_manageridentity == null)
			{
				return null;
			}
			return SecurityConverter.ConvertToPrincipalHandle(EC, _manageridentity, false, null);
		}
		catch(Exception x)
		{
			throw new ApplicationException("E2107-15: digital identity handler requires a principal argument.", x);
		}
	}

    private object _manageridentity;
    private object _collection;
    private object _activationsender;
}
}
