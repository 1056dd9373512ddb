/*
 * Loads a password from whatever form the command's source argument takes. ValidateSource reduces
 * the argument one step at a time until it becomes a password source. Execute then picks a loader
 * by source kind: protected files are read and unprotected by the platform, static passwords are
 * wrapped as UTF-8 bytes, and XML sources are loaded as password containers. WithNode must be
 * called before Source is first read.
 */
using System;
using System.IO;
using System.Linq;
using Common;
using QUASADEX;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Security.Protection;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.Operations;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Language.Abstract;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Containers;
using QUASADEX.Security.Credentials;
using QUASADEX.StereoTypes.Credentials;
using Security;
using Security.Interfaces.Passwords;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// <para>Loads a password.</para></summary>
	internal class PasswordLoadOperation : PasswordOperation
	{
		/// <summary>
		/// The factory runs once, on the first read of Source; with the default thread-safety mode
		/// a thrown exception is cached and rethrown on later reads.
		/// </summary>
		private readonly Lazy<PasswordSource> _source;

		protected ICredentialManager Manager { get; private set; }
		protected PasswordLoadCommand Node { get; private set; }
		protected PasswordSource Source { get { return _source.Value; }}


		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordLoadOperation"/> class with the specified
		/// execution context and operation journal writer.</summary>
		public PasswordLoadOperation(IExecutionContext ec, OperationJournalWriter journal = null)
		: base(ec, journal) { _source = new Lazy<PasswordSource>(ValidateSource); }


		/// <summary>
		/// Associates the specified value with the <see cref="Manager"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="PasswordLoadOperation"/> instance.</returns>
		public PasswordLoadOperation WithManager(ICredentialManager manager)
		{
			Manager = manager;
			return this;
		}

		/// <summary>
		/// Associates the specified value with the <see cref="Node"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="PasswordLoadOperation"/> instance.</returns>
		public PasswordLoadOperation WithNode(PasswordLoadCommand node)
		{
			Node = node;
			return this;
		}

		public object Execute()
		{
			object result;
			// Reading Source here is what triggers validation, so argument errors surface from
			// Execute.
			PasswordSource source = Source;

			switch (source)
			{
			case ProtectedFilePasswordSource filesource:
				result = LoadPasswordFile(filesource);
				break;

			case StaticPasswordSource staticsource:
				result = new ProtectedPasswordObject(staticsource.Password.ToUTF8());
				break;

			case StructuredPasswordSource structuredsource:
				// A structured source yields a whole password container rather than a single
				// password, which is why Execute returns object.
				result = new PasswordContainerLoadOperation(EC).Load(structuredsource.Location);
				break;

			case ProtectedStringPasswordSource _:
				throw new NotSupportedException("R3399-13: " +
						"protected string source is currently unsupported.");

			default:
				throw new NotSupportedException("E2690-07: " +
						"password source [" + Source + "] was not supported.");
			}

			return result;
		}

		private PasswordSource ValidateSource()
		{
			Object argument;
			PasswordSource result = null;

			argument = Node.Source;

			// Each pass converts the argument one step, and the loop ends once a PasswordSource
			// appears. For example, a path specifier resolves to a namespace handle on pass one,
			// becomes a structured source on pass two if its content is XML, and is taken as the
			// result on pass three.
			while (result == null)
			{
				switch (argument)
				{
				case PasswordSource v:
					result = v;
					break;
                        
				case NamespacePathSpecifier p:
					argument = NamespaceResolver.ResolveNamespace(EC, p, false);
					break;
                        
				case INamespaceHandle n:
					Log.Restraint("R3274-06: password load " +
							"[{0}] {1} ...", n, n.ContentType);

					// Only XML content is treated as a structured container; any other content
					// type is assumed to be a protected password file.
					if (n.ContentType is XmlContentType)
					{
						argument = new StructuredPasswordSource()
						{
								Location = n.URI,
						};
					}
					else // default [StereoType.ProtectedFile]
					{
						argument = new ProtectedFilePasswordSource()
						{
								Location = n,
						};
					}

					break;

				case ProtectedFileValue f:
					argument = new ProtectedFilePasswordSource()
					{
							Location = f.Location,
					};
					break;

				case IProtectedValue f:
					argument = new ProtectedStringPasswordSource()
					{
							ProtectedData = f,
					};
					break;

				default:
					// A null argument matches no type pattern, so it lands here and gets its own
					// message.
					if (argument == null)
						throw new ArgumentException(
								"E2690-05: password " +
								"source argument required.");
					else throw new ArgumentException(
							"E2690-04: password " +
							"source argument [" + argument + "] was not accepted.");
				}
			}

			return result;
		}

		private Func<Stream, byte[]> ValidateProtection(Object protection)
		{
			// With no protection given, the current-user scope applies.
			protection = protection??new CurrentUserProtectionStereoType();

			switch (protection)
			{
			// The boolean selects the platform protection scope: false for the current user, true
			// for the local machine.
			case CurrentUserProtectionStereoType _: return (s) => PlatformUnprotect(s, false);
			case LocalMachineProtectionStereoType _: return (s) => PlatformUnprotect(s, true);
			default: throw new ArgumentException("E2690-14: password " +
					"load protection [" + protection + "] was not supported.");
			}
		}

		/// <returns>The <see cref="ProtectedPasswordObject"/> instance resulting from decoding the
		/// data in the file referenced by the input parameter.</returns>
		/// <exception cref="ArgumentException">The password file could not be loaded or its
		/// protection was not supported.</exception>
		private IPasswordHandle LoadPasswordFile(ProtectedFilePasswordSource filesource)
		{
			// Any failure, including an unsupported protection, is rethrown as an
			// ArgumentException that names the file location.
			try
			{
				using (DisposalContext d = new DisposalContext(true))
				using (IExecutionContext ec = Target.CreateContext(
						ExecutionOptions.Setup))
				{
					INamespaceHandle location;
					Stream stream;

					location = NamespaceResolver.ResolveNamespace(EC, filesource.Location, false);
					stream = Target.ReadFile(location);
                    
					// The return sits inside the using blocks, so the stream is unprotected before
					// either context is disposed.
					return new ProtectedPasswordObject(ValidateProtection(
							filesource.Protection).Invoke(stream));
				}
			}
			catch (Exception few) { throw new ArgumentException("E2781-16: " +
					"password file [" + filesource.Location + "] error.", few); }
		}
    }
}
