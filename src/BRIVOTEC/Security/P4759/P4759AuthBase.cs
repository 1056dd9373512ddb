/*
 * Shared machinery for both sides of the P4759 credentials handshake. The client sends a bare
 * nonce, the host answers with a signed Challenge, the client replies with a Response, and the
 * host finishes with a Ticket. Subclasses drive the steps and fill the nonce and secret fields.
 * This base wraps and unwraps messages in CMS, signing and optionally enveloping them. It also
 * encodes and decodes the three message types as BER sequences. Once a subclass sets the Completed
 * state, both peers can derive the same session key from the two secrets.
 */
#define TRACE

using System;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Xml.Schema;

using Common;
using Common.Logging;
using Common.Stateful;
using BRIVOTEC;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Exceptions;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using Serialization.BER;
using static Serialization.BER.BERExtensions;

namespace BRIVOTEC.Security.P4759
{
  /// <summary>
  /// M4760-20: CUBE authentication P4759; common base of the client and host sides of the credentials protocol.
  /// </summary>
  public abstract partial class P4759AuthBase: StatefulObject, IAuthenticationProtocol
  {
    #region -- fields --

    /// <summary>
    /// Client nonce: the client generates it in its first step, and the host stores the bytes it
    /// receives. Both Verify digests hash it.
    /// </summary>
    protected byte[] _nonceC;
    /// <summary>
    /// Client secret: created by the client for its Response and taken from the decoded Response on
    /// the host; first input to the session key.
    /// </summary>
    protected byte[] _secretC;

    /// <summary>
    /// Host nonce: created by the host for its Challenge and read back from the Challenge on the
    /// client.
    /// </summary>
    protected byte[] _nonceH;
    /// <summary>
    /// Host secret: created by the host for its Ticket and read back from the Ticket on the client;
    /// second input to the session key.
    /// </summary>
    protected byte[] _secretH;

    #endregion
    #region -- interface IAuthenticationProtocol --

    public abstract byte[] Transact(byte[] input);

    public IAuthenticationProtocolHost Host { get; }

    public Exception Error { get; }

    public int ID { get; }

    /// <summary>
    /// Becomes true only after a subclass moves to Completed at its final step; DeriveSessionKey
    /// refuses to run before that.
    /// </summary>
    public bool IsCompleted => State is Completed;

    public string ProtocolIdentifier => "P4759-05";

    public virtual X509Certificate2 RemoteCertificate {
      get {
        return null;
      }
    }

    /// <summary>
    /// ValidateRemoteCredential runs on the first read of RemoteCredential, and its result is
    /// cached; the base version yields null.
    /// </summary>
    private readonly Lazy<CubeNetCertificate> _remotecredential;

    public CubeNetCertificate RemoteCredential => _remotecredential.Value; 

    #endregion
    #region + construction and destruction +

    /// <summary>
    /// ID comes from a shared counter and appears in ToString to tell instances apart in traces.
    /// </summary>
    public P4759AuthBase(IAuthenticationProtocolHost host)
    {
      this.ID = ObjectNumberFactory.GetNextID();
      Host = host ?? throw new ArgumentNullException("host");
      _remotecredential = new Lazy<CubeNetCertificate>(ValidateRemoteCredential);
    }

    #endregion
    #region + 'private' debugging support +

    protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(P4759IOTraceFlag));

    protected virtual bool ShowCMS => false;

    protected virtual bool ShowEncoding => false;

    #endregion
    #region + 'private' non-primitive formatting +

    override public string ToString() => GetType().Name + "(" + ID.ToString() + ")";

    #endregion
    #region + derived helpers +

    /// <summary>
    /// A null message falls back to the generic P4759 failure text.
    /// </summary>
    protected void Check(bool condition, string message)
    {
      if (!condition)
        throw new AuthenticationException(message ?? "E4760-23: CUBE authentication P4759 check failed.");
    }

    protected virtual CubeNetCertificate ValidateRemoteCredential()
    {
      return null;
    }

    #endregion
    #region + cryptographic support +

