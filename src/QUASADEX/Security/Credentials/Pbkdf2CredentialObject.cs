/*
 * A password credential that keeps no password, only a 32-byte PBKDF2 validator derived from the
 * password with a salt built from the user name. Every change of state goes through an event
 * queued on a private state machine, and the caller waits for it. SetPlainText moves the state
 * from Initial to Created, and Load moves it from Initial to Loaded. Reading Content encodes
 * Created or Loaded into InitiallyEncoded and returns the exported bytes. UserName and the
 * validation data come from whichever Ready state is current. AcceptCredential derives the
 * validator again from the candidate password and compares it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using Security.Handles;
using Security.Interfaces;

namespace QUASADEX.Security.Credentials
{
	/// <summary> Implements interface <see cref="QUASADEX.Interfaces.ICredentialObject"/>. This credential class uses 
	/// the 'Password-Based-Key-Derivation-Function 2'. The interface <see cref="QUASADEX.Interfaces.ICredentialObject.CatalogAnchor"/> provides
	/// full <see cref="IQualifier"/> interface and above all describes the credential context. </summary>
	internal class Pbkdf2CredentialObject : PrincipalCredentialObject
	{
		/// <summary>
		/// Holds the current state. The handlers for all three events are registered in the
		/// constructor.
		/// </summary>
		private readonly Machine _machine;

		private StateBase State
		{
			get { return _machine.State; }
		}

		private void SetState(StateBase snew)
		{
			_machine.SetState(snew);
		}

		private T QueueEvent<T>(T e)
		{
			_machine.QueueEvent(e);
			return e;
		}

		public override bool IsPublic
		{
			get { return true; }
		}

		public override string UserName
		{
			// Null while the state is Initial, because only the Ready states (Created,
			// InitiallyEncoded, Loaded) carry a user name.
			get { return (State as Ready)?.UserName; }
		}

		private byte[] ValidationData
		{
			get { return (State as Ready)?.ValidationData; }
		}

		public override IQualifier CatalogAnchor
		{
			// Built again on each read from the current UserName, so it changes when the state
			// leaves Initial.
			get { return CreateAnchor(); }
		}

		public override Stream Content
		{
			// Queues an encode event and blocks until its handler has set a stream.
			get { return GetContent(); }
		}

		public Pbkdf2CredentialObject(IPrincipalHandle owner, IExecutionTarget target)
			: base(owner, target)
		{
			_machine = new Machine(this);
			_machine.AddHandler<SetPlainTextEvent>(ProcessSetPlainText);
			_machine.AddHandler<EncodeValidatorEvent>(ProcessEncodeValidator);
			_machine.AddHandler<LoadEvent>(ProcessLoad);
		}

		/// <summary>
		/// From Created, encodes and moves to InitiallyEncoded. From Loaded, rebuilds a Created
		/// from the loaded values and encodes that. From InitiallyEncoded, reuses the stored bytes.
		/// From Initial, throws.
		/// </summary>
		private void ProcessEncodeValidator(EncodeValidatorEvent e)
		{
			Exception error = null;

			try
			{
				var created = State as Created;

				// Loaded is re-encoded because its Content is null, as its constructor shows.
				if (created == null && State is Loaded)
					created = new Created(UserName, ValidationData);

				if (created != null)
					EncodeContent(created);

				var encoded = State as Encoded;

				if (encoded != null)
					e.Content = new MemoryStream(encoded.Content.Data);
				else
					throw new InvalidOperationException("E2582-06: PBKDF cannot encode validator in state [" + State + "].");

				e.Complete();

			}
			catch (Exception err)
			{
				// The error is not rethrown here. It travels on the event to the caller waiting in
				// GetContent.
				error = err;
			}

			e.Complete(error);
		}

		private void ProcessSetPlainText(SetPlainTextEvent e)
		{
			try
			{
				// The password can be set only once, and only before any Load. A second call fails
				// because the state is no longer Initial.
				if (State is Initial)
					CreateValidator(e);
				else
					throw new InvalidOperationException("[" + this + "] cannot set password in state [" + State + "].");

				e.Complete();
			}
			catch (Exception err)
			{
				e.Complete(err);
			}
		}

		private void ProcessLoad(LoadEvent e)
		{
			try
			{
				// Load is likewise accepted only from Initial, so a credential cannot be loaded
				// twice or loaded after SetPlainText.
				if (State is Initial)
					LoadWork(e.Content);
				else
					throw new InvalidOperationException();

				e.Complete();
			}
			catch (Exception error)
			{
				e.Complete(error);
			}
		}

		public override void SetPlainText(string username, string password)
		{
			var e = new SetPlainTextEvent(username, password);
			// Wait blocks until the handler completes. A handler failure is then rethrown here,
			// wrapped, with the handler's error as the inner exception.
			QueueEvent(e).Wait();

			if (e.Error != null)
				throw new ApplicationException(
					"Failed to assign credential parameters.", e.Error);
		}

		public override bool AcceptCredential(object argument)
		{
			bool result;

			// A string argument is wrapped in a PlainTextPasswordKeyHandle, and the loop runs
			// again, so both kinds of input share the key-handle branch. Null or any other type
			// ends in an ArgumentException.
			for (;;)
			{
				var keyhandle = argument as IPasswordKeyHandle;

				if (keyhandle != null)
				{
					// The handle's bytes are decoded as UTF-8, so CheckPassword derives from the
					// same string form that CreateValidator used.
					var password = Encoding.UTF8.GetString(keyhandle.GetPassword());
					result = CheckPassword(password);
					break;
				}

				var password1 = argument as string;

				if (password1 != null)
				{
					argument = new PlainTextPasswordKeyHandle(() => password1.ToUTF8());
					continue;
				}

			    throw argument == null
			        ? new ArgumentException("E2861-15: PBKDF2 credential check requires argument.")
			        : new ArgumentException("E2861-14: PBKDF2 cannot use [" + argument + "] as a credential.");
			}

			if (!result)
				Log.Warning("W2918-06: PBKDF2 credential for " +
				            UserName.Quote() + " was not accepted.");

			return result;
		}

		public override void Load(Stream s)
		{

			var e = new LoadEvent(s);
			QueueEvent(e).Wait();

			if (e.Error != null)
				throw new ApplicationException("Failed to load [" + this + "] credential.");

		}

		public override ICredentialObject MakeExportable(IExecutionContext eC, IPrincipalHandle owner, object parameters)
		{
			// Returns this same instance; owner and parameters are not used.
			return this;
		}

		/// <summary>
		/// Exports a publication with a key element and a validator element, which holds the user
		/// name, the validation data and the method identifier. Then moves to InitiallyEncoded,
		/// keeping the exported bytes for later reads.
		/// </summary>
		private void EncodeContent(Created state)
		{
			// Build a publication recording the credential.
			var description = new PublicationDescriptor();

			description.Items.Add(new PublicationKeyElement { Identifier = "xxx:yyy" });

			description.Items.Add(
				new CredentialValidatorElement
				{
					UserName = state.UserName,
					ValidationData = state.ValidationData,
					Method = "quasadex:credential:method:pbkdf2:1927"
				});

			var command = new PublicationExportCommand();
			command.Source = description;

			BinaryContentSpecifier content;
			Target.ExecuteExtract(command, out content);

			SetState(new InitiallyEncoded(state, content));
		}

		/// <summary>
		/// For user name "alice", the salt is the UTF-8 bytes of
		/// "quasadex:Pbkdf2CredentialObject:alice". The same name and password therefore always
		/// yield the same 32 bytes, with the Rfc2898DeriveBytes defaults for iteration count and
		/// hash.
		/// </summary>
		private void CreateValidator(SetPlainTextEvent e)
		{
		    string username = e.UserName ?? throw new ArgumentException("[" + this + "] missing [UserName].");

            var uname = username;
		    Rfc2898DeriveBytes deriver;
		    var salt = ("quasadex:Pbkdf2CredentialObject:" + uname).ToUTF8();
		    deriver = new Rfc2898DeriveBytes(e.Password, salt);
		    var validaton = deriver.GetBytes(32);

		    SetState(new Created(uname, validaton));

		}

		/// <summary>
		/// Must use the same salt rule and the same 32-byte length as CreateValidator, or no
		/// password would ever match.
		/// </summary>
		private bool CheckPassword(string password)
		{
			Rfc2898DeriveBytes deriver;
			var salt = ("quasadex:Pbkdf2CredentialObject:" + UserName).ToUTF8();
			deriver = new Rfc2898DeriveBytes(password, salt);
			var validaton = deriver.GetBytes(32);

			return new ByteArrayComparer().Equals(validaton, ValidationData);
		}

		private IQualifier CreateAnchor()
		{
			return QUASADEX.Converter.CommonConverters.QualifierFactory.
				CreateCredentialKeyword(UserName, "x-generic");
		}

		private Stream GetContent()
		{
			var command = QueueEvent(new EncodeValidatorEvent());
			var result = command.WaitAndValidate();
			return result.Content;
		}

		private void LoadWork(Stream content)
		{
			var record = Target.LoadPublication(content);
			// If several validator elements are present, the last one wins. Only the user name and
			// validation data are taken from it.
			var validator = record.Items.OfType<CredentialValidatorElement>().LastOrDefault();
			SetState(new Loaded(validator.UserName, validator.ValidationData));
		}

		private abstract class StateBase
		{
			public override string ToString()
			{
				return GetType().Name;
			}
		}

		private class Initial : StateBase
		{
		}

		/// <summary>
		/// Base for every state that has a user name and validation data. The casts to Ready in
		/// UserName and ValidationData depend on this.
		/// </summary>
		private abstract class Ready : StateBase
		{
			public readonly string UserName;
			public readonly byte[] ValidationData;

			protected Ready(string username, byte[] validata)
			{
				UserName = username;
				ValidationData = validata;
			}
		}

		private class Created : Ready
		{
			public Created(string username, byte[] validata) : base(username, validata)
			{
			}
		}

		/// <summary>
		/// Adds the exported binary content to a Ready state.
		/// </summary>
		private abstract class Encoded : Ready
		{
			public readonly BinaryContentSpecifier Content;

			protected Encoded(string username, byte[] validata, BinaryContentSpecifier content)
				: base(username, validata)
			{
				Content = content;
			}
		}

		private class InitiallyEncoded : Encoded
		{
			public InitiallyEncoded(Created previous, BinaryContentSpecifier content)
				: base(previous.UserName, previous.ValidationData, content)
			{
			}
		}

		private class Loaded : Encoded
		{
			/// <summary>
			/// Passes null content, which is why ProcessEncodeValidator encodes again from this
			/// state.
			/// </summary>
			public Loaded(string username, byte[] vd) : base(username, vd, null)
			{
			}
		}

		private class SetPlainTextEvent : WaitableEvent
		{
			public readonly string Password;

			public readonly string UserName;

			public SetPlainTextEvent(string username, string password)
			{
				UserName = username;
				Password = password;
			}
		}

		private class EncodeValidatorEvent : WaitableEvent
		{
			public Stream Content;
		}

		private class LoadEvent : WaitableEvent
		{
			public readonly Stream Content;

			public LoadEvent(Stream content)
			{
				Content = content;
			}
		}

		private class Machine : EventStateMachine<object, StateBase>
		{
			private readonly Pbkdf2CredentialObject _parent;

			/// <summary>
			/// Every instance starts in Initial.
			/// </summary>
			public Machine(Pbkdf2CredentialObject parent) : base(new Initial())
			{
				_parent = parent;
			}

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);
			}
		}
	}
}
