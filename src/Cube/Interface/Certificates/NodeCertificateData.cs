/*
 * Plain data carriers for node certificates and routing-entry checks: a parameter bag, a snapshot
 * of a certificate tied to a network address, and event arguments through which a validation
 * handler reports back. A handler receives the routing entry and sets whether it handled the event
 * and whether it accepts the entry.
 */
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using System;

namespace Cube.Interface.Certificates
{
  public class NodeCertificateParameters 
  {
    public string   OwnerKeyID;
    public string  SignerKeyID;
    public byte[] ServiceIdentifier;
    public int      ServiceLevel;
    public DateTime  IssuedTime;
  }

  public class NodeCertificateData 
  {
    public Address           Address;
    public NodeServiceLevel ServiceLevel;
    public DateTime          IssuedTime;
    public byte[]        CertificateData;

    public NodeCertificateData()
    {
    }

    /// <summary>
    /// Reads level, issue time and raw data from the certificate with no null check, so a null
    /// certificate throws NullReferenceException.
    /// </summary>
    public NodeCertificateData(Address address, INodeServiceCertificate certificate)
    {
      Address         = address;
      ServiceLevel    = certificate.ServiceLevel;
      IssuedTime      = certificate.IssuedTime;
      CertificateData = certificate.CertificateData;
    }
  }

  /// <summary>
  ///   Describes the event arguments to be passed to the validation handler
  ///     when routing table entries should be validated.
  /// </summary>
  public class NodeRoutingEntryValidationEvent : EventArgs 
  {
    public readonly IRoutingEntry Entry;

    /// <summary>
    /// Both flags start false; only a handler that sets Handled should be taken as having decided,
    /// and Accepted carries its verdict.
    /// </summary>
    public bool Handled;
    public bool Accepted;

    public NodeRoutingEntryValidationEvent(IRoutingEntry entry)
    {
      Entry = entry;
    }
  }
}
