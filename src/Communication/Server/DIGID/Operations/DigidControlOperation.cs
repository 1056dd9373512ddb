/*
 * Carries out administrative actions on the DIGID certificate authority for callers in the
 * supervisor role. Execute picks one action by name: status, certificate or key export, key or CRL
 * import, domain renewal, or rebuilding derived database columns. The authority, password and
 * domain name are each resolved from the command node only when an action first reads them.
 * WithNode must therefore be called before Execute. The two recompute actions open the authority's
 * own database and run one batch of updates built from the rows they read.
 */
namespace Communication.Server.DIGID.Operations
{
using System;
using System.Linq;
using System.Text;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Language.Syntax;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Operations;
using QUASADEX.Language;
using QUASADEX.Extensions;

using Common;
using Common.Data;

using Commands = Communication.Server.DIGID.Commands;
using DIGID = Communication.Server.DIGID.Exceptions;
using Security;
using Security.X509;
using Security.Interfaces.Passwords;
using Communication.Server.DIGID.CA;
using System.Security.Cryptography.X509Certificates;


    internal class DigidControlOperation : QUASADEX.Operations.StandardOperation
    {
        /// <summary>
        /// Only wires up the lazy resolvers, so a command whose action never touches the authority,
        /// password or domain name never evaluates those arguments.
        /// </summary>
        public DigidControlOperation(QUASADEX.IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null) : base(ec, journal)
        {
            _authority = new Lazy<Communication.Server.DIGID.Abstract.IP4671CertificateAuthority>(ValidateAuthority);
            _password = new Lazy<IPasswordHandle>(ValidatePassword);
            _domainname = new Lazy<string>(ValidateDomainName);
        }

        protected string DomainName
        {
            get { return _domainname.Value; }
        }

        /// <summary>
        /// Set by WithNode; the resolvers and Execute all read it, so calling anything before
        /// WithNode fails on a null node.
        /// </summary>
        protected Communication.Server.DIGID.Commands.DigidControlCommand Node { get; private set; }

        public DigidControlOperation WithNode(Communication.Server.DIGID.Commands.DigidControlCommand node)
		{
			Node = node;
            return this;
        }

        protected Communication.Server.DIGID.Abstract.IP4671CertificateAuthority Authority
        {
            get { return _authority.Value; }
        }

        protected Security.Interfaces.Passwords.IPasswordHandle Password
        {
            get { return _password.Value; }
        }

        /// <summary>
        /// Unwraps the authority argument step by step until an authority object appears. A label
        /// yields its argument, an expression its value, an asset identifier is looked up on the
        /// target, and a variable identifier is read from the context's variables. For example, a
        /// label around a variable that holds an asset identifier takes three turns before the
        /// fourth finds the authority. A null at any step, or any other type, throws.
        /// </summary>
        private Communication.Server.DIGID.Abstract.IP4671CertificateAuthority ValidateAuthority()
        {
            object with = this.Node.Authority;
            Communication.Server.DIGID.Abstract.IP4671CertificateAuthority authority = null;
            if (with == null)
            {
                // A missing authority argument falls back to the asset named "dsca".
                with =  new AssetIdentifier("dsca");
            }
            while (authority == null)
            {
                object current = with;
                if (current is LabelSyntax label)
                {
                    with = label.Argument;
                }
                else if (current is ExpressionSyntax expression)
                {
                    with = expression.Value;
                }
                else if (current is IAssetIdentifier asset)
                {
                    with = EC.Target.Get<Communication.Server.DIGID.Abstract.IP4671CertificateAuthority>(asset);
                }
                else if (current is IVariableIdentifier variable)
                {
                    with = EC.GetVariables().GetVariable(variable);
                }
                else if (current is Communication.Server.DIGID.Abstract.IP4671CertificateAuthority found)
                {
                    authority = found;
                }
                else if (current == null)
                {
                    throw new ArgumentException("E5032-18: authority specification missing.");
                }
                else
                {
                    throw new ArgumentException("E5032-18: authority specification missing, argument [" + current.ToString() + "] not accepted.");
                }
            }
            return authority;
        }


        /// <summary>
        /// The password is evaluated as a string expression and wrapped in a password handle;
        /// callers are the two key exports and the key import.
        /// </summary>
        private Security.Interfaces.Passwords.IPasswordHandle ValidatePassword()
        {
            var vraw = base.ExpressionConverter.ConvertToString(EC, Node.Password);
            return PasswordFactory.FromPlainText(vraw);
        }

        /// <summary>
        /// Validate input argument and store the resulting value in the 
        /// appropriate property for execution.
        /// </summary>
        private string ValidateDomainName()
        {
			return (base.ExpressionConverter.ConvertToString(EC, Node.DomainName));
		}

