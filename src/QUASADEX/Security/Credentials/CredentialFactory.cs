/*
 * Builds credential objects as a chained operation. Each With method stores one value and returns
 * the same instance, so every setter must run before Create reads them into a new PBKDF2
 * credential. The two Load overloads bypass the setters and rebuild a credential from stored data
 * instead.
 */
using QUASADEX.Commands;
using System;
using System.IO;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Publication;
using QUASADEX.Serialization;
using QUASADEX.Commands.Publication.Elements;


namespace QUASADEX.Security.Credentials
{
	internal class CredentialFactory : StandardOperation
	// ================================================
	{
		private object _realm;
		/// <summary>
		/// Held as object but cast to string in Create, so any non-null value that is not a string
		/// makes that cast throw InvalidCastException.
		/// </summary>
		private object _password;
		private Stream _content;

		public override bool UseDefaultIdentity => true;

		protected string Username { get; private set; }

		public CredentialFactory(IExecutionContext ec, OperationJournalWriter journal=null)
			: base(ec, journal)
		{
		}

		public CredentialFactory WithScope(object realm)
		{
			_realm						= realm;
			return this;
		}

		public CredentialFactory WithUserName(string username)
		{
			Username					= username;
			return this;
		}

		public CredentialFactory WithPassword(object password)
		{
			_password					= password;
			return this;
		}

		public CredentialFactory WithActor(object principal)
		{
			SetActor(principal);
			return this;
		}

		public CredentialFactory WithValidationData(byte[] data)
		{
			// A later call replaces the earlier stream, and a null array makes the MemoryStream
			// constructor throw ArgumentNullException.
			_content					= new MemoryStream(data);
			return this;
		}

		/// <summary>
		/// A password takes precedence over validation data, and at least one of them is required.
		/// The user name defaults to the actor's primary name.
		/// </summary>
		public ICredentialObject Create()
		{
			CredentialObject result;
			// Runs first so Username is filled in before SetPlainText receives it.
			Validate();
			result						= new Pbkdf2CredentialObject(ActorRequired, Target);
			// When both a password and validation bytes are set, the bytes are ignored.
			if (_password != null)
				result.SetPlainText(Username, (string) _password);
			else if (_content != null)
				result.Load(_content);
			else throw new ArgumentException("E2209-15: password or validation data is required.");
			return result;
		}

		public ICredentialObject Load(CredentialValidatorElement validator, byte[] prcontent)
		{
			ICredentialObject result;
			// Only this one method identifier is accepted. Any other throws with code 117.
			if ("quasadex:credential:method:pbkdf2:1927".Equals(validator.Method))
				result					= new Pbkdf2CredentialObject(ActorRequired, Target);
			else 
				throw new ControllerArgumentException(this, "E5033-10: credential method [" + validator.Method + "] is not supported.", 117);
			// Reached only for the accepted method; a null prcontent makes the MemoryStream
			// constructor throw ArgumentNullException.
			result.Load(new MemoryStream(prcontent));
			return result;
		}

		public ICredentialObject Load(IPrincipalHandle owner, CredentialContentElement content)
		{
			byte[] data					= ContentConverter.ConvertToByteArray(EC, content.Content);
			// The serializer is built on CredentialDataTypeSet; a null result or any other type
			// fails the as cast and hits the ArgumentException.
			CredentialDescriptor d		= new CredentialDataSerializer().DeserializeFromByteArray(data) as CredentialDescriptor
				?? throw new ArgumentException("E2243-17: expected [CredentialDescriptor].");
			return new PlainTextServiceCredentialObject(owner, Target).WithDescriptor(d);
		}

		private void Validate()
		{
			// Only a null name falls back to the actor's primary name, so a name set by
			// WithUserName is never overwritten.
			Username					= Username ?? ActorRequired.PrimaryName;
		}
	}
}
