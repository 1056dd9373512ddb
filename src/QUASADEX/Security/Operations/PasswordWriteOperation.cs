/*
 * Writes a password to a location as a protected blob. The password expression is converted to a
 * string and encoded as UTF-8, then passed through a protector chosen from the command's
 * protection stereotype. The choices are platform protection for the current user or the local
 * machine, or a CMS envelope encrypted to the certificates given by the command. Execute resolves
 * the target, refuses to overwrite an existing one unless Replace is set, writes the protected
 * stream and closes the resolved container. WithNode must be called first, since every value
 * derives from Node.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace QUASADEX.Security.Operations
{
  using Common;
  using QUASADEX;
  using QUASADEX.Exceptions;
  using QUASADEX.Interfaces;
  using QUASADEX.Extensions;
  using QUASADEX.Commands;
  using QUASADEX.Commands.Content.Specifiers;
  using QUASADEX.Commands.Security;
  using QUASADEX.Commands.Security.Credentials;
  using QUASADEX.Security.Abstract;
  using QUASADEX.StereoTypes.Credentials;
  using QUASADEX.Operations;

  internal class PasswordWriteOperation
    : PasswordOperation
  {
    #region Value members ...
    /// <summary>
    /// Cached by hand rather than through Lazy. It is filled only by a successful conversion in
    /// ValidatePassword, so a failed conversion is tried again on the next read.
    /// </summary>
    private
    byte[] _password;

    private readonly
    Lazy<Func<byte[],System.IO.Stream>> _protector;

    /// <summary>
    /// Resolved only when CMS protection enumerates the recipients; the platform protections never
    /// read it.
    /// </summary>
    private readonly
    Lazy<X509Certificate2Collection> _recipients;
    #endregion

    #region Recipients property ...
    protected
    X509Certificate2Collection Recipients
    {
      get
        => _recipients.Value;
    } // Recipients
    #endregion
    #region Node property ...
    protected PasswordWriteCommand Node
    {
      get;
      private set;
    }
    #endregion
    #region Password property ...
    /// <summary>
    /// Each read goes through ValidatePassword, which returns the cached bytes after the first
    /// success.
    /// </summary>
    protected
    byte[] Password
    {
      get
        => ValidatePassword();
    } // Password
    #endregion
    #region Protector property ...
    protected
    Func<byte[],System.IO.Stream> Protector
    {
      get
        => _protector.Value;
    } // Protector
    #endregion
    #region Replace property ...
    protected
    bool Replace
    {
      // Converted again on every read.
      get
        => ExpressionConverter.ConvertToBoolean(this.EC, Node.Replace, true);
    } // Replace
    #endregion

    #region Executable ...
    public
    PasswordWriteOperation(
      IExecutionContext           ec,
      OperationJournalWriter      journal = default(OperationJournalWriter)
      )
      : base( ec, journal )
    {
      _protector = new Lazy<Func<byte[],System.IO.Stream>>( ValidateProtection );
      _recipients = new Lazy<X509Certificate2Collection>( ValidateRecipients );
    } // PasswordWriteOperation ()


    public
    PasswordWriteOperation WithNode( PasswordWriteCommand node )
    {
      Node = node;
      return this;
    } // WithNode (..)
    #endregion

    #region Helpers ...
    private
    X509Certificate2Collection ValidateRecipients()
    {
      X509Certificate2Collection result = default(X509Certificate2Collection);
      object                    certificate;

      certificate = Node.Certificate;

      // Loops until a certificate collection is produced, so one argument can pass through several
      // forms. For example, a command is executed, its result may be a certificate result
      // collection, and that is converted and matched again.
      while ( result == null )
      {
        switch ( certificate )
        {
          case ICommandWithCertificateResult cmdresult:

            certificate = Target.Execute( cmdresult );
            break;

          case X509CertificateResultCollection collection:

            certificate = PlatformCertificateConverter.Convert( EC, collection );
            break;

          case X509Certificate2 certificate2:

            result = new X509Certificate2Collection( certificate2 );
            break;

          // A missing certificate gives an empty collection; only CMS protection rejects that,
          // inside CmsProtect.
          case null:

            result = new X509Certificate2Collection();
            break;

          default:

            // Any other type ends the loop with an exception that names the type.
            throw
              new NotSupportedException
              (
                $"E5039-17: certificate argument [{certificate.GetType().FullName}] was not supported."
              );
        }
      }

      return result;
    } // ValidateRecipients () 


    private
    Func<byte[], System.IO.Stream> ValidateProtection()
    {
      // A missing protection setting means current-user platform protection.
      switch ( Node.Protection ?? new CurrentUserProtectionStereoType() )
      {
        case CurrentUserProtectionStereoType _:

          // The flag passed to PlatformProtect is false here and true for the local-machine case
          // below.
          return b => PlatformProtect( b, false );

        case LocalMachineProtectionStereoType _:

          return b => PlatformProtect( b, true );

        case CmsProtectionStereoType _:

          return b => CmsProtect( b );
      }

      // Reached for a protection stereotype not matched above.
      throw
        new ArgumentException( $"E2690-11: password protection [{Node.Protection}] was not supported." );
    } // ValidateProtection ()


    /// <summary>
    /// Executes the password request,
    /// </summary>

    public
    object Execute()
    {
      object                    result = null;
      INamespaceHandle          container = null;


      try
      {
        container = NamespaceResolver.ResolveNamespace( EC, Node.Location, false );

        // An existing target is overwritten only when Replace converts to true.
        if ( container.Exists && ! Replace )
        {
          throw
            new ArgumentException( $"E2690-10: password file {container.URI.Quote()} already exists." );
        }

        // The password is read here, after the existence check, so a missing password is reported
        // only for a writable target. The protected stream is disposed once it is written.
        using ( System.IO.Stream buffer = Protector( Password) )
        {
          container.WriteStream( buffer );
        }
      }
      finally
      {
        // Runs after failures too; container is still null only when resolving the location itself
        // threw.
        if ( container == null )
        {
            // nop to suppress VS Code analysis warning
        }
        else ((IReferenceCountedObject)container).Close();
      }

      // Always returns null; success is signalled by not throwing.
      return result;
    } // Execute () 


    private
    byte[] ValidatePassword()
    {
      if ( _password == null )
      {
        // A null conversion is rejected as a missing argument; a string is stored as UTF-8 bytes.
        object password = ExpressionConverter.ConvertToString( this.EC, Node.Password );

        switch ( password )
        {
          case string chars:

            _password = chars.ToUTF8();
            break;

          case null:

            throw
              new ArgumentException( "E2690-12: password write argument required." );

          default:

            throw
              new ArgumentException( $"E2690-08: password write argument [{password}] was not accepted." );
        }
      }

      return _password;
    }


    private
    System.IO.Stream CmsProtect( byte[] content )
    {
      /*
       * Specifies the AES-256 encryption algorithm with a Cipher Block Chaining (CBC) block cipher mode.
       */
      const string              AS256PROTECTOR_ALGORITHMCODE = "2.16.840.1.101.3.4.1.42";
      var                       oid = new Oid( AS256PROTECTOR_ALGORITHMCODE );
      var                       contentinfo = new ContentInfo( content );
      var                       envelopes = new EnvelopedCms( contentinfo, new AlgorithmIdentifier( oid ) );
      var                       recipients = new CmsRecipientCollection();

      foreach ( var recipient in this.Recipients )
      {
        // Each recipient is identified in the envelope by issuer and serial number, so decrypting
        // needs a certificate that matches these and has its private key.
        var                 r = new CmsRecipient( SubjectIdentifierType.IssuerAndSerialNumber, recipient );

        recipients.Add( r );
      }

      // With no recipients the envelope could not be encrypted to anyone, so the write is refused.
      if ( recipients.Count == 0 )
      {
        // With no recipients the envelope could not be encrypted to anyone, so the write is
        // refused.
        throw
          new ArgumentException( "password write with CMS protection requires a certificate argument." );
      }

      envelopes.Encrypt( recipients );

      // Encode returns the encoded envelope, and a stream over it starts at position 0, ready for
      // WriteStream.
      return new System.IO.MemoryStream( envelopes.Encode() );
    } // CmsProtect ()
    #endregion
  } // PasswordWriteOperation {C}
}
