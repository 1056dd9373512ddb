/*
 * Helpers on IRepositoryLocator: a local check against the literal location ".", a typed wrapper
 * over the out-parameter service lookup, and a display name built from the location URI.
 */
namespace DORLERIA.Extensions
{
  using Common;
  using System;

  public static class RepositoryLocatorExtensions
  {
    public static bool IsLocalRepository(this IRepositoryLocator repository)
    {
      return ".".Equals(repository?.Location);
    }

    public static T GetRepositoryService<T>(this IRepositoryLocator locator, global::Security.Context.ISecurityContext security)
      where T : class
    {
      locator.GetRepositoryService(out T service, security);

      return service;
    }

    public static string GetDisplayName(this IRepositoryLocator locator)
    {
      // A location that is not an absolute URI, including the local ".", throws; the port is shown
      // only when it is not the scheme default, so https on port 4712 gives host:4712.
      if (Uri.TryCreate(locator.Location, UriKind.Absolute, out Uri bu))
      {
        return bu.Host + (bu.IsDefaultPort ? "" : ":" + bu.Port);
      }
      else
      {
        throw new ArgumentException("E4629-07: repository location URI malformed.");
      }
    }
  }
}
