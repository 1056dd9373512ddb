#region Using Directives

using DORLERIA;
using DORLERIA.Namespaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Locators;
using QUASADEX.Commands.Namespace.Parameters;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Platform;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Language.Commands;
using Common;
using System;
using System.IO;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>Provides general system access extension members.</summary>
  public static class IExecutionTargetNamespaceExtensions
  {
    #region Methods

    /// <summary>Gets the namespace manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>The namespace manager.</returns>
    public static INamespaceManager GetNamespaceManager( this IExecutionTarget et )
    {
      return et.ExecuteExtract <INamespaceManager>( new NamespaceManagerGetCommand() );
    }

    /// <summary>
    /// Creates the directory described by the specifier and returns a handle to it.
    /// </summary>
    public static INamespaceHandle CreateDirectory( this IExecutionTarget et, NamespacePathSpecifier spec )
    {
      return et.ExecuteExtract<INamespaceHandle>( new NamespaceDirectoryCreateCommand { Container = spec } );
    }

    public static INamespaceHandle CreateDirectory( this IExecutionTarget et, object container, object path )
    {
      // The container and path are wrapped into a path specifier, so this behaves like the
      // specifier overload.
      return et.ExecuteExtract<INamespaceHandle>( new NamespaceDirectoryCreateCommand
      {
        Container = new NamespacePathSpecifier { Root = container, Path = path }
      } );
    }

    /// <summary>Reads the file contents.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="location">The file location.</param>
    /// <returns>The content stream.</returns>
    public static Stream ReadFile( this IExecutionTarget et, object location )
    {
      return et.ExecuteExtract<Stream>( new NamespaceFileReadCommand { Location = location } );
    }

    /// <summary>Cause the namespace manager to insert an IO proxy.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="io">The IO handler.</param>
    /// <returns>A namespace handle reference to the IO proxy.</returns>
    public static INamespaceHandle OpenNamespace( this IExecutionTarget et, INamespaceIO io )
    {
      // NoCapture keeps the registration result from being captured among the target's results.
      return et.ExecuteExtract<INamespaceHandle>(
        new NamespaceIoRegister {IO = io}, ExecutionOptions.NoCapture
      );
    }
    /// <summary>Opens a directory.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="argument">The directory.</param>
    /// <param name="always">States whether to open the directory regardless of errors.</param>
    /// <returns>Returns the namespace handle.</returns>
    public static INamespaceHandle OpenDirectory( this IExecutionTarget et, object argument, bool always = false )
    {
      // OpenAlways is always true here, so a missing directory still yields a handle; the
      // existence check below applies the caller's flag.
      var hdl = et.ExecuteExtract<INamespaceHandle>(
        new NamespaceOpenCommand { OpenAlways = true, Locator = argument  }
      );
      // With always set, a handle to a missing object is returned without checking its kind; an
      // existing object must be a directory.
      if( !hdl.Exists )
      {
        if( !always )
          throw new DirectoryNotFoundException("E2235-08: directory does not exist.");
      }
      else if( !hdl.IsDirectory )
          throw new DirectoryNotFoundException("E2235-09: object is not a directory.");
      return hdl;
    }
    /// <summary>Opens a relative directory.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="container">The containing directory.</param>
    /// <param name="segments">The children directory segments.</param>
    /// <returns>Returns the namespace handle.</returns>
    public static INamespaceHandle OpenRelative( this IExecutionTarget et, INamespaceHandle container, string[] segments )
    {
      // The null first argument is passed straight to the manager call.
      return GetNamespaceManager( et ).OpenRelative( null, container, segments );
    }
    /// <summary>Opens a file.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="argument">The file argument.</param>
    /// <param name="always">Determines if true the file should be opened always.</param>
    /// <returns>Returns the file handle.</returns>
    public static INamespaceHandle OpenFile( this IExecutionTarget et, object argument, bool always = false )
    {
      // Same pattern as OpenDirectory: open unconditionally, then enforce existence and kind
      // against the flag.
      var hdl = et.ExecuteExtract<INamespaceHandle>(
        new NamespaceOpenCommand { OpenAlways = true, Locator = argument }
      );
      if( !hdl.Exists )
      {
        if( !always )
          throw new FileNotFoundException("E2122-05: file " + hdl.URI.Quote( QuoteFormat.Default ) + " does not exist.");
      }
      else if( !hdl.IsFile )
          throw new FileNotFoundException("E2122-06: object " + hdl.URI.Quote( QuoteFormat.Default ) + " is not a file.");
      return hdl;
    }
    /// <summary>Opens a namespace handle.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="argument">The argument.</param>
    /// <param name="openalways">The open always flag.</param>
    /// <returns>Returns namespace handle.</returns>
    public static INamespaceHandle OpenNamespaceHandle( this IExecutionTarget et, object argument,
      bool openalways = false )
    {
      // Unlike OpenFile and OpenDirectory, the caller's flag goes directly into the command and no
      // existence or kind check is made.
      var op = new NamespaceOpenCommand {OpenAlways = openalways, Locator = argument};
      return et.ExecuteExtract<INamespaceHandle>( op );
    }

    /// <summary>Writes the file contents.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="location">The namespace URI.</param>
    /// <param name="content">The file content.</param>
    /// <param name="overwrite">If <c>true</c> then an existing file is replaced.</param>
    /// <returns>A <c>NamespaceWriteResult</c>.</returns>
    public static NamespaceWriteResult WriteFile( 
      this IExecutionTarget et, object location, object content, bool overwrite = false 
    )
    {
      // When overwrite is false, ReplaceExisting is false and the command decides how an existing
      // file is treated.
      return et.ExecuteExtract<NamespaceWriteResult>( new NamespaceFileWriteCommand()
      {
        Location = location,
        Content = content,
        ReplaceExisting = overwrite
      } );
    }

        /// <summary>Creates a temporary unpersisted namespace.</summary>
        /// <param name="et">The execution target.</param>
        /// <returns>A namespace handle.</returns>
        public static INamespaceHandle CreateTemporaryNamespace( this IExecutionTarget et )
    {
      // A locator without storage is sent; the overload below sets storage on the same locator
      // type.
      return et.ExecuteExtract<INamespaceHandle>( 
            new NamespaceOpenCommand { Locator = new NamespaceTemporaryLocator() } 
        );
    }
    /// <summary>Creates a temporary unpersisted namespace.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="storage">The storage.</param>
    /// <returns>A namespace handle.</returns>
    public static INamespaceHandle CreateTemporaryNamespaceOnStorage( this IExecutionTarget et, IStorageHandle storage )
    {
      return et.ExecuteExtract<INamespaceHandle>( new NamespaceOpenCommand
      {
        Locator = new NamespaceTemporaryLocator { Storage = storage } 
      } );
    }

    /// <summary>Gets the temporary directory manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the temporary directory manager.</returns>
    public static ITemporaryDirectoryManager GetTemporaryDirectoryManager( this IExecutionTarget et )
    {
      return et.ExecuteExtract<ITemporaryDirectoryManager>(new PlatformGetTemporaryDirectoryManagerCommand());
    }
    /// <summary>Creates a local namespace.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="fullpath">The full path.</param>
    /// <returns>A namespace handle.</returns>
    public static INamespaceHandle CreateLocalNamespace( this IExecutionTarget et, string fullpath = null )
    {
      // A null path falls back to the process working directory at the time of the call.
      if( fullpath == null )
        fullpath = Directory.GetCurrentDirectory();
      
      // The Uri constructor throws on a relative or malformed path, so fullpath must be absolute.
      return et.ExecuteExtract<INamespaceHandle>( new PlatformNamespaceOpenCommand( new Uri( fullpath ) ) );
    }

    /// <summary>
    /// Returns only the raw digest bytes from the checksum result; validate is passed as
    /// ValidateContent.
    /// </summary>
    public static byte[] Checksum( this IExecutionTarget et, object argument, bool validate = false )
    {
      var result = et.ExecuteExtract <NamespaceChecksumResult>( new NamespaceChecksumCommand { Location = argument, ValidateContent = validate } );
      return result.Digest.Data;
    }

    #endregion
  }
}