    /// <summary>
    /// Exports the certificate as PFX and re-imports it into a fresh instance, which the caller
    /// must dispose.
    /// </summary>
    private X509Certificate2 CloneCertificateForCmsPrivateKey(X509Certificate2 c)
    {
      X509Certificate2 result;

      var buffer = c.Export(X509ContentType.Pfx, "password4771");
      result = new X509Certificate2(buffer, "password4771", X509KeyStorageFlags.DefaultKeySet);
      return result;
    }

    /// <summary>
    /// With a recipient, the content is encrypted first and the envelope is then signed. Without
    /// one, the content is only signed.
    /// </summary>
    protected byte[] WrapCms(byte[] content, X509Certificate2 csigner, X509Certificate2 crecipient = null)
    {
      SignedCms signed;
      ContentInfo cinfo = new ContentInfo(content);

      if (crecipient != null)
      {
        Trace(ShowCMS, "M4763-12: CMS envelope for " + crecipient.Subject.Quote() + " ...");
        var envel = new EnvelopedCms(cinfo);
        var crecp = new CmsRecipient(crecipient);
        envel.Encrypt(crecp);
        content = envel.Encode();

        // Rewrapping with an explicit content type marks the signed payload as an envelope;
        // UnWrapCms uses this OID to decide to decrypt.
        var octo = new Oid("1.2.840.113549.1.7.3");   // Mono's FromOidValue knows no envelopedData
        cinfo = new ContentInfo(octo, content);
      }
      try
      {
        using (var cprivsign = CloneCertificateForCmsPrivateKey(csigner))
        {
          // The SignerInfo names the signer by subject key identifier rather than issuer and
          // serial number.
          var csign = new CmsSigner(SubjectIdentifierType.SubjectKeyIdentifier);
          DebugVerifier.Assert(cprivsign.HasPrivateKey);
          csign.Certificate = cprivsign;
          signed = new SignedCms(cinfo);
          signed.ComputeSignature(csign);
        }

        Trace(ShowCMS, "M4763-12: CMS signed by " + csigner.Subject.Quote() + ".");
      }
      catch (Exception e)
      {
        // The failure is logged with its message, then rethrown with its original stack trace.
        Warning(true, "W4771-12: CMS signature computation failed: " + e.Message, e);
        throw e.PreserveStackTrace();
      }

      var result = signed.Encode();
      return result;
    }

    /// <summary>
    /// Reverses WrapCms. The outer signature is checked, and any envelopes inside are decrypted
    /// with owncert. An unexpected content type stops with an exception.
    /// </summary>
    protected byte[] UnWrapCms(byte[] content, Action<SignerInfoCollection> onsigners = null, 
                               X509Certificate2 owncert = null, bool requireenvelope = false)
    {
      SignedCms signed;
      ContentInfo arg;
      bool envelloop;
      bool wasenveloped = false;

      signed = new SignedCms();
      signed.Decode(content);
      // The argument true makes CheckSignature verify the signatures only, without chain
      // validation. Deciding whether to trust the signer is left to onsigners.
      signed.CheckSignature(true);
      // The callback runs before any decryption, so a callback that throws stops processing before
      // owncert is used.
      onsigners?.Invoke(signed.SignerInfos);
      arg = signed.ContentInfo;
      // Each pass peels one layer. An envelope is decrypted and the loop repeats on its inner
      // content; the accepted data type ends the loop. For example, signed(enveloped(data)) takes
      // two passes.
      do
      {
        envelloop = false;
        var ctype = arg.ContentType;
        Trace(ShowCMS, "M4763-13: CMS decoding " + ctype.Value + " (" + ctype.FriendlyName + ") ....");
        if (ctype.Value == "1.2.840.113549.1.7.3")
        {
          if (owncert != null)
          {
            var c = new EnvelopedCms();
            c.Decode(arg.Content);

            using (var cprivdec = CloneCertificateForCmsPrivateKey(owncert))
            {
              DebugVerifier.Assert(cprivdec.HasPrivateKey);
              var recp = new X509Certificate2Collection(cprivdec);
              c.Decrypt(recp);
            }

            arg = c.ContentInfo;
            wasenveloped = true;
            envelloop = true;
          }
          else
          {
            throw new ApplicationException("E4763-17: unable to retrieve decryption certificate.");
          }
        }
        else if (ctype.Value != "1.2.840.113549.1.7.1")
        {
          throw new NotSupportedException("E4763-14: CMS content-type " + ctype.Value + " (" + ctype.FriendlyName + ") was not supported.");
        }
      } while (envelloop);

      // Lets a caller insist the payload was encrypted rather than merely signed.
      if (requireenvelope && !wasenveloped)
      {
        throw new AuthenticationException("E4764-01: CMS envelope required.");
      }

      var result = arg.Content;
      return result;
    }

