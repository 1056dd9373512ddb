/*
 * A credential built from a fixed CredentialDescriptor that can check passwords but cannot be
 * exported as content. The descriptor's password may be a plain string, compared as UTF-8 bytes.
 * It may instead be a PasswordSource, loaded once through a PasswordLoadCommand into a cached
 * handle that serves both comparison and plain-text reads. MakeExportable validates the service
 * and realm. It then hands the descriptor to a PlainTextServiceCredentialObject owned by the given
 * principal.
 */
using System;
using System.IO;
using System.Reflection;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Security.Credentials;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using Security;
using Security.Interfaces;
using Security.Interfaces.Passwords;

namespace QUASADEX.Security.Credentials
{
	internal class StaticCredentialObject : CredentialObject
	{
		private readonly CredentialDescriptor _descriptor;

		/// <summary>
		/// Lazy, so the password load command runs at most once, and only when a PasswordSource
		/// password is compared or read.
		/// </summary>
		private readonly Lazy<IPasswordHandle> _checkhandle;

		public StaticCredentialObject(IExecutionTarget target, CredentialDescriptor descriptor) : base(target)
		{
			_descriptor = descriptor ?? throw new ArgumentNullException();
			_checkhandle = new Lazy<IPasswordHandle>(AcquireCheckHandle);
		}

		public override IQualifier CatalogAnchor
		{
			get { return null; }
		}

		protected object Check
		{
			get { return _descriptor?.Password; }
		}

		protected IPasswordHandle CheckHandle
		{
			get { return _checkhandle.Value; }
		}

		public override Stream Content
		{
			get { throw new NotSupportedException("E2242-15: static credentials cannot be exported."); }
		}

		public override object Realm
		{
			get { return _descriptor.Realm; }
		}

		public sealed override object Service
		{
			get { return _descriptor.Service; }
		}

		public sealed override Type SourceType
		{
			// Null when the descriptor has no password.
			get { return Check?.GetType(); }
		}

		public sealed override string UserName
		{
			// Null when the descriptor's user name is not a string.
			get { return _descriptor.UserName as string; }
		}

		public override bool AcceptCredential(object credential)
		{
			var argument = credential as IPasswordKeyHandle;

			if (argument != null)
				return CheckPassword(argument);

			throw new NotSupportedException("E2244-24: static credential does not support validation of [" + credential +
			                                "].");
		}

		private bool CheckPassword(IPasswordKeyHandle argument)
		{
			bool result;

			var b = Check;

			// Any password that is neither a string nor a PasswordSource, including null, ends in
			// NotSupportedException.
			if (b is string)
				result = ByteArrayComparer.CompareS(argument.GetPassword(),
					((string) b).ToUTF8()) == 0;
			else if (b is PasswordSource)
				result = CheckHandle.ComparePassword(argument);
			else
				throw new NotSupportedException("E2690-01: static credential password [" + Check + "] was not supported.");
			return result;
		}

		public override object Read(object key)
		{
			var text = key as string;

			if (text == null) return base.Read(key);

			var secu = text.Equals("password", StringComparison.InvariantCultureIgnoreCase);

			// The key is matched case-insensitively against public instance fields of the
			// descriptor, so "password" and "Password" reach the same field. An unknown name
			// returns null.
			var info = _descriptor.GetType().GetField(text, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);

			object o = null != info ? info.GetValue(_descriptor) : null;

			// A PasswordSource is replaced by its plain text from the cached handle. A password
			// stored as a plain string is returned as is, and only a log entry records the access.
			if (o is PasswordSource)
			{
				string pt;

			    if (!CheckHandle.GetPlainText(out pt))
			        throw new NotSupportedException("E2690-18: static password unavailable.");

			    o = pt;
			}
			else
			{
			    if (secu) Log.Restraint("R2690-17: accessing possibly unprotected password field.");
			}

			return o;
		}

		public override ICredentialObject MakeExportable(IExecutionContext ec, IPrincipalHandle owner, object parameters)
		{
			ValidateDescriptorExportable(ec);
			return new PlainTextServiceCredentialObject(owner, ec.Target).
				WithDescriptor(_descriptor);
		}

		private void ValidateDescriptorExportable(IExecutionContext ec)
		{
			if (Service == null)
				throw new ArgumentException("E2243-03: credential export requires service specification.");

			// The service must implement ISupportBasicCredentials, because the exported object
			// serves a user name and password.
			if (!(Service is ISupportBasicCredentials))
				throw new ArgumentException(
					"E2243-02: service [" + Service + "] does not support basic credentials.");

			Uri u;
			// The realm is converted to text in the given execution context. A null realm is
			// allowed. Otherwise the text must parse as an absolute URI, so a bare word such as
			// "realm1" is rejected.
			var c = ExpressionConverter.ConvertToString(ec, Realm);
			if (Realm != null && !Uri.TryCreate(c, UriKind.Absolute,
				    out u))
				throw new ArgumentException(
					"E2243-04: credential export failed, realm " + c.Quote() + " was not accepted, expected an URI.");
		}

		private IPasswordHandle AcquireCheckHandle()
		{
			IPasswordHandle result;
			Target.ExecuteExtract(out result, new PasswordLoadCommand { Source = _descriptor.Password});
			return result;
		}
	}
}
