/*
 * Supplies one process-wide IRepositoryManager, found at first use by resolving a fixed type name
 * through PartialTypeResolver and reading that type's public static Instance property; Lookup
 * forwards a location to it.
 */
namespace DORLERIA
{
  using Common;
  using System;
  using System.Reflection;

  public static class RepositoryFactory
  {
    const string RepositoryManagerTypeName = "DORLERIA.Repositories.RepositoryManager";

    /// <summary>
    /// Lazy in its default thread-safe mode runs the resolver once, and an exception it throws is
    /// cached and rethrown on every later Manager access.
    /// </summary>
    static readonly Lazy<IRepositoryManager> _repositorymanager =
      new Lazy<IRepositoryManager>(ValidateRepositoryManager);

    public static IRepositoryManager Manager => _repositorymanager.Value;

    static IRepositoryManager ValidateRepositoryManager()
    {
      if (!PartialTypeResolver.TryResolve(RepositoryManagerTypeName, null, out Type type))
      {
        throw new NotSupportedException("E5251-09: DORLERIA repository manager unavailable.");
      }

      PropertyInfo property = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);

      if (null == property)
      {
        throw new NotSupportedException("E5251-10: DORLERIA repository manager unavailable.");
      }

      // The cast throws InvalidCastException if Instance holds an object that is not an
      // IRepositoryManager.
      var manager = (IRepositoryManager)property.GetValue(null);

      if (null == manager)
      {
        throw new NotSupportedException("E5251-11: DORLERIA repository manager unavailable.");
      }

      return manager;
    }

    public static IRepositoryLocator Lookup(string location)
    {
      return Manager.GetRepositoryLocator(location);
    }
  }
}
