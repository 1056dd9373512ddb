/*
 * A service credential whose service, realm, user name and password all come from a
 * CredentialDescriptor given through WithDescriptor. Reading Content first creates a publication
 * under the owner. It holds the catalog anchor as key, a service-credential stereotype and the
 * serialized descriptor. That publication is then encrypted with the owner as sender, and the
 * bytes are returned as a fresh stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Serialization;
using QUASADEX.StereoTypes.Information;
using Common;
using Security.Interfaces;

namespace QUASADEX.Security.Credentials
{
	internal class PlainTextServiceCredentialObject : ServiceCredentialObject
	{
		/// <summary>
		/// Null until WithDescriptor is called. Until then Service, Instance and the password and
		/// user-name reads all yield null.
		/// </summary>
		private CredentialDescriptor _descriptor;

		public override Stream Content
		{
			get { return EncodeDescriptor(); }
		}

		public override object Service
		{
			get { return _descriptor?.Service; }
		}

		protected override string Instance
		{
			// The realm is used as Instance only when it is a string; any other type gives null.
			get { return _descriptor?.Realm as string; }
		}

		protected bool Verbose = false;

		public PlainTextServiceCredentialObject(IPrincipalHandle owner, IExecutionTarget target) : base(owner, target)
		{
		}

		public ICredentialObject WithDescriptor(CredentialDescriptor descriptor)
		{
			// Replaces any earlier descriptor and returns this instance so the call can be chained
			// after construction.
			_descriptor = descriptor;
			return this;
		}

		/// <summary>
		/// Accepts a password handle whose password equals the descriptor's password.
		/// </summary>
		public override bool AcceptCredential(object credential)
		{
			// Compares the handle's bytes with the password's UTF-8 bytes. A non-handle argument,
			// or a descriptor without a string password, throws rather than returning false.
			if (credential is IPasswordKeyHandle argument && _descriptor?.Password is string password)
				return ByteArrayComparer.CompareS(argument.GetPassword(), password.ToUTF8()) == 0;

			throw new NotSupportedException("service credential does not support validation of [" + credential + "].");
		}

		public override object Read(object key)
		{
			var text = key as string;

			if (text == null) return base.Read(key);

			// Only the exact, case-sensitive keys "Password" and "UserName" are served here. Other
			// strings fall through to the base class.
			switch (text)
			{
				case "Password":
					return _descriptor?.Password;

				case "UserName":
					return _descriptor?.UserName;
			}

			return base.Read(key);
		}

		private Stream EncodeDescriptor()
		{
			var items = new List<object>();

			items.Add(
				new PublicationKeyElement {Identifier = CatalogAnchor}
				);

			items.Add(
				new StereoTypeElement
				{
					Status = new ServiceCredentialInformation()
				}
				);

			items.Add(
				new CredentialContentElement
				{
					Content = new BinaryContentSpecifier(
						new CredentialDataSerializer().SerializeToByteArray(_descriptor, false))
				}
				);

			var command = new PublicationCreateCommand {Actor = Owner, Items = items};

			IPublicationRecord prestage;
			Target.ExecuteExtract(out prestage, command);

			var encrypt = new PublicationEncryptCommand
			{
				Content = prestage,
				Sender = Owner
			};

			BinaryContentSpecifier binary;
			Target.ExecuteExtract(out binary, encrypt);

			var result = new MemoryStream(binary.Data);

			if (Verbose)
			{
				Log.Debug("M2243-03: encrypted credential publication:\n{0}",
					HexDump.Convert(result));

				// HexDump reads the stream, so the position is reset to 0 before the stream is
				// returned.
				result.Position = 0;
			}

			return result;
		}
	}
}
