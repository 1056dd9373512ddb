using System;
using System.Data;
using System.IO;
using DORLERIA.Database.Abstract;
using Common;
using Common.Data;
using Security.Streams;

namespace DORLERIA.Database;

/// <summary>
/// An <see cref="IStreamRepository"/>?-like interface to DORLERIA's built-in database,
/// e.g for temporary storage of change-set data.
/// </summary>
/// <remarks>
/// conv: Side note on misuse of the term <i>repository</i> here: DORLERIA will need a
/// strict interpretation of the term – involving more storage management – there, while
/// here, where DORLERIA merely uses the database itself for one particular 
/// data type (complex change-sets), we expect the database can handle that part of the
/// storage management. Recursively, when DORLERIA is itself managing a database, any change-set
/// data will be of the other variant.
/// 
/// This variant of interface might some day be covered with an infrastructure namespace.
/// Currently, i.e., in the foreseeable future, we can, however, just refer to this class,
/// and let the namespace referencing the database itself use it directly.
/// </remarks>
internal class AONDBCacheRepository:
  AONDBObject,
  IStreamRepository,
  IRepository
{
  #region Configuration

  /// <summary>
  /// Called for each operation to obtain a connection; the command context disposes it afterwards.
  /// </summary>
  internal Func<IDbConnection> Connection { get; }

  /// <summary>
  /// The repository location; the database cache is the default repository.
  /// </summary>
  public string Location => ".";

  #endregion

  #region Object Initialization

  /// <summary>
  /// Set up the cache repository with a connection provider.
  /// </summary>
  /// <param name="callback">Provides a connection for each operation.</param>
  public AONDBCacheRepository (Func<IDbConnection> callback)
  { this.Connection = callback;
  }

  #endregion

  #region IStreamRepository impl.

  /// <summary>
  /// A missing key fails the Check rather than returning null. Column 1 holds the content.
  /// </summary>
  public Stream Get (byte[] digest, object parameter=null)
  { this.Trace(true, "M4188-06: DORLERIA database GET [" + DigestFormatter.To7String(digest) +"] ...");

    // The second argument appears to give ownership of the connection to the context, which is
    // disposed in the finally block.
    var cmd = new DbCommandContext(this.Connection(), true);
    try
    { cmd.PrepareProcedure("DORLERIA_P_Repository_GET");
      cmd.AddParameter("ContentKey", digest);
      using (var rr = cmd.Command.ExecuteReader())
      { Check(rr.Read());
        return rr.ReadStream(1);
      }
    }
    finally
    { cmd?.Dispose();
    }
  } // Get ()

  /// <summary>
  /// Not supported: every call throws.
  /// </summary>
  public bool Head (byte[] digest, object parameter=null)
  { this.Trace(true, "M4188-05: TODO: DORLERIA database HEAD");
    throw new NotSupportedException();
  }

  /// <summary>
  /// The whole input is buffered in memory while the SHA-256 digest is computed, so the key is
  /// known before the database call.
  /// </summary>
  public byte[] Put (Stream stream, object parameter=null)
  { this.Trace(true, "M4186-13: DORLERIA database PUT ["+ stream +"] ...");
    using (var cache = new MemoryStream())
    { using (var verify = new SHA256DigestWriteStream(cache))
      { using (var context = new DbCommandContext(this.Connection(), true))
        { stream.CopyTo(verify);
          // Rewinds so the parameter reads the buffered bytes from the start.
          cache.Position = 0;

          context.PrepareProcedure("DORLERIA_P_Repository_PUT");
          // Read after CopyTo has finished, so the digest covers the whole stream.
          var digest = verify.GetDigest();
          context.AddParameter("ContentKey", digest);
          context.AddParameter("Content", cache);

          this.Trace(true, "M4186-12: DORLERIA database PUT:", context.ToDebugString());
          using (var rr = context.Command.ExecuteReader())
          { Check(rr.Read());
            // Any status other than 5 fails the Check, including the case where the content
            // already existed.
            Check(5 == rr.ReadInt32(0)); // StatusCode for "Written".
            // The content key returned is the one the database reports, not the local digest.
            return rr.ReadBinary(1);
          }
        }
      }
    }
  } // PUT

  #endregion

} // internal class AONDBCacheRepository

// eof (AONDBCacheRepository.cs)
