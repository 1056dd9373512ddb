using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Errors;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace QUASADEX.Exceptions
{

    /// <summary>
    /// Exception types for the platform. Types that implement IGeneralException can be selected by
    /// that interface when callers handle errors.
    /// </summary>
    public class AccessRestrictionException : Exception
    {
        public AccessRestrictionException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class ActionNotSupportedException : NotSupportedException, IGeneralException
    {
        public ActionNotSupportedException(string message)
            : base(message)
        {
        }
        public ActionNotSupportedException(string message, Exception innerException)
		: base(message, innerException)
		{
		}
    }

    public class ActivationException : Exception, IGeneralException
    {
        public ActivationException(string message) : base(message)
		{
		}
    }

    public class AddressBookNameException : Exception
    {
        public AddressBookNameException(string message) : base(message)
		{
		}
    }

    public class AnchorDataValidationException : Exception
    {
        public AnchorDataValidationException(string message) : base(message)
		{
		}
    }

    public class AnchorSecurityUnavailableException : Exception, IGeneralException
    {
        public AnchorSecurityUnavailableException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class AnchorUnavailableException : Exception, IGeneralException
    {
        public AnchorUnavailableException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class AssetExtractionException : Exception, IGeneralException
    {
        public AssetExtractionException(string message) : base(message)
		{
		}
    }

    /// <summary>
    /// The fixed codes E2244-06 and E2244-07 go into the message text, so callers can tell the two
    /// forms apart.
    /// </summary>
    public class AssetIdentifierMalformedException : Exception
    {
        public AssetIdentifierMalformedException(string argument)
            : base($"E2244-06: asset identifier {argument.Quote()} is malformed.")
		{
		}

        public AssetIdentifierMalformedException(string argument, string suffix)
            : base($"E2244-07: asset identifier {argument.Quote()} is malformed: {suffix}")
		{
		}
    }

    /// <summary>
    /// A required asset could not be found.
    /// </summary>
	/// <remarks>
	/// The exception must be serializable to be passed across AppDomain boundaries.
	/// </remarks>
	[Serializable]
    public class AssetNotFoundException : Exception, IGeneralException
    {
        public AssetNotFoundException(string message) : base(message)
		{
		}
    }

    /// <summary>
    /// Abstract base, so callers can catch every authentication failure through this one type.
    /// </summary>
    public abstract class AuthenticationException : Exception, IGeneralException
    {
        public AuthenticationException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class AuthenticationProcedureException : AuthenticationException
    {
        public AuthenticationProcedureException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class AuthenticationConfigurationException : AuthenticationException
    {
        public AuthenticationConfigurationException(string message) : base(message, null)
		{
		}
    }

    public class AuthenticationRequiredException : AuthenticationException
    {
        public AuthenticationRequiredException(string message, Exception? inner = null) : base(message, inner)
		{
		}
	}

    /// <summary>
    /// Thrown when the given username or password is invalid,
    /// </summary>
    public class AuthenticationCredentialException : AuthenticationException
    {
        /// <summary>
        /// The message is fixed, so callers cannot supply detail about which credential was wrong.
        /// </summary>
        public AuthenticationCredentialException() : base("E2209-16: authentication failed, invalid username or password.")
		{
		}
    }

    public class AuthenticationConnectionException : AuthenticationException, IGeneralException
    {
        public AuthenticationConnectionException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class AuthenticationStatusException : AuthenticationException, IGeneralException
    {
        public AuthenticationStatusException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class AuthenticationPairingException : AuthenticationException, IGeneralException
    {
        public AuthenticationPairingException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class OpenIdentityAuthenticationException : Exception
    {
        public OpenIdentityAuthenticationException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    /// <summary>
    /// Derives from AggregateException so it can carry several underlying handshake errors.
    /// </summary>
    public class AuthenticationHandshakeException : AggregateException, IGeneralException
    {
        public AuthenticationHandshakeException(string message) : base(message)
		{
		}

        public AuthenticationHandshakeException(string message, Exception error) : base(message, error)
        {
        }

        public AuthenticationHandshakeException(string message, IEnumerable<Exception> errors) : base(message, errors)
        {
        }
    }

    public class AuthenticationFailedException : AuthenticationException
    {
        public AuthenticationFailedException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

	public class AuthenticationTicketUnavailableException : Exception
	{
		/// <summary>
		/// The ex argument is accepted but not passed to the base constructor, so it is not kept as
		/// InnerException.
		/// </summary>
		public AuthenticationTicketUnavailableException(string message, Exception ex) : base(message)
		{
		}
	}

    public class AuthorityConfigurationException : Exception, IGeneralException
    {
        public AuthorityConfigurationException(string message) : base(message)
		{
		}
    }
    
    public class AuthorityConnectorException : Exception, IGeneralException
    {
        public AuthorityConnectorException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class AuthorityNotFoundException : Exception
    {
        public AuthorityNotFoundException(string message) : base(message)
		{
		}
    }

    public class AuthoritySubscriberNameException : Exception
    {
        public AuthoritySubscriberNameException(string message) : base(message)
		{
		}
    }

    public class AutomaticEnrollmentException : Exception
    {
        public AutomaticEnrollmentException(string message) : base(message)
		{
		}
    }

    public class BuildToolException : Exception, IGeneralException
    {
        public BuildToolException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class BuildToolConfigurationException : BuildToolException
    {
        public BuildToolConfigurationException(string message) : base(message, null)
        {
        }
    }

    public class BuildToolBuildException : BuildToolException
    {
        public BuildToolBuildException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class BuildToolUndeterminedException : BuildToolException
    {
        public BuildToolUndeterminedException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class BuildToolDetectionException : BuildToolException
    {
        public BuildToolDetectionException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class BuildToolUnexpectedException : BuildToolException
    {
        public BuildToolUnexpectedException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class CallException : Exception, IGeneralException
    {
        public CallException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class CatalogImportException : Exception
    {
        public CatalogImportException(string message) : base(message)
		{
		}
    }

    public class CatalogNoMatchingException : Exception
    {
        public CatalogNoMatchingException(string message) : base(message)
		{
		}
    }

    public class CatalogPublicationException : Exception, IGeneralException
    {
        public CatalogPublicationException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class CatalogPublicationNotFoundException : Exception, IGeneralException
    {
        public CatalogPublicationNotFoundException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class CatalogSearchException : ArgumentException
    {
        public CatalogSearchException(string message) : base(message)
		{
		}
    }

    /// <summary>
    /// The catalog connector needs propper cube storage to run, but no suitable
    /// storage was provided.
    /// </summary>
    public class CatalogStorageRequiredException : Exception, IGeneralException
    {
        public CatalogStorageRequiredException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The catalog connector needs propper cube storage to run, but no suitable
    /// storage was provided.
    /// </summary>
    public class CatalogStorageUnavailableException : Exception, IGeneralException
    {
        public CatalogStorageUnavailableException(string message, Exception? ex=null) : base(message, ex)
        {
        }
        /// <summary>
        /// The message is built from the domain name under code E2146-06.
        /// </summary>
        public CatalogStorageUnavailableException(DomainSpecifier domspec, Exception? ex = null) : base($"E2146-06: domain {domspec.Name.Quote()} catalog unavailable.", ex)
        {
        }
    }

    public class CatalogUnavailableException : Exception, IGeneralException
    {
        public CatalogUnavailableException(string message) : base(message)
		{
		}
    }

    public class CertificateActivationException : Exception
    {
        public CertificateActivationException(string message, Exception inner) : base(message, inner)
		{
		}
    }

    public class CertificateArgumentException : ArgumentException, IGeneralException
    {
        public CertificateArgumentException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    [System.Serializable]
    public class CertificateConversionException : Exception, IGeneralException
    {
        public CertificateConversionException(string message): base(message)
		{
		}
    }

    public class CertificateInstallException : Exception
    {
        public CertificateInstallException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    /// <summary>
    /// Failure while requesting a certificate from an authority. 
    /// </summary>
    public class CertificateRequestException : Exception, IGeneralException
    {
        public CertificateRequestException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class CertificateSelectionException : Exception
    {
        public CertificateSelectionException(string message) : base(message)
		{
		}
    }

    public class CertificateSubscriberNameException : Exception, IExceptionWithReasonCode, IGeneralException
    {
        /// <summary>
        /// The reason code is fixed for every instance of this type.
        /// </summary>
        public ErrorReasonCode Code => ErrorReasonCode.CertificateSubscriberName;
        public CertificateSubscriberNameException(string message) : base(message)
		{
		}
    }

	/// <summary>
	/// Asked for the certificate but it has not been configured
	/// therefore the there is no certificate to be handed back
	/// to the client.
	/// </summary>
	public class CertificateUnavailableException : Exception, IExceptionWithReason, IGeneralException
	{
		/// <summary>
		/// Each access creates a new reason object.
		/// </summary>
		public ErrorReason Reason => new CertificateMissingReason();
		public CertificateUnavailableException(string message) : base(message)
		{
		}
    }

    public class ChainExtendingException : Exception
    {
        public ChainExtendingException(string message) : base(message)
		{
		}
    }

    public class ClientAuthenticationException : Exception, IGeneralException
    {
        public ClientAuthenticationException(string message, Exception? inner=null) : base(message, inner)
		{
		}
    }

    public class ClientCommunicationException : Exception
    {
        public ClientCommunicationException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class ClientConnectionException : Exception, IGeneralException
    {
        public ClientConnectionException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    /// <summary>
    /// Commands can be rejected in bulk when the client is not allowed to issue
    /// them for what ever reason. Such an exception is sent by the connector to
    /// the client.
    /// </summary>
    /// <example>
    /// The checkout failed because a certificate is not present. The server cannot
    /// access the offered content without a valid certificate.
    /// </example>
    [System.Serializable]
    public class CommandAccessDeniedException : Exception, IGeneralException
    {
        public CommandAccessDeniedException (string message) : base(message)
		{
		}
    }

    /// <summary>
    /// Exception that can be thrown by a connector or a command to indicate
    /// that something, somewhere, failed.
    /// </summary>
    public class CommandErrorException : AggregateException
    {
        /// <summary>
        /// Aggregates every failure the command produced.
        /// </summary>
        public CommandErrorException(string message, IEnumerable<Exception> inner) : base(message, inner)
		{
		}
    }

    /// <summary>
    /// Exception that can be thrown by a connector or a command to indicate
    /// that something, somewhere, failed. Unlike the CommandErrorException this
    /// exception can be serialized by The command serializer and transmitted to
    /// a remote connector.
    /// </summary>
    public class CommandErrorInfoException : ErrorInfoException
    {
        public CommandErrorInfoException(ErrorInfo info, IEnumerable<Exception> inner) : base(info, inner)
		{
		}
    }

	/// <summary>
	/// An exception that is thrown when the command is not
	/// executed properly. It cannot be serialized.
	/// </summary>
	/// <remarks>
	/// Thrown only in the local connector (not in a proxy)
	/// or by the command adapter layer when invalid commands
	/// are passed.
	/// </remarks>
	/// <example>
	/// AddNamespaceCommand failed because the target namespace
	/// already exists.
	/// </example>
	[System.Serializable]
	public class CommandExecutionException : Exception, IGeneralException
    {
        public CommandExecutionException(string message, Exception ex) : base(message, ex)
		{
		}
    }

    public class CommandFlowException : ControllerException
    {
        /// <summary>
        /// CallerLineNumber fills in the throwing line when the caller leaves it out. Do not pass
        /// it explicitly.
        /// </summary>
        public CommandFlowException(object controller,string message,[CallerLineNumber] int line=0) : base(controller, message, line) { }
    }

    public class CommandLoadException : Exception
    {
        public CommandLoadException(string message, Exception inner) : base(message, inner)
		{
		}
    }

	/// <summary>
	/// Only thrown when an unexpected transform error occurres.
	/// 
	/// For example: attempting to transmit a fault on a call stack
	/// where the fault content is composed of IUnknown records
	/// that are not suported on the remote side.
	/// </summary>
	public class CommandTransformException : Exception
    {
        public CommandTransformException(string message) : base(message)
        {
        }
    }

	public class CommunicationInputException : Exception
	{
		public CommunicationInputException (string message) : base(message)
		{
		}
	}

    /// <summary>
    /// Thrown when the expected configuration of a worker does not contain the
    /// expected items.
    /// </summary>
    public class ConfigurationMissingException : Exception, IGeneralException
    {
        public ConfigurationMissingException(string message, Exception? inner=null) : base(message, inner)
		{
		}
    }

    /// <summary>
    /// Thrown when the expected configuration cannot be parsed.
    /// </summary>
    public class ConfigurationParsingException : Exception, IGeneralException
    {
        public ConfigurationParsingException(string message, Exception inner) : base(message, inner)
		{
		}
    }

    /// <summary>
    /// Generic Exception during Registry Opeations.
    /// </summary>
    public class ConfigurationRegistryException: Exception
    {
        public ConfigurationRegistryException(string message, Exception inner = null) : base(message, inner)
		{
		}
    }

    public class ConfigurationWriteException : Exception, IGeneralException
    {
        public ConfigurationWriteException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class ConstructorNotFoundExeception : Exception
    {
        public ConstructorNotFoundExeception(string message) : base(message)
		{
		}
    }

    public class ContentDigestMismatchException : Exception
    {
        public ContentDigestMismatchException(string message) : base(message)
        {
        }
    }

    public class ContentPresenterException : Exception, IGeneralException
    {
        public ContentPresenterException(string message) : base(message)
		{
		}
    }

    public class ContingentManifestNotFoundException : Exception, IGeneralException
    {
        public ContingentManifestNotFoundException(string message, Exception? inner = null) : base(message, inner)
		{
		}
    }

    public class ContractFailedException : Exception
    {
        public ContractFailedException(string message, Exception inner) : base(message, inner)
		{
		}
    }

    [System.Serializable]
    public class ControllerArgumentException : ControllerException
    {
        /// <summary>
        /// The line defaults to the call site through CallerLineNumber.
        /// </summary>
        public ControllerArgumentException(object controller, string message, [CallerLineNumber] int line = 0) : base(controller, message, line)
        {
        }

    }

    public class ControllerAssetRequiredException : ControllerException
    {
        public ControllerAssetRequiredException(object controller, string message, [CallerLineNumber] int line = 0) : base(controller, message, line)
        {
        }
    }

    public class ControllerConfigurationException : ControllerException
    {
        public ControllerConfigurationException(object controller,string message,[CallerLineNumber] int line=0) : base(controller, message, line) { }
    }
}
