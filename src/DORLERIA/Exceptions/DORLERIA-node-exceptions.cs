/*
 * Declares the library's exception types, one per failure kind. Each class only forwards its
 * message and, where offered, an inner exception to its base, and keeps no state of its own. Most
 * derive from Exception, but three derive from AggregateException so handlers can walk
 * InnerExceptions. One derives from NotSupportedException and one from
 * ChangeSetSerializationException, so catch clauses for those bases also catch them. Constructor
 * sets differ by type: some accept only a message, some need an inner exception.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Exceptions {
  /// <summary>
  /// Offers an empty form and a message form; RepositoryUriException, CertificateMissingException,
  /// CryptogramProtectedException, InvalidHostResponseException and ManifestRegistrationException
  /// share this pair.
  /// </summary>
  public class RepositoryManifestException: Exception {
    public RepositoryManifestException() : base() {
      }
    public RepositoryManifestException(string message):base(message) {
      }
    }

  public class RepositoryUriException: Exception {
    public RepositoryUriException(): base() {
      }
    public RepositoryUriException(string message) : base(message) {
      }
    }

  public class CertificateMissingException: Exception {
    public CertificateMissingException(): base() {
      }
    public CertificateMissingException(string message):base(message) {
      }
    }

  /// <summary>
  /// Three forms let a rejection carry nothing, a message, or a message with the caught exception
  /// behind it.
  /// </summary>
  public class CertificateRejectedException: Exception {

    public CertificateRejectedException(): base() {
      }

    public CertificateRejectedException(string message) : base(message) {
      }

    public CertificateRejectedException(string message,Exception inner):base(message,inner) {
      }
    }

  public class CertificateRequestException: Exception {
    public CertificateRequestException(string message) : base(message) {
      }
    }

  public class CertificateTrustException: Exception {
    public CertificateTrustException():base() {
      }
    /// <summary>
    /// inner defaults to null, so this one constructor serves callers with or without a cause; base
    /// Exception accepts a null inner.
    /// </summary>
    public CertificateTrustException(string message,Exception inner=null):base(message,inner) {
      }
    }

  /// <summary>
  /// Has no parameterless form, since both constructors require a message. This type and
  /// RepositoryConnectException are the exceptions from this file listed in the component type
  /// array.
  /// </summary>
  public class CertificateUnresolvedException: Exception {
    public CertificateUnresolvedException(string message) : base(message) {
      }
    public CertificateUnresolvedException(string message, Exception inner) : base(message,inner) {
      }
    }

  [Serializable()]
  public class ChangeFrozenException: Exception {
    /// <summary>
    /// Chains to the message constructor with a fixed coded message, so throwing with no arguments
    /// still gives readable text.
    /// </summary>
    public ChangeFrozenException() : this("E2842-01: cannot modify a frozen changeset.") {
      }
    public ChangeFrozenException(string message) : base(message) {
      }
    }

  [Serializable()]
  public class ChangeSetIncompleteException: Exception {
    public ChangeSetIncompleteException(string message): base(message) {
      }
    }

  public class ChangeSetMetadataException: Exception {
    /// <summary>
    /// The optional inner lets one constructor either wrap a caught exception or stand alone. The
    /// publication, serialization, file store and store connect exceptions follow the same pattern.
    /// </summary>
    public ChangeSetMetadataException(string message, Exception inner=null) : base(message, inner) {
      }
    }

  public class ChangeSetPublicationException: Exception {
    public ChangeSetPublicationException(string message, Exception inner=null) : base(message, inner) {
      }
    }

  public class ChangeSetSerializationException: Exception {
    public ChangeSetSerializationException(string message, Exception inner = null) : base(message, inner) {
      }
    }

  public class ChannelAdviceException: Exception {
    public ChannelAdviceException() : base() {
      }
    /// <summary>
    /// Besides the empty form, only a message-plus-inner constructor exists, so a message without a
    /// cause needs null as inner; ChannelValidationException is built the same way.
    /// </summary>
    public ChannelAdviceException(string message, Exception inner) : base(message, inner) {
      }
    }

  public class ChannelValidationException: Exception {
    public ChannelValidationException() : base() {
      }
    public ChannelValidationException(string message,Exception inner) : base(message,inner) {
      }
    }

  public class CollectionInaccessibleException: Exception {
    public CollectionInaccessibleException(string message) : base(message) {
      }
    }

  public class CollectionManifestNotFoundException: Exception {
    public CollectionManifestNotFoundException(string message) : base(message) {
      }
    }

  public class CollectionMountException: Exception {

    public CollectionMountException(): base() {
      }

    public CollectionMountException(string message,Exception innerException) : base(message,innerException) {
      }
    }

  public class CollectionNotAvailableException: Exception {
    public CollectionNotAvailableException(string message) : base(message) {
      }
    }

  /// <summary>
  /// The two-argument constructor makes innerException the sole entry of InnerExceptions, and the
  /// base throws ArgumentNullException if it is null. The empty form leaves InnerExceptions empty.
  /// </summary>
  public class CollectionSynchronizationException: AggregateException {

    public CollectionSynchronizationException(): base() {
      }

    public CollectionSynchronizationException(string message,Exception innerException): base(message,innerException) {
      }
    }

  public class CredentialMissingException: Exception {
    public CredentialMissingException(string message) : base(message) {
      }
    }

  public class CryptogramProtectedException: Exception {

    public CryptogramProtectedException(): base() {
      }

    public CryptogramProtectedException(string message) : base(message) {
      }
    }

  public class DigestMismatchException: Exception {
    public DigestMismatchException(string message) : base(message) {
      }
    }

  public class FileStoreException: Exception {
    public FileStoreException(string message,Exception inner=null) : base(message,inner) {
      }
    }

  public class HtmlContentException: Exception {
    public HtmlContentException(string message) : base(message) {
      }
    }


  [Serializable()]
  public class InvalidAttributeNameException: Exception {
    /// <summary>
    /// Only a fixed coded message is available, so the malformed name itself cannot be attached to
    /// the exception.
    /// </summary>
    public InvalidAttributeNameException() : base("E2377-07: attribute name was malformed.") {
      }
    }

  [Serializable()]
  public class InvalidFileNameException: Exception {
    public InvalidFileNameException(string message) : base(message) {
      }
    }

  public class InvalidHostResponseException: Exception {

    public InvalidHostResponseException(): base() {
      }

    public InvalidHostResponseException(string message) : base(message) {
      }
    }

  public class InvalidPasswordException: Exception {
    /// <summary>
    /// Requires an inner argument; pass null when no cause exists, which base Exception accepts.
    /// </summary>
    public InvalidPasswordException(string message, Exception inner) : base(message, inner) {
      }
    }

  public class InvalidUserNameException: Exception {

    public InvalidUserNameException(): base() {
      }

    public InvalidUserNameException(string message,Exception inner) : base(message,inner) {
      }
    }

  public class InventoryUnavailableException: Exception {
    public InventoryUnavailableException(string message, Exception inner) : base(message, inner) {
      }
    }

  public class ManifestRegistrationException: Exception {

    public ManifestRegistrationException(): base() {
      }

    public ManifestRegistrationException(string message) : base(message) {
      }
    }

  public class ManifestValidationException: AggregateException {
    /// <summary>
    /// The message-only form leaves InnerExceptions empty. The second form takes the collected
    /// failures, and the base throws ArgumentNullException if the sequence or any element is null.
    /// </summary>
    public ManifestValidationException(string message) : base(message) {
      }
    public ManifestValidationException(string message,IEnumerable<Exception> inners) : base(message,inners) {
      }
    }

  public class ProtectionKeyUnavailableException: Exception {

    public ProtectionKeyUnavailableException(string message) : base(message) {
      }
    }

  public class PublicationDecodingException:Exception {
    public PublicationDecodingException(string message,Exception inner) : base(message,inner) {
      }
    }

  public class PublicationRegistrationException:Exception {
    public PublicationRegistrationException() : base() {
      }
    public PublicationRegistrationException(string message,Exception inner) : base(message,inner) {
      }
    }

  public class RepositoryAccessException: Exception {
    public RepositoryAccessException(string message) : base(message) {
      }
    }

  public class RepositoryConfigurationException: Exception {
    public RepositoryConfigurationException(string message) : base(message) {
      }
    }

  public class RepositoryConnectException: Exception {

    public RepositoryConnectException() : base() {
      }

    public RepositoryConnectException(string message) : base(message) {
      }

    public RepositoryConnectException(string message,Exception inner):base(message,inner) {
      }
    }

  public class RepositoryMissingException: Exception {
    public RepositoryMissingException(string message) : base(message) {
      }
    }

  /// <summary>
  /// Like RepositoryConnectException and RepositoryRequiredException, offers all three usual forms:
  /// empty, message, and message with inner.
  /// </summary>
  public class RepositoryNotFoundException: Exception {
    public RepositoryNotFoundException() : base() {
      }

    public RepositoryNotFoundException(string message) : base(message) {
      }

    public RepositoryNotFoundException(string message,Exception inner) : base(message,inner) {
      }
    }

  public class RepositoryRequiredException: Exception {
    public RepositoryRequiredException() : base() {
      }
    public RepositoryRequiredException(string message) : base(message) {
      }
    public RepositoryRequiredException(string message, Exception inner) : base(message, inner) {
      }
    }

  public class RepositoryTransferException: AggregateException {
    /// <summary>
    /// Only the collection form exists, so every instance reports its causes through
    /// InnerExceptions, with the same null checks as above.
    /// </summary>
    public RepositoryTransferException(string message,IEnumerable<Exception> inner) : base(message,inner) {
      }
    }

  public class StoreConnectException: Exception {
    public StoreConnectException(string message, Exception inner = null) : base(message,inner) {
      }
    }

  /// <summary>
  /// A catch for NotSupportedException also handles this type.
  /// </summary>
  public class VolumeInformationNotAvailableException: NotSupportedException {
    public VolumeInformationNotAvailableException(string message) : base(message) {
      }
    }

  /// <summary>
  /// Handlers for ChangeSetSerializationException also catch this XML-specific subtype; inner stays
  /// optional in both.
  /// </summary>
  public class XmlChangeSetSerializationException: ChangeSetSerializationException {
    public XmlChangeSetSerializationException(string message, Exception inner = null) : base(message,inner) {
      }
    }
  }
