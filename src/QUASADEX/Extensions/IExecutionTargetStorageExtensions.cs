using QUASADEX.Commands.Storage;
using QUASADEX.Interfaces;
using Common;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Catalog;
using QUASADEX.Exceptions;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Results;


namespace QUASADEX.Extensions
{
  /// <summary>
  /// Gets the storage manager, checks the default storage, and opens cubes and media.
  /// </summary>
  public static class IExecutionTargetStorageExtensions
  {

    #region Methods

    /// <summary>Gets the storage manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the storage manager.</returns>
    public static IStorageManager GetStorageManager(this IExecutionTarget et)
    {
      return et.ExecuteExtract<IStorageManager>( new StorageManagerGetCommand() );
    }
    /// <summary>Determines whether the default storage is configured.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="purpose">Any special parameter.</param>
    /// <returns>Returns <c>true</c> if the default storage is configured.</returns>
    public static bool IsDefaultStorageConfigured(this IExecutionTarget et, object purpose = null)
    {
      // Only CatalogUnavailableException counts as not configured; other errors propagate. NoWait
      // keeps the probe from blocking, and purpose is not used.
      try
      {
        et.ExecuteExtract<StorageLocator>( out var catloc,
          new PlatformCatalogGetCommand { NoWait = true } );
        return true;
      }
      catch( CatalogUnavailableException )
      {
        return false;
      }
    }

    public static ICubeStorage OpenCube( this IExecutionTarget et, object locator, object actor = null )
    {
      et.ExecuteExtract<ICubeStorage>( out var cube,
        new CubeOpenCommand { Actor = actor, Location = locator } );
      return cube;
    }

    /// <summary>
    /// Opens the cube at the default storage locator.
    /// </summary>
    public static ICubeStorage OpenDefaultCube( this IExecutionTarget et, object actor = null )
    {
      return OpenCube( et, new DefaultStorageLocator(), actor);
    }

    /// <summary>Opens a media manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the media manager.</returns>
    public static IMediaStorageManager OpenMediaManager(this IExecutionTarget et)
    {
      return et.ExecuteExtract<IMediaStorageManager>( new CubeMediaManagerGetCommand() );
    }

    #endregion
  }
}
