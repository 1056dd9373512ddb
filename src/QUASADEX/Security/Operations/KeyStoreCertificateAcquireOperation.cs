/*
 * Gets a security principal by name from the principal factory of a key-store collection, for a
 * hosting identity and an optional caller. Callers store raw arguments through the With methods,
 * and Execute converts them, caching the container handle and the host after the first conversion.
 * Any failure is wrapped in an ApplicationException.
 */
using System;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

using Common;
using QUASADEX.Security.Abstract;

using global::Security;

namespace QUASADEX.Security.Operations
{
	internal class KeyStoreCertificateAcquireOperation : KeyStoreOperation
	{
		protected class Parameters
		{
			public object		Collection;
			public object		CallerIdentity;
			public object		HostingIdentity;
			public object		Name;
		}

		private readonly Parameters	_parameters;
		private IKeyStoreContainerHandle		_ksm;
		private IPrincipalHandle					_host;

		protected Parameters P => _parameters;

		public KeyStoreCertificateAcquireOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_parameters	= new Parameters();
		}

		public KeyStoreCertificateAcquireOperation WithName(object argument)
		{
			P.Name				= argument;
			return this;
		}

		public KeyStoreCertificateAcquireOperation WithCollection(object argument)
		{
			P.Collection				= argument;
			return this;
		}

		public KeyStoreCertificateAcquireOperation WithHostingIdentity(object argument)
		{
			P.HostingIdentity			= argument;
			return this;
		}

		public KeyStoreCertificateAcquireOperation WithCallerIdentity(object argument)
		{
			P.CallerIdentity			= argument;
			return this;
		}

		public ISecurityPrincipal Execute()
		{
			try
			{
				IKeyStoreContainerHandle	km		= ValidateCollection();
				ISecurityPrincipal			host	= ValidateHostingIdentity();
				ISecurityPrincipal			caller;
				string						name	= ExpressionConverter.ConvertToString(EC, P.Name);
				
				// The caller comes from an explicit argument first, then from the calling
				// principal of a remote context, and is null for a local call that names none.
				if(P.CallerIdentity != null)
				{
					caller	= SecurityConverter.ConvertToPrincipalHandle(EC, P.CallerIdentity, false);
				}
				else if(EC.IsRemote == true)
				{
					caller	= EC.GetCallingPrincipal();
				}
				else
				{
					caller	= null;
				}

				return km.GetService<ICollectionPrincipalFactory>().AcquireIdentity(EC, name, host, caller);
			}
			catch(Exception x)
			{
				throw new ApplicationException("E2164-22: certificate acquisition failed.", x);
			}
			finally
			{
				
			}
		}

	
		private ISecurityPrincipal ValidateHostingIdentity()
		{
			// Stays null when no hosting identity was given, and that null is passed on to
			// AcquireIdentity.
			if(_host == null && P.HostingIdentity != null)
			{
				_host	= SecurityConverter.ConvertToPrincipalHandle(EC, P.HostingIdentity, false);
			}

			return _host;
		}

		private IKeyStoreContainerHandle ValidateCollection()
		{
			// Converted once; later calls reuse the cached handle and ignore a Collection argument
			// changed afterwards.
			IKeyStoreContainerHandle km	= _ksm ?? SecurityConverter.ConvertToKeyStoreContainerHandle(EC, P.Collection);

			_ksm		= km;

			return km;
		}
	}
}