    #endregion
    #region + protocol support +

    /// <summary>
    /// Both secrets travel enveloped to the other side only, so the key is known to the two peers
    /// once the protocol has completed; the tweak tells the keys of one session apart.
    /// </summary>
    public byte[] DeriveSessionKey(byte[] tweak = null)
    {
      Check(IsCompleted, "E4760-25: CUBE authentication P4759 has not completed.");
      // The key is SHA-256 over the client secret, then the host secret, then the tweak. A null
      // tweak gives the same key as an empty one. Both peers hold both secrets once the handshake
      // completes, so they compute equal keys.
      return _secretC.Concat(_secretH, tweak ?? new byte[0]).ToSHA256();
    }

    /// <summary>
    /// Used for both the nonces and the secrets.
    /// </summary>
    protected byte[] CreateNonce() => AccessTokenFactory.CreateNonce(16, false);

    protected DateTime GetTimestamp()
    {
      return UniqueTimeSource.GetUniqueTime();
    }

    #endregion
    #region + protocol encoding +

    /// <summary>
    /// Without a tag, the element is mandatory and a null encoding throws. With a tag, the element
    /// is optional: it is skipped when null, otherwise wrapped in that context-specific tag.
    /// </summary>
    protected void EncodeNode<V>(BERNode c, V value, int? ctag = null)
    {
      var node = EncodeValue<V>(value);
      if (ctag != null)
      {
        if (node != null)
          c.Nodes.Add(BERNode.CreateContextSpecific(ctag.Value, node));
      }
      else
      {
        if (node != null)
        {
          c.Nodes.Add(node);
        }
        else
        {
          throw new ArgumentException("E4764-03: mandatory element was missing.");
        }
      }
    }

    protected void EncodeNodeZZ(BERNode c, byte[] value, int? ctag = null)
    {
      if (ctag != null)
      {
        if (value != null)
          c.Nodes.Add(BERNode.CreateContextSpecific(ctag.Value, BERNode.CreateOctetString(value)));
      }
      else
      {
        c.Nodes.Add(BERNode.CreateOctetString(value));
      }
    }

    /// <summary>
    /// Every message starts with version and timestamp, followed by type-specific elements in a
    /// fixed order that Decode must read the same way.
    /// </summary>
    protected byte[] Encode<T>(T argument)
      where T : Header
    {
      var root = BERNode.CreateSequence();
      root.Nodes.Add(BERNode.CreateSignedInteger(argument.Version));
      root.Nodes.Add(BERNode.CreateGeneralizedTime(argument.Timestamp));

      // Dispatch compares exact types, so T must be the concrete message class, not Header or a
      // further subclass.
      if (typeof(T) == typeof(Challenge))
      {
        Challenge value = argument as Challenge;
        EncodeNode<byte[]>(root, value.Nonce);
        EncodeNode<byte[]>(root, value.Verify);
      }
      else if (typeof(T) == typeof(Response))
      {
        Response value = argument as Response;
        EncodeNode<byte[]>(root, value.Verify);
        EncodeNode<byte[]>(root, value.Secret);
        // The access ticket is optional and carries context tag 1; Decode looks for the same tag.
        EncodeNode<byte[]>(root, value.AccessTicket, 1);
      }
      else if (typeof(T) == typeof(Ticket))
      {
        Ticket value = argument as Ticket;
        EncodeNode<byte[]>(root, value.Secret);
        EncodeNode<byte[]>(root, value.AccessTicket, 1);
        EncodeNode<byte[]>(root, value.AccessToken, 2);
        EncodeNode<int>(root, value.TokenTTL, 3);
      }
      else
      {
        throw new NotSupportedException("E4763-08: encoding of [" + typeof(T).Name + "].");
      }
      
      Trace(ShowEncoding, "M4763-24: AUTH [" + typeof(T).Name + "] encoded:", ObjectDebugFormatter.ToDebugString(argument), root.ToPrettyString());
      var result = root.GetOuterBytes();
      return result;
    }

