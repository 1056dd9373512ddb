using System;
using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Converter;
using QUASADEX.Converter.Rules;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using Security;
using Security.Interfaces.Passwords;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// <para>Opens a key storage instance of the type that is specified, or of the type derived from
	/// its name.</para></summary>
	internal class KeyStoreOpenOperation : KeyStoreOperation
	{
		private readonly Lazy<String> _name;
		private readonly Lazy<KeyStoreSpecifier> _qualifier;
		private readonly Lazy<IObjectWithURI> _location;

		protected IKeyStoreSupervisor KSS { get; private set; }
		protected IObjectWithURI Location { get { return _location.Value; }}
		protected String Name { get { return _name.Value; }}
		protected KeyStoreOpenCommand Node { get; private set; }
		protected KeyStoreSpecifier Qualifier { get { return _qualifier.Value; }}


		/// <summary>
		/// Initializes a new instance of the <see cref="KeyStoreOpenOperation"/> class with the specified
		/// execution context and operation journal writer.</summary>
		public KeyStoreOpenOperation(IExecutionContext ec, OperationJournalWriter journal = null)
		: base(ec, journal)
		{
			// Lazy validation defers argument checks until Execute, after all the With methods
			// have run.
			_name = new Lazy<String>(ValidateName);
			_qualifier = new Lazy<KeyStoreSpecifier>(ValidateQualifier);
			_location = new Lazy<IObjectWithURI>(ValidateLocation);

			Node = new KeyStoreOpenCommand();
			return;
		}


		/// <summary>
		/// Associates the specified value with the <see cref="KSS"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreOpenOperation"/> instance.</returns>
		public KeyStoreOpenOperation WithSupervisor(KeyStoreSupervisor supervisor)
		{
			KSS = supervisor;
			return this;
		}

		/// <summary>
		/// Associates the specified argument with the operation.
		/// </summary>
		/// <param name="argument">
		/// The argument to associate with the operation.
		/// </param>
		/// <returns>
		/// The current instance of the <see cref="KeyStoreOpenOperation"/>.
		/// </returns>
		public KeyStoreOpenOperation WithQualifier(Object argument)
		{
			Node.Qualifier = argument;
			return this;
		}

		/// <summary>
		/// Associates the specified value with the <see cref="Location"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreOpenOperation"/> instance.</returns>
		public KeyStoreOpenOperation WithLocation(Object argument)
		{
			Node.Location = argument;
			return this;
		}

		/// <summary>
		/// Associates the specified value with the <see cref="Name"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreOpenOperation"/> instance.</returns>
		public KeyStoreOpenOperation WithName(Object argument)
		{
			Node.Name = argument;
			return this;
		}

		/// <summary>
		/// Opens the key store described by the associated qualifier, location and name.</summary>
		/// <returns>
		/// The return value is the key store handle. </returns>
		/// <exception cref="ApplicationException"/>
		/// <exception cref="ArgumentException">
		/// The key store name was required but missing.
		/// </exception>
		public IKeyStoreHandle Execute()
		{
			try
			{
				IKeyStoreHandle result;
				String name = Name;
				// With no explicit qualifier, the kind is inferred from the name's form.
				KeyStoreSpecifier qualifier = Qualifier??DeriveQualifierFromName();
				IObjectWithURI location = Location;

				// Temporary stores may go unnamed and get a random Base32 name; every other kind
				// needs a non-empty name.
				if (qualifier is TemporaryKeyStoreSpecifier)
				{
					// force unique name for temporary stores
					if (name == null) name = SessionIdentifier.CreateRandom().Data.ToBase32();
				}
				else
				{ // name is required
					if (String.IsNullOrEmpty(name))
						throw new ArgumentException("E2142-13: key store name required.");
				}

				// check whether the location is a container
				if (location is IKeyStoreContainerHandle c)
				{
					result = c.OpenStore(name);
				}
				else
				{
					// supervise opening of the argument
					result = KSS.Open(EC, qualifier, location, name);
				}

				return result;
			}
			catch (Exception few)
			{
				// Exceptions already marked as general errors pass through unchanged; everything
				// else is wrapped with a single error code.
				if (few is IGeneralException)
					throw; // rethrow

				throw new ApplicationException(
						"E2142-14: key store open failed.", few);
			}
		}

		private IObjectWithURI ValidateLocation()
		{
			Object argument = Node.Location;

			// Asset and variable identifiers and namespace paths are reduced step by step until a
			// namespace or container handle remains.
			while (true)
			{
				switch (argument)
				{
				case null:
					return null;

				case IAssetIdentifier _:
					// extract namespace or key-store container
					argument = new AssetIdentifierMultiExtractionRule(new Type[]
					{
							typeof(INamespaceHandle), typeof(IKeyStoreContainerHandle)
					}).Apply(EC, argument);
					break;

				case IVariableIdentifier _:
					argument = new VariableExtractionConversionRule().Apply(EC, argument);
					break;

				case IObjectWithURI u:
					// Only namespace and container handles are accepted as locations; other URI
					// objects are rejected.
					if (u is INamespaceHandle || u is IKeyStoreContainerHandle)
						return u;

					throw new ArgumentException("E2142-21: " +
							"location argument [" + argument + "] was not accepted.");

				case NamespacePathSpecifier _:
					argument = NamespaceResolver.ResolveNamespace(EC, argument, false);
					break;

				default:
					throw new ArgumentException("E2142-18: " +
							"location argument [" + argument + "] was not accepted.");
				}
			}
		}

		private KeyStoreSpecifier ValidateQualifier()
		{
			// A null qualifier is allowed and means derive from the name; a non-null value of
			// another type is rejected.
			KeyStoreSpecifier result = Node.Qualifier as KeyStoreSpecifier;

			if (result != null)
				return result;
			else if (Node.Qualifier == null)
				return null;
			else throw new ArgumentException("E2142-15: " +
					"key store qualifier argument [" + Node.Qualifier + "] was not accepted.");
		}

		private string ValidateName()
		{
			string result;

			if (Node.Name == null)
			{   // [null] is not accepted except for temporary key store
				// This reads Qualifier, so the qualifier is validated before the name.
				if (Qualifier is TemporaryKeyStoreSpecifier) result = SessionIdentifier.CreateRandom()
						.Data.ToBase32();
				else throw new ArgumentException("E2142-19: key-store label argument required.");
			}
			else result = ExpressionConverter.ConvertToString(EC, Node.Name);

			return result;
		}

		private KeyStoreSpecifier DeriveQualifierFromName()
		{
			KeyStoreSpecifier result;

			// Email or host names select a device store; names starting with "$" or dashed strings
			// select a user store. Device checks are made first.
			if (Name.ValidateEmailName() || Name.ValidateHostName())
				result = new DeviceKeyStoreSpecifier();
			else if (Name.StartsWith("$") || Name.ValidateDashedString())
				result = new UserKeyStoreSpecifier();
			else throw new ArgumentException("E2142-16: " +
					"key store name " + Name.Quote() + " was not accepted.");

			return result;
		}
	}
}
