using System;

using DRATAVEL.SQL;

namespace DRATAVEL.Configuration.Components
{
  /// <summary>
  /// Represents a set of configurable component types.
  /// </summary>
  // ReSharper disable once InconsistentNaming
  // ReSharper disable once ClassNeverInstantiated.Global
  internal class DRATAVEL_DATABASE_ComponentTypeSet
  {
    /// <summary>
    /// Holds the types verified at design/build time.
    /// </summary>
    private static readonly Type[] _types = new[]
    {
      typeof(DRATAVELDatabaseAccessor),
      typeof(DRATAVELDatabaseFactory),
      typeof(DRATAVELDatabaseSchema)
    };
  }
}
