/*
 * Mutable holder of public fields with no logic; callers fill and read the certificates, time,
 * group names and quota directly.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace BRIVOTEC.Security.Data
{
  public class AccessTicketParameters
  {
    public DateTime Timestamp;
    public X509Certificate2 ClientCertificate;
    public X509Certificate2 HostCertificate;
    public IEnumerable<string> GroupNames;
    public QuotaAssertion Quota;
  }
}
