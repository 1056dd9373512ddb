using System;

using QUASADEX.Extensions;

namespace QUASADEX.Interfaces
{
  /// <summary>
  /// a 'notification' of a new package discovered.   So to speak.
  /// </summary>
  public class PackageUpdateNotification
    : IObjectWithURI
  {
    public readonly IPackageObject Previous, Updated;

    /// <summary>
    /// Combines name and version as "quasadex:package:" + name + ":" + version; Updated is never null
    /// here.
    /// </summary>
    public string URI => "quasadex:package:" + Updated.Name + ":" + Updated.GetVersion ();

    public PackageUpdateNotification ( IPackageObject previous, IPackageObject updated )
    {
          Previous = previous;
          // Previous may be null, but a null Updated throws because the URI depends on it.
          Updated = updated ?? throw new ArgumentNullException ();
    }
  }
}
