/*
 * Builds and checks the authentication block that rides along with each CUBE.NET message. The
 * block is a BER sequence holding a signed-integer sequence number followed by an octet-string
 * session identifier. The create path draws the next sequence number from the session's message
 * protection and encodes it. The validate path decodes the block from the message and compares
 * both parts against the session. Every failure it finds is gathered, combined into one exception,
 * logged as a warning and thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using BRIVOTEC;
using BRIVOTEC.Security;
using BRIVOTEC.Network.Logical.Logbooks;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;

using Serialization.BER;
using Serialization;
using static Serialization.BER.BERExtensions;

namespace BRIVOTEC.Network
{
  /// <summary>
  /// M4763-16: authentication data encoding in CUBE.NET messages.
  /// </summary>
  static class AuthenticationDataFomatter
  {
    #region + message extensions +

    public static byte[] CreateMessageAuthenticationData(this IAuthenticationSession session, Message message)
    {
      // The message argument is not read; the block depends only on the session.
      AuthenticationData adata = new AuthenticationData();
      adata.SessionIdentifier = session.SessionIdentifier;
      adata.SequenceNumber = session.MessageProtection.GenerateSequenceNumber();

      var arg = EncodeAuthenticationData(adata);
      return arg;
    }

    public static void ValidateMessageAuthenticationData(this IAuthenticationSession session, Message message)
    {
      AuthenticationData argu;
      // The error list is created only on the first failure, so a passing check allocates nothing.
      var errors = (List<Exception>)null;
      var buffer = message.AuthenticationData;
      if (buffer != null)
      {
        // A session whose identifier and sequence both mismatch yields two entries here, not one.
        argu = DecodeAuthenticationData(buffer);
        if (!session.SessionIdentifier.SequenceEqual(argu.SessionIdentifier))
        {
          (errors = errors ?? new List<Exception>()).Add(new SessionIdentifierException("E5199-06: session identifier mismatch."));
        }

        if (!session.MessageProtection.VerifySequenceNumber(argu.SequenceNumber))
        {
          (errors = errors ?? new List<Exception>()).Add(new SessionIntegrityException("E5200-04: session sequence mismatch."));
        }
      }
      else
      {
        (errors = errors ?? new List<Exception>()).Add(new SessionIntegrityException("E5200-05: session authentication data missing."));
      }

      if (errors != null)
      {
        // All collected failures become one exception, so the caller sees every cause at once.
        var joined = errors.CombineToOne();
        Log.CreateWarning().WithHeader("E5200-02: CUBE.NET authentication validation failed:").WithExceptionData(joined).Submit();
        throw joined;
      }

      return;
    }

    #endregion
    #region + encoding +

    private static byte[] EncodeAuthenticationData(AuthenticationData adata)
    {
      // Element order is fixed, sequence number then identifier; DecodeAuthenticationData reads
      // them back by position.
      var container = BERNode.CreateSequence(
          BERNode.CreateSignedInteger(adata.SequenceNumber),
          BERNode.CreateOctetString(adata.SessionIdentifier));

      var result = container.GetOuterBytes();
      return result;
    }

    #endregion
    #region + decoding +

    private static AuthenticationData DecodeAuthenticationData(byte[] argument)
    {
      var container = BERNode.Parse(argument);

      AuthenticationData result = new AuthenticationData();
      // Node 0 is the sequence number and node 1 the identifier, mirroring the order
      // EncodeAuthenticationData writes.
      result.SequenceNumber = container.Nodes[0].GetInt64();
      result.SessionIdentifier = container.Nodes[1].Value;

      return result;
    }

    #endregion
  }
}
