using Common;
using System;
using QUASADEX.Interfaces;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Identifiers
{
    /// <summary>
    /// Represents a service which is specified using a <see cref="System.Guid"/>.
    /// </summary>
    public abstract class GuidServiceSpecifier : ServiceSpecifier
    {
        /// <summary>
        /// Gets the guid of the specifier.
        /// </summary>
        [SerializationSyntax(1)]
        public Guid ID;

        /// <summary>
        /// Returns the text representation of this specifier.
        /// </summary>
        /// <returns>Guid string representation.</returns>
        public override string ToString()
        {
            // The text form is only the GUID, so two specifier types that share an ID would print
            // the same.
            return ID.ToString();
        }
    }

    /// <summary>
    /// Specifies an authority agent service for the principal associated with the current session.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.AuthorityServiceSpecifier)]
    public class AuthorityServiceSpecifier : GuidServiceSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorityServiceSpecifier"/> class.
        /// </summary>
        public AuthorityServiceSpecifier()
        {
            // Each constructor assigns its own fixed ID, which is what tells the specifier types
            // apart when they are serialized under member 1.
            ID = Guid.Parse("fd53d32a-9ed9-45f6-8601-15d5aa5c5fdf");
        }
    }

    /// <summary>
    /// Specifies an identity agent service for the principal associated with the current session.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.IdentityServiceSpecifier)]
    public class IdentityServiceSpecifier : GuidServiceSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityServiceSpecifier"/> class.
        /// </summary>
        public IdentityServiceSpecifier()
        {
            // The identity and handshake IDs differ only in the final digit, so they must not be
            // swapped or truncated.
            ID = Guid.Parse("96ffc729-d3af-4d5c-af9c-37ca25de3d90");
        }
    }

    /// <summary>
    /// Specifies a handshake service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.HandshakeServiceSpecifier)]
    public class HandshakeServiceSpecifier : GuidServiceSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HandshakeServiceSpecifier"/> class.
        /// </summary>
        public HandshakeServiceSpecifier()
        {
            // Only the last digit differs from the identity service ID, and that one digit is
            // enough to keep the two services distinct.
            ID = Guid.Parse("96ffc729-d3af-4d5c-af9c-37ca25de3d91");
        }
    }

    /// <summary>
    /// Specifies a Open Authentication service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.OpenAuthenticationServiceSpecifier)]
    public class OpenAuthenticationServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a storage service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.StorageServiceSpecifier)]
    public class StorageServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a remote principal service.
    /// </summary>
    [SyntaxSpecification]
    public class RemotePrincipalServiceSpecifier : GuidServiceSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemotePrincipalServiceSpecifier"/> class.
        /// </summary>
        public RemotePrincipalServiceSpecifier()
        {
            // The remote principal specifier has no SerializationSyntax identifier of its own, so
            // its fixed GUID is what tells it apart.
            ID = Guid.Parse("cb6247e5-9804-4f97-b64c-ac3c1110ab22");
        }
    }

    /// <summary>
    /// Abstract base specifier for log forwarding services.
    /// </summary>
    public abstract class LogForwardingServiceSpecifier : GuidServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a Simple log service.
    /// </summary>
    [SyntaxSpecification]
    public class SimpleLogServiceSpecifier : LogForwardingServiceSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleLogServiceSpecifier"/> class.
        /// </summary>
        public SimpleLogServiceSpecifier()
        {
            // new Guid(string) and Guid.Parse accept the same hyphenated format here, and a
            // malformed literal throws in either case.
            ID = new Guid("4099af9b-011b-46d3-8a04-a55b1c96907e");
        }
    }

    /// <summary>
    /// Specifies a Target log service.
    /// </summary>
    [SyntaxSpecification]
    public class TargetLogForwardingServiceSpecifier : LogForwardingServiceSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetLogForwardingServiceSpecifier"/> class.
        /// </summary>
        public TargetLogForwardingServiceSpecifier()
        {
            // Both log forwarding specifiers share a base class, so only this ID separates them
            // from the simple log service.
            ID = new Guid("be533861-3cc2-435f-8864-1ab4832d2de2");
        }
    }

    /// <summary>
    /// Specifies a database service.
    /// </summary>
    [SyntaxSpecification]
    public class DatabaseServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an MSSQL database service.
    /// </summary>
    [SyntaxSpecification]
    public class MssqlDatabaseServiceSpecifier : DatabaseServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an SQLite database service.
    /// </summary>
    [SyntaxSpecification]
    public class SqliteDatabaseServiceSpecifier : DatabaseServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a VDB database service.
    /// </summary>
    [SyntaxSpecification]
    public class VdbDatabaseServiceSpecifier : DatabaseServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an SQLServer Compact database service.
    /// </summary>
    [SyntaxSpecification]
    public class SqlCompactDatabaseServiceSpecifier : DatabaseServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a npgsql database service.
    /// </summary>
    [SyntaxSpecification]
    public class NpgsqlDatabaseServiceSpecifier : DatabaseServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a domain service.
    /// </summary>
    [SyntaxSpecification(@"
            dotted-string . SetDomainName($) .
            ServiceSpecifier . Specifier = $ .
        ")]
    public class DomainServiceSpecifier : ServiceSpecifier
    {
        /// <summary>
        /// Gets/sets the service specifier
        /// </summary>
        public ServiceSpecifier Specifier;

        /// <summary>
        /// Gets/sets the domain
        /// </summary>
        public QUASADEX.Commands.Identity.DomainSpecifier Domain;

        /// <summary>
        /// Gets/sets the selector value
        /// </summary>
        public object Selector;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainServiceSpecifier"/> class.
        /// </summary>
        public DomainServiceSpecifier() {}


        /// <summary>
        /// Initializes a new instance of the <see cref="DomainServiceSpecifier"/> class.
        /// </summary>
        /// <param name="domainame">The domain name.</param>
        /// <param name="spec">The specifier.</param>
        public DomainServiceSpecifier(string domainame, ServiceSpecifier spec)
        {
            // The domain name is lower-cased here, which makes names that differ only in case
            // compare equal, and a null domainame throws NullReferenceException.
            Domain = new Identity.InternetDomainSpecifier {Name = domainame.ToLower()};
            Specifier = spec;
        }

        /// <summary>
        /// Returns the text representation of this specifier.
        /// </summary>
        /// <returns>The domains service specifier text representation.</returns>
        public override string ToString()
        {
            // Throws if Domain is null, as it is after the parameterless constructor, while a null
            // Specifier only prints empty text.
            return GetType().Name + "(" + Domain.Name + ", " + Specifier?.ToString() + ")";
        }

        /// <summary>
        /// Unlike the constructor, this syntax path does not lower-case the name, so names built
        /// the two ways can differ in case.
        /// </summary>
        void SetDomainName( string argument ) => Domain = new Identity.InternetDomainSpecifier( argument );
    }

    /// <summary>
    /// Specifies a cluster node service.
    /// </summary>
    [SyntaxSpecification]
    [ServiceTypeUri( "quasadex:cube:1813" )]
    [SerializationSyntax(SyntaxIdentifier.CubeClusterNodeServiceSpecifier)]
    public class CubeClusterNodeServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies the storage utilization reporting service.
    /// </summary>
    [SyntaxSpecification]
    [ServiceTypeUri( "quasadex:cube:1922:sur" )]
    public class CubeStorageUtilizationReportingServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a quasadex shell service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.QuasadexShellServiceSpecifier)]
    public class QuasadexShellServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an http service.
    /// </summary>
    public class HttpServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an SMTP exchanger service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.SmtpExchangerServiceSpecifier)]
    public class SmtpExchangerServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an SMTP relay service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.SmtpRelayServiceSpecifier)]
    public class SmtpRelayServiceSpecifier : ServiceSpecifier, ISupportBasicCredentials
    {
    }

    /// <summary>
    /// Specifies a POP3 service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.Pop3ServiceSpecifier)]
    public class Pop3ServiceSpecifier : ServiceSpecifier, ISupportBasicCredentials
    {
    }

    /// <summary>
    /// Specifies an IMAP service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.ImapServiceSpecifier)]
    public class ImapServiceSpecifier : ServiceSpecifier, ISupportBasicCredentials
    {
    }

    /// <summary>
    /// Specifies a quasadex mail service.
    /// </summary>
    public class QuasadexMailServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a quasadex domain acquisition service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.QuasadexDomainAcquisitionServiceSpecifier)]
    public class QuasadexDomainAcquisitionServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a quasadex key distribution service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax( SyntaxIdentifier.QuasadexKeyDistributionServiceSpecifier )]
    public class QuasadexKeyDistributionServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a quasadex frontend service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax( SyntaxIdentifier.QuasadexFrontendServiceSpecifier )]
    public class QuasadexFrontendServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a sur service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax( SyntaxIdentifier.SurServiceSpecifier )]
    public class SurServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a Sua service.
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax( SyntaxIdentifier.SuaServiceSpecifier )]
    public class SuaServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies a soft adviser service.
    /// </summary>
    public class SoftAdviserServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Specifies an Ssh service.
    /// </summary>
    [SyntaxSpecification]
    public class SshServiceSpecifier : ServiceSpecifier, ISupportBasicCredentials
    {
    }

    /// <summary>
    /// Represents an assembly specifier.
    /// </summary>
    [SyntaxSpecification(@"
        LabelSyntax . AssemblyName = $ .
    ")]
    public class AssemblySpecifier : Specifier
    {
        /// <summary>
        /// Gets/sets the assembly name.
        /// </summary>
        public object AssemblyName;
    }

    /// <summary>
    /// Specifies a command routing service
    /// </summary>
    [SyntaxSpecification]
    [SerializationSyntax(SyntaxIdentifier.CommandRoutingServiceSpecifier)]
    public class CommandRoutingServiceSpecifier : ServiceSpecifier
    {
    }

    /// <summary>
    /// Represents a component specifier.
    /// </summary>
    [SyntaxSpecification(@"
        RuntimeTypeReference . ComponentType = $ .
        {
            WITH NameValueDictionarySyntax . Properties = $ .
        |
            METHOD LabelSyntax . Method = $ .
        }
    ")]
    public class ComponentSpecifier
    {
        /// <summary>
        /// Gets/sets the component type.
        /// </summary>
        public RuntimeTypes.RuntimeTypeReference ComponentType;

        /// <summary>
        /// Gets/sets the properties.
        /// </summary>
        public QUASADEX.Language.Syntax.NameValueDictionarySyntax Properties;

        /// <summary>
        /// Gets/sets the method.
        /// </summary>
        public object Method;
    }

    /// <summary>
    /// Specifier for an outboard session manager service.
    /// </summary>
    public class SessionManagerServiceSpecifier : ServiceSpecifier
    {
    }
}
