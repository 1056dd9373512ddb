using System;
using Common;
using QUASADEX;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using QUASADEX.Trust.Statements;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Converter;
using Security;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// <para>Connects to an existing or new key-store. Returns an <see cref="IKeyStoreContainerHandle"/>
	/// instance that manages connection and resources for the key-store.</para></summary>
	internal class KeyStoreConnectOperation : KeyStoreOperation
	{
		private Object _argument;
		private IKeyStoreSupervisor _supervisor;
		private string _container;
		private Object _label;

		/// <summary>
		/// When overridden in a derived class, gets a flag that indicates whether the default identity
		/// should be used for identification; otherwise, <b>false</b>. This property applies when no
		/// identity has been performed or attempted, and otherwise is ignored.</summary>
		public override bool UseDefaultIdentity { get { return true; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyStoreConnectOperation"/> class with the specified
		/// execution context and operation journal writer.</summary>
		public KeyStoreConnectOperation(IExecutionContext ec, OperationJournalWriter journal = null)
		: base(ec, journal) { return; }

		/// <summary>
		/// Associates the specified value with the <see cref="KSS"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreConnectOperation"/> instance.</returns>
		public KeyStoreConnectOperation WithSupervisor(IKeyStoreSupervisor supervisor)
		{
			_supervisor = supervisor;
			return this;
		}

		/// <summary>
		/// Associates the specified value with the <see cref="_argument"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreConnectOperation"/> instance.</returns>
		public KeyStoreConnectOperation WithLocation(Object argument)
		{
			_argument = argument;
			return this;
		}

		/// <summary>
		/// Associates the specified argument with the operation.
		/// </summary>
		/// <param name="argument">
		/// The argument to associate with the operation.
		/// </param>
		/// <returns>
		/// The current instance of the <see cref="KeyStoreConnectOperation"/>.
		/// </returns>
		public KeyStoreConnectOperation WithContainerIdentifier(string argument)
		{
			_container = argument;
			return this;
		}

		/// <summary>
		/// Associates the specified value with the <see cref="_label"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreConnectOperation"/> instance.</returns>
		public KeyStoreConnectOperation WithLabel(Object argument)
		{
			_label = argument;
			return this;
		}

		/// <summary>
		/// Gets the key-store supervisor.</summary>
		/// <exception cref="ArgumentException">
		/// No key-store supervisor was associated with the operation.</exception>
		protected IKeyStoreSupervisor KSS
		{
			// Read lazily, so a missing supervisor fails only when a specifier or file URI
			// actually needs it.
			get { return _supervisor ?? throw new ArgumentException(
					"E2173-05: key-store supervisor required.");}
		}

		/// <summary>
		/// Connects to the key-store container at the associated location.</summary>
		/// <returns>
		/// The return value is the key-store container handle. </returns>
		/// <exception cref="ApplicationException"/>
		public IKeyStoreContainerHandle Execute()
		{
			try
			{
				IKeyStoreContainerHandle result = null;
				Object argument = _argument;

				// The loop rewrites the argument one step at a time until it becomes a container
				// handle; a string becomes a Uri, a Uri or other value is converted, and each
				// converted value is matched again on the next pass.
				while (result == null)
				{
					switch (argument)
					{
					case IKeyStoreContainerHandle v:
						result = v;
						break;

					case LocalKeyStoreSpecifier specifier:
						argument = KSS.GetCollection(EC, specifier, null);
						break;

					// A string that is not an absolute URI makes the Uri constructor throw, which
					// surfaces as the wrapped connect failure below.
					case string n:
						argument = new Uri(n);
						break;

					case Uri u:
						switch (u.Scheme)
						{
						// File URIs go to the supervisor as a file-system collection rooted at the
						// local path; any other scheme goes through the converter with the actor
						// and container identifier.
						case "file":
							argument = KSS.GetCollection(EC, new FileSystemKeyStoreSpecifier(), u.LocalPath);
							break;

						default:
							argument = SecurityConverter.ConvertToKeyStoreContainerHandle(EC,
									argument, Actor, _container);
							break;
						}
						break;

					default:
						// Null is checked only here because no typed case above matches null.
						if (argument == null)
							throw new ArgumentException("E2173-06: key-store location required.");

						argument = SecurityConverter.ConvertToKeyStoreContainerHandle(EC,
								argument, Actor, _container);
						break;
					}
				}

				// The label is applied only once a handle has been obtained, so a failed
				// conversion never labels anything.
				ApplyLabel(result, _label);
				return result;
			}
			catch (Exception few) { throw new ApplicationException(
					"E2173-07: key-store connect failed.", few); }
		}
	}
}
