using System;
using Common;
using QUASADEX;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Containers;
using Security;
using Security.Interfaces.Passwords;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// <para>Loads a password container.</para></summary>
	internal class PasswordContainerLoadOperation : PasswordOperation
	{	

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordContainerLoadOperation"/> class with the specified
		/// execution context and operation journal writer.</summary>
		public PasswordContainerLoadOperation(IExecutionContext ec, OperationJournalWriter journal = null)
		: base(ec, journal) { return; }


		/// <summary>
		/// Associates the specified value as the owner of the operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="PasswordContainerLoadOperation"/> instance.</returns>
		public PasswordContainerLoadOperation WithOwner(Object argument)
		{
			SetActor(argument);
			return this;
		}

		/// <summary>
		/// Only XML files are supported; directories and missing paths throw different exceptions
		/// so callers can tell them apart.
		/// </summary>
		public IPasswordContainer Load(Object argument)
		{
			INamespaceHandle source = NamespaceResolver.ResolveNamespace(EC, argument, false);
			IPasswordContainer result;

			if (source.IsFile)
			{
				if (source.ContentType is QUASADEX.ContentTypes.Text.XmlContentType)
					result = LoadXml(source);
				else throw new NotSupportedException(
						"E3274-08: password container argument content-type " +
						"[" + source.ContentType + "] was not supported.");
			}
			else if (source.IsDirectory)
			{
				throw new NotSupportedException(
						"E3487-01: password container directory argument was not supported.");
			}
			else throw new System.IO.FileNotFoundException(
					"E3487-02: password container file was not found.");

			return result;
		}

		private IPasswordContainer LoadXml(INamespaceHandle source)
		{
			XmlPasswordContainer result;
			result = new XmlPasswordContainer(Target);

			// The owner must be set before Load, since loading runs on behalf of the actor.
			result.Owner = Actor;
			result.Load(source);

			return result;
		}
	}
}
