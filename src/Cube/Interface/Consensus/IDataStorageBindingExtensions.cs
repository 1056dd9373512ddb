using Common;
using System;

namespace Cube.Interface.Consensus
{
  public static class IDataStorageBindingExtensions {
    /// <summary>
    /// Returns 0.0 when the Unavailable flag is set and 1.0 otherwise; nothing in between is
    /// produced.
    /// </summary>
    public static double GetAvailability(this IDataStorageBinding binding)
    {
      if (binding.HasFlag(StorageBindingFlags.Unavailable)) return 0.0;

      return 1.0;
    }

    /// <summary>
    ///   Gets a value indicating whether the specified flag is part of the given
    ///     storage binding.
    /// </summary>
    /// <param name="binding">storage binding to be evaluated.</param>
    /// <param name="flag">binding flag to evaluate whether present.</param>
    /// <returns>true if the specified flag is present.</returns>
    public static bool HasFlag(this IDataStorageBinding binding, StorageBindingFlags flag)
    {
      // True when any bit of flag is set, so a multi-bit flag matches on any one of its bits.
      return ((binding.Flags & flag) != 0);
    }

    /// <summary>
    ///   Gets a value indicating whether the given storage binding is regarded as
    ///     available.
    /// </summary>
    /// <remarks>
    ///   Availability is granted only if the Unavailable flag is not set.
    /// </remarks>
    /// <param name="binding">storage binding to be evaluated.</param>
    /// <returns>true if the given storage binding is available.</returns>
    public static bool IsAvailable(this IDataStorageBinding binding)
    {
      return !binding.HasFlag(StorageBindingFlags.Unavailable);
    }

    /// <summary>
    ///   Gets a value indicating whether the given storage binding is regarded as
    ///     being added to the master.
    /// </summary>
    /// <remarks>
    ///   ToBeAdded is granted only if the Unavailable flag is not set.
    /// </remarks>
    /// <param name="binding">storage binding to be evaluated.</param>
    /// <returns>true if the given storage binding is to be added.</returns>
    public static bool IsToBeAdded(this IDataStorageBinding binding)
    {
      // Requires ToBeAdded and rejects the binding if it is also Unavailable.
      return binding.HasFlag(StorageBindingFlags.ToBeAdded) &&
          !binding.HasFlag(StorageBindingFlags.Unavailable);
    }
  }
}