        /// <summary>
        /// The supervisor role is checked before the action string is even evaluated, so an
        /// unauthorised caller never triggers evaluation of any node argument.
        /// </summary>
        public object Execute()
        {
            object ret = null;

            if (!EC.IsCallerInRole(typeof(QUASADEX.Commands.Security.SupervisorAccess)))
            {
                throw new CommandAccessDeniedException($"R5048-01: access denied.");
            }

            // A missing action becomes the literal "default", which matches no case and ends in
            // the not-supported error.
            var action = base.ExpressionConverter.ConvertToString(EC, Node.Action ?? "default");
            switch (action)
            {
                case "status":
                    ret = Status();
                    break;
                case "dsca-get":
                    ret = CAExport(false);
                    break;
                case "dsca-export":
                    ret = CAExport(true);
                    break;
                case "dsca-import":
                    CAImport();
                    break;
                case "root-crl-import":
                    RootCrlImport();
                    break;
                case "domain-get":
                    ret = DomainExport(false);
                    break;
                case "domain-export":
                    ret = DomainExport(true);
                    break;
                case "domain-renew":
                    // Renewal goes straight to the authority with the lazily resolved domain name
                    // and returns null.
                    Authority.DomainRenew(DomainName);
                    break;
                case "ski-recompute":
                    SkiRecompute();
                    break;
                case "name-hash-recompute":
                    NameHashRecompute();
                    break;
                default:
                    throw new ArgumentException($"E5032-17: action {action.Quote()} was not supported.");
            }

            return ret;
        }

        /// <summary>
        /// Never throws: any failure, including failure to resolve the authority, is stored in
        /// Error with state unavailable. The state is set to ready as soon as the authority
        /// resolves. Each certificate block is filled only when that certificate exists, so a
        /// partial result is possible.
        /// </summary>
        private Commands.DigidStatusResult Status()
		{
			var ret = new Commands.DigidStatusResult();
            Communication.Server.DIGID.Abstract.IP4671CertificateAuthority auth = null;

            try
			{
                // Reading Authority inside the try keeps resolution errors inside the status
                // result. Lazy caches a factory exception, so later reads rethrow the same error.
                auth = Authority;
                ret.State = ObjectState.ready;

				var cert = auth.RootCertificate;
				if(cert != null)
				{
					ret.RootName = cert.Subject;
					ret.RootCertHash = cert.GetCertHashString();
					ret.RootSubjectKey = cert.GetSubjectKeyIdentifier().ToHex();
                }
				cert = auth.CACertificate;
				if(cert != null)
				{
					ret.CAName = cert.Subject;
					ret.CACertHash = cert.GetCertHashString();
					ret.CASubjectKey = cert.GetSubjectKeyIdentifier().ToHex();
                }
			}
			catch(Exception x)
			{
				ret.Error = x;
                ret.State = ObjectState.unavailable;
			}
			return ret;
		}

		/// <summary>
		/// With includeprivate false it returns only the CA certificate as X.509 content. With true
		/// it returns a PFX built with the resolved password, after checking the supervisor role
		/// again.
		/// </summary>
		private ContentSpecifier CAExport(bool includeprivate)
		{
			var cert = Authority.CACertificate;
			this.Trace(true, LogSeverity.Information, $"D5032-19: DIGID root certificate {cert.Subject.Quote()}:", new object[]
			{
				cert.ToString()
			});

			ContentSpecifier retval;
			if(!includeprivate)
			{
				retval = new QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier(Authority.CAExportCertificate(), null)
				{
					ContentType = new QUASADEX.ContentTypes.Security.X509CertificateContentType()
				};
			}
			else
			{
				if (!EC.IsCallerInRole(typeof(QUASADEX.Commands.Security.SupervisorAccess)))
				{
					throw new QUASADEX.Exceptions.AccessRestrictionException("E5032-21: access denied.");
				}
				else
				{
					retval = new QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier
					{
						ContentType = new QUASADEX.ContentTypes.Security.PfxContentType(),
						Data = Authority.CAExportKey(Password)
					};
				}
			}
			return retval;
		}

