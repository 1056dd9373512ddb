/*
 * Plain data holders for service grant records and their scopes. No code in this file fills,
 * checks or reads them.
 */
using System;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Trust;

public class ServiceGrantInformation
{
  public string GrantorName;
  public string DelegateName;
  public DateTime CreateTime;
  public DateTime LastConfirmTime;
  public string RedirectURI;
  public ServiceGrantScope[] Scopes;
  public int Confirmation;
}

public class ServiceGrantInformationCollection
{
  public ServiceGrantInformation[] Items;
}

public abstract class ServiceGrantScope : QUASADEX.StereoType
{
}

public class FileSystemServiceGrantScope : ServiceGrantScope
{
}
