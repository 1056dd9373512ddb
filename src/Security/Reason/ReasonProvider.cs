using Security.Reason;

namespace Security.Reason
{
  /// <summary>
  ///  Encapsulates an unspecific security principal reason.
  /// </summary>

    public class UnspecifiedReason : SecurityReason
    {

    }

#region ECA Reasons

    /// <summary>
    ///   Encapsulates a reason delivered by an authenticator indicating that a subscriber's
    ///   name does not match a all or part of an X.509 certificate issued to the subscriber.
    /// </summary>

    [Security.Serialization.BERProtocolSerializationAttribute (Security.SecuritySerializationIdentifier.InvalidSubscriberNameReason)]

    public class InvalidSubscriberNameReason : SecurityReason
    {

    }

    /// <summary>
    ///   Encapsulates a reason delivered by an authenticator indicating that an
    ///   activation code already issued to subscriber must be updated before 
    ///   authentication is allowed. This may mean that the subscriber's activation
    ///   code record has been considered consumed or due to exceeded the time defined
    ///   as the maximum allowed to consume the record.
    /// </summary>

    [Security.Serialization.BERProtocolSerializationAttribute (Security.SecuritySerializationIdentifier.ActivationCodeRequiredReason)]

    public class ActivationCodeRequiredReason : SecurityReason
    {

    }

    /// <summary>
    ///   Encapsulates a reason delivered by an authenticator indicating that a subscriber's
    ///   certificate could not be issued by the authenticator. For instance, the certificate
    ///   issuer, or certificate authority (CA), may be offline, and might not be able to issue
    ///   a certificate should the next subscriber authentication advance to require the
    ///   client to submit a certificate signing request.
    /// </summary>

    [Security.Serialization.BERProtocolSerializationAttribute (Security.SecuritySerializationIdentifier.CertificateIssueReason)]

    public class CertificateIssueReason : SecurityReason
    {

    }

    /// <summary>
    ///  Encapsulates a reason delivered by an authenticator indicating that a subscriber's
    ///  credential is not valid for authentication purposes. For instance, an authenticator
    ///  may delivery this reason if the subscriber submits invalid credentials on an authentication
    ///  attempt.
    /// </summary>

    [Security.Serialization.BERProtocolSerializationAttribute (Security.SecuritySerializationIdentifier.InvalidCredentialReason)]

    public class InvalidCredentialReason : SecurityReason
    {

    }

#endregion
}
