/*
 * Declares a fluent storage write operation and the result it returns. With calls set protection,
 * retention, a transfer context, a section manager and persistent caching, and WriteStream ends
 * the chain. The IStorageWriteResult it returns exposes the stored and plain locators, can be
 * awaited through completion callbacks, and must be disposed.
 */
using System;
using System.IO;

using Common;

using DORLERIA.Streams;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Locators.Streams;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface IStorageWriteOperation {
    IStorageWriteOperation WithProtection( object argument );

    /// <summary>
    /// Counterpart to WithProtection that takes no argument.
    /// </summary>
    IStorageWriteOperation WithNoProtection();

    IStorageWriteOperation WithRetention( object parameters );

    IStorageWriteOperation WithTransferContext( object argument );

    IStorageWriteOperation WithSectionManager( IStorageStreamSectionManager manager );

    IStorageWriteOperation WithPersistentCache( bool usepersistentcache );

    IStorageWriteResult WriteStream( Stream stream );
  }

  public interface
  IStorageWriteResult : IPendingWrite, IDisposable {
    StreamLocator Locator { get; }
    DigestStreamLocator PlainLocator { get; }
    /// <summary>
    /// The new modifier hides IPendingWrite.GetPending, so callers get the narrower
    /// IStorageWriteResult type.
    /// </summary>
    new IStorageWriteResult GetPending();
    /// <summary>
    /// The registered action receives the write result.
    /// </summary>
    void AddCompletionWaiter( Action<IStorageWriteResult> action );
  }
}