		/// <summary>
		/// Reads the source content as PFX bytes and opens them with the resolved password. The
		/// first certificate must carry a private key before it goes to the authority. Any failure
		/// is logged as a warning and rethrown with its stack trace kept.
		/// </summary>
		private void CAImport()
		{
			using (new DisposalContext(true))
			{
				try
				{
					var data = base.ContentConverter.ConvertToByteArray(EC, Node.Source);

					Password.GetPlainText(out var cleartext);
					var collection = new X509Certificate2Collection();
					// Exportable lets the key be read out again; EphemeralKeySet keeps the
					// imported key in memory only and does not persist it to a key store.
					collection . Import(data, cleartext, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
					if(collection.Count < 1)
					{
						throw new ArgumentException("E5033-03: missing certificate.");
					}
					// Only the first certificate of the collection is used; any others are
					// ignored.
					var cert = collection[0];
					if(!cert.HasPrivateKey)
					{
						throw new ArgumentException("E5033-03: certificate private key required.");
					}
					Trace(true, LogSeverity.Verbose, "M5033-04: certificate " + cert.Subject + " loaded.");

					Authority.CAImportKey(cert);
				}
				catch (Exception error)
				{
					Warning(true, "W5033-05: DIGID root certificate import failed:", new object[] { error });
					throw error.PreserveStackTrace();
				}
			}
		}

		/// <summary>
		/// Same split as CAExport, but per domain: a public certificate, or a password-protected
		/// PFX for the resolved domain name after a role check.
		/// </summary>
		private object DomainExport(bool includeprivate)
		{
			var domain = DomainName;

			ContentSpecifier retval;
			if(!includeprivate)
			{
				retval = new QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier
				{
					ContentType = new QUASADEX.ContentTypes.Security.X509CertificateContentType(),
					Data = Authority.GetAuthorityCertificate(domain, true, false)
				};
			}
			else
			{
				if (!EC.IsCallerInRole(typeof(QUASADEX.Commands.Security.SupervisorAccess)))
				{
					throw new QUASADEX.Exceptions.AccessRestrictionException("E5033-12: access denied.");
				}
				retval = new QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier
				{
					ContentType = new QUASADEX.ContentTypes.Security.PfxContentType(),
					Data = Authority.DomainExportKey(domain, Password)
				};
			}
			return retval;
		}

		/// <summary>
		/// Needs the concrete authority class for its database, so any other authority
		/// implementation fails at the cast. The null filter sits inside an SQL comment, so every
		/// row is read and rewritten. For row ID 7 with key identifier bytes 0A 1B, the batch gets
		/// a line setting SubjectKeyIdentifier = 0x0A1B where ID = 7.
		/// </summary>
		private void SkiRecompute()
		{
			using var db = ((Communication.Server.DIGID.CA.P4671CertificateAuthority)Authority).OpenDatabase();
			db . PrepareSQL(@"select cd.ID, cd.CertificateData
	                from DIGID_CERTIFICATE_DATA cd 
	                -- where cd.SubjectKeyIdentifier is null
                    ");
			var sb = new StringBuilder();
			using (var rs = db . Command.ExecuteReader())
			{
				while (rs.Read())
				{
					var rid = rs.ReadInt32(0);
					var rcert = rs.ReadBinary(1);
					var cert = new X509Certificate2(rcert);
					var ski = cert.GetSubjectKeyIdentifier();

					sb.AppendLine($"update DIGID_CERTIFICATE_DATA set SubjectKeyIdentifier = 0x" + ski.ToHex() + " where ID = " + rid);
				}
			}

			// The batch is built completely and run only after the reader is disposed, so the same
			// command is free to be reused.
			db.PrepareSQL(sb.ToString());
			db.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Fills NameHashSHA1 with the SHA-1 of the stored encoded name, but only for rows where it
		/// is still null. It uses the same single-batch pattern as SkiRecompute.
		/// </summary>
		private void NameHashRecompute()
		{
			using var db = ((Communication.Server.DIGID.CA.P4671CertificateAuthority)Authority).OpenDatabase();
			db . PrepareSQL(@"select ID, EncodedName
	                from DIGID_CERTIFICATE_NAME
	                where NameHashSHA1 is null
                    ");
			var sb = new StringBuilder();
			using (var rs = db . Command.ExecuteReader())
			{
				while (rs.Read())
				{
					var rid = rs.ReadInt32(0);
					var name = rs.ReadBinary(1);
					var hash = name.ToSHA1();

					sb.AppendLine($"update DIGID_CERTIFICATE_NAME set NameHashSHA1 = 0x" + hash.ToHex() + " where ID = " + rid);
				}
			}

			// When no row lacks a hash the batch is empty and nothing is executed.
			if (sb.Length > 0)
			{
				db.PrepareSQL(sb.ToString());
				db.Command.ExecuteNonQuery();
			}
		}

		private void RootCrlImport()
		{
			byte[] crl;
			using (new DisposalContext(true))
			{
				crl = base.ContentConverter.ConvertToByteArray(EC, Node.Source);
			}

			// The source bytes are stored unchanged as the CRL under the name "root".
			Authority.SetCRL("root", crl);
		}

		private readonly Lazy<Communication.Server.DIGID.Abstract.IP4671CertificateAuthority> _authority;
        private readonly System.Lazy<IPasswordHandle> _password;
        private readonly System.Lazy<string> _domainname;
    }
}
