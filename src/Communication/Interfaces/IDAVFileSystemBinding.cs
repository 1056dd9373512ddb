/*
 * Contract between the DAV actions and a storage back end, covering path lookup, content output,
 * creation, deletion, copy or move, locking and metadata. Actions obtain an IDAVObject from
 * GetSingle and pass it back to the other members. PUT hands its acquired lock to
 * GetStreamBinding, so the write happens under that lock.
 */
using System;
using System.Collections.Generic;
using Communication.Interfaces.DAV;
using Communication.Server.DAV;
using Communication.Server.DAV.Data;

namespace Communication.Interfaces
{
    public interface IDAVFileSystemBinding : IFileSystemBinding, IServiceProvider
    {
        Action<IEnumerable<string>> OnChangeNotify { get; set; }
        /// <summary>
        /// The path is given as name segments. MKCOL looks up a parent by dropping the last
        /// segment.
        /// </summary>
        IDAVObject GetSingle(IEnumerable<string> path, bool translate = false);

        void GetContent(IDAVObject o, object to, DAVContentFormat format);

        IDAVObject CreateFile(IDAVObject info);

        IDAVObject CreateCollection(IDAVObject info);

        void Delete(IDAVObject info);

        void CopyMove(IDAVObject source, string[] destination, bool move);

        /// <summary>
        /// The synchronous LOCK path answers 423 when this returns null.
        /// </summary>
        DAVLockToken Lock(IDAVObject info, DAVLockSpec spec, TimeSpan? timeout = null);
        /// <summary>
        /// UNLOCK passes the raw Lock-Token value of the request as the key.
        /// </summary>
        void Unlock(IDAVObject info, string key);
        object QueryLock(IDAVObject info, IDAVCondition c);
        IStreamBinding GetStreamBinding(IDAVObject info, object lockhandle);

        object ReadMetadata(IDAVObject info, string newname);
        void WriteMetadata(IEnumerable<string> destination, IEnumerable<object> metadata);
    }
}