    /// <summary>
    /// index is a cursor over root's children. Mandatory reads throw if the child is missing;
    /// optional reads return null when the tag differs.
    /// </summary>
    private byte[] DecodeNode(BERNode root, ref int index, int? ctag = null)
    {
      var node = index < root.Nodes.Count ? root.Nodes[index] : null;
      byte[] value = null;
      if (ctag == null)
      {
        if (node == null)
          throw new ApplicationException("E4763-23: missing node index " + index);
        value = node.Value;
        ++index;
      }
      else
      {
        // When the tag differs, index stays put so the next optional read can test the same node.
        // Example: a Ticket without an access ticket has tag 2 at index 3; the tag-1 read returns
        // null, and the tag-2 read then matches it.
        if (node != null && node.Tag.Number == ctag.Value)
        {
          // An empty tagged node is consumed but yields null.
          if (0 < node.Nodes.Count)
            value = node.Nodes[0].Value;
          ++index;
        }
      }
      return value;
    }

    protected void Decode<T>(byte[] content, out T result)
      where T : Header
    {
      var root = BERNode.Parse(content);

      // Index 2 skips the version and timestamp, which are read after the branch.
      int index = 2;

      if (typeof(T) == typeof(Challenge))
      {
        Challenge value = new Challenge();

        value.Nonce = DecodeNode(root, ref index);
        value.Verify = DecodeNode(root, ref index);

        result = value as T;
      }
      else if (typeof(T) == typeof(Response))
      {
        Response value = new Response();
        value.Verify = DecodeNode(root, ref index);
        value.Secret = DecodeNode(root, ref index);
        value.AccessTicket = DecodeNode(root, ref index, 1);

        result = value as T;
      }
      else if (typeof(T) == typeof(Ticket))
      {
        Ticket value = new Ticket();

        value.Secret = DecodeNode(root, ref index);
        value.AccessTicket = DecodeNode(root, ref index, 1);
        value.AccessToken = DecodeNode(root, ref index, 2);
        // TokenTTL is read inline because DecodeNode returns raw bytes; when tag 3 is absent, it
        // stays 0.
        if (index < root.Nodes.Count && root.Nodes[index].Tag.Number == 3 && 0 < root.Nodes[index].Nodes.Count)
          value.TokenTTL = root.Nodes[index++].Nodes[0].GetInt32();

        result = value as T;
      }

      else
        throw new NotSupportedException("E4763-09: decoding of [" + typeof(T).Name + "].");

      // The header is filled last, once a branch has created result; an unsupported type has
      // already thrown.
      result.Version = root.Nodes[0].GetInt32();
      result.Timestamp = root.Nodes[1].GetGeneralizedTime();

      Trace(ShowEncoding, "M4763-24: AUTH [" + typeof(T).Name + "] decoded:", ObjectDebugFormatter.ToDebugString(result), root.ToPrettyString());
    }
    #endregion
    #region + encoding-model +

    /// <summary>
    /// Terminal state shared by both sides; IsCompleted tests for it.
    /// </summary>
    protected class Completed: StateBase
    {
    }

    /// <summary>
    /// Version and Timestamp are always the first two BER elements of a message.
    /// </summary>
    protected abstract class Header
    {
      public int Version;
      public DateTime Timestamp;
    }

    /// <summary>
    /// Sent host to client: the host nonce and the host's Verify digest.
    /// </summary>
    protected class Challenge : Header
    {
      public byte[] Nonce;
      public byte[] Verify;
    }

    /// <summary>
    /// Sent client to host: the client's Verify digest, the client secret and an optional existing
    /// ticket.
    /// </summary>
    protected class Response: Header
    {
      public byte[] Verify;
      public byte[] Secret;
      public byte[] AccessTicket;
    }

    /// <summary>
    /// Sent host to client as the final step: the host secret, the access ticket, the token and its
    /// lifetime.
    /// </summary>
    protected class Ticket : Header
    {
      public byte[] Secret;
      public byte[] AccessTicket;
      public byte[] AccessToken;
      public int TokenTTL;
    }

    #endregion
  }
}
