/*
 * Declares the X.509 certificate commands for listing stores and for opening, installing and
 * printing certificates, together with the certificate result records. It also declares the
 * password sources and specifiers that these commands and the credential commands draw on.
 * Grammars fill command fields or call small private helpers that append to lists. Several
 * commands accept another command's output after FROM in place of a literal. The password source
 * hierarchy has an abstract root with an abstract protected branch, and of the sources only the
 * protected file source has its own grammar.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Console;
using QUASADEX.Interfaces;

using Common;

#endregion

namespace QUASADEX.Commands.Security
{
	public abstract class X509Command : ICommandBase
	{
	}

	public class X509CertificateResult : PropertyContainer 
	{ 
		public string CertHashString;	        //	Certificate Thumbprint
		public string Name;
		public bool HasPrivateKey;
		public string Location;
		public string StoreName;
		public string KeyID;
		public DateTime NotAfter;
		public string ChainStatus;
		public ObjectState State;	        
	}

	[HtmlConverter("X50XCertificateToHtmlConverter")]
	public class X509CertificateResultCollection : IRecordSource
	{
		/// <summary>
		/// Supplies the record type explicitly, because this collection implements IRecordSource
		/// directly instead of deriving from the generic RecordSource base that the other
		/// collections use.
		/// </summary>
		public Type GetRecordType()
		{
			return typeof(X509CertificateResult);
		}

		public IEnumerable<object> GetRecords()
		{
			return Certificates;
		}

		public List<X509CertificateResult> Certificates = new List<X509CertificateResult>();
	}

	[SyntaxSpecification(@"
        StorageFlag = LabelSyntax . AddStorageFlag($) . ;

        { 
            ROOT . ToRoot = 1 . 
        |
            MACHINE . ToMachine = 1 .
        |
            USER . ToRoot = 0 .
        |
            FROM 
            ICommandWithCertificateResult . Source = $ .
        |
            FILE
            NamespacePathSpecifier . Source = $ .
        |
            PASSWORD
            PasswordSpecifier . Password = $ .
        |
            WITH StorageFlag { ',' StorageFlag }
        |
            identifier-with-suffix . Source = Translate($) .
        }
    ")]
	public class X509CertificateInstallCommand : X509Command
	{
		/// <summary>
		/// ROOT sets ToRoot and USER clears it, while MACHINE sets only ToMachine, so USER leaves
		/// ToMachine as it was.
		/// </summary>
		public bool ToRoot;
		public bool ToMachine;
		public object Source;
		public object Password;
		public List<object> StorageFlags;

		/// <summary>
		/// Creates the list when the first flag arrives, so StorageFlags is null when no WITH
		/// clause was parsed. Each flag in WITH a, b is appended in order.
		/// </summary>
		void AddStorageFlag(object argument)
		{
			StorageFlags = StorageFlags ?? new List<object>();
			StorageFlags.Add(argument);
		}
	}

	/// <summary>
	/// X509 Certificate Store List Command
	/// </summary>
	
	[SyntaxSpecification(@"
        { 
            MY          . AddStore('my') .
        |
            ROOT        . AddStore('root') .
        |
            MACHINE     . AddLocation('LocalMachine') .
        |
            USER        . AddLocation('CurrentUser') .
        }
    ")]
	public class X509CertificateListCommand : X509Command, ICommandWithResult, IX509CertificateEnumerationSource, ICommandWithCertificateResult
	{
		/// <summary>
		/// Both lists start empty and accept repeats, so MY MY records 'my' twice. MY adds the
		/// store 'my' and ROOT adds 'root'; MACHINE adds the location 'LocalMachine' and USER adds
		/// 'CurrentUser'.
		/// </summary>
		void AddStore(string name) => Stores.Add(name);

		void AddLocation(string name) => Locations.Add(name);

		public List<string> Stores = new List<string>();

		public List<string> Locations = new List<string>();
	}

	[SyntaxSpecification(@"
    (
        FROM IX509CertificateEnumerationSource      . Source = $ .
        |
        ID general-string                           . Source = MakeString($) .
    )
    ")]
	public class X509CertificateOpenCommand : X509Command, ICertificateObjectSource, ICommandWithCertificateResult, ICommandWithResult
	{
		/// <summary>
		/// Holds either the enumeration-source command after FROM or the MakeString result of the
		/// ID string.
		/// </summary>
		public object Source;
	}

	[SyntaxSpecification(@"
        (
            FROM 
            ICommandWithCertificateResult . Source = $ .
        |
            identifier-with-suffix . Source = Translate($) .
        )
    ")]
	public class X509CertificatePrintCommand : X509Command
	{
		public object Source;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
    [SyntaxSpecification(@"
        NamespacePathSpecifier . Location = $ .
        {
            PROTECTION CredentialProtectionStereoType . Protection = $ .
        }
    ")]
    public class ProtectedFilePasswordSource : ProtectedPasswordSource
    {
        public object Location;
        public object Protection;
    }

    public class StaticPasswordSource : PasswordSource
    {
        public string Password;
    }

    public class StructuredPasswordSource : PasswordSource
    {
        public object Location;
    }

    public class ProtectedStringPasswordSource : ProtectedPasswordSource
    {
        public object Realm;
        public object ProtectedData;
    }

    public abstract class ProtectedPasswordSource : PasswordSource
    {
    }   

    public abstract class PasswordSource
	{
	}

	[SyntaxSpecification(@"
        (
            PLAIN LabelSyntax . Argument = $ .
        |
            REQUEST . SetRequest() .
        )
    ")]
	public class PasswordSpecifier
	{
		public object Argument;

		/// <summary>
		/// REQUEST replaces Argument with a new console password input command, so consumers must
		/// handle either a parsed label value or that command object.
		/// </summary>
		void SetRequest()
		{
			Argument = new ConsolePasswordInputCommand();
		}
	}

	[SyntaxSpecification(@"
        {
            TO NamespacePathSpecifier . Location = $ .
        |
            PROTECTION CredentialProtectionStereoType . Protection = $ .
        |
            PASSWORD PLAIN LabelSyntax . Password = $ .
        |
            CERTIFICATE IX509CertificateEnumerationSource . Certificate = $ .
        |
            REPLACE . Replace = MakeLong(1) .
        }
    ")]
	public class PasswordWriteCommand : ICommandBase, ICommandWithResult
	{
		public object Location;
		public object Password;
		public object Protection;
		/// <summary>
		/// Each field stays null unless its clause appears. REPLACE stores the MakeLong(1) result
		/// rather than a bool.
		/// </summary>
		public object Replace;
		public object Certificate;
	}
}
