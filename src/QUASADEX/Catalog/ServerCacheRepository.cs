/*
 * A volatile stream repository that, where it can, registers an incoming stream under a digest the
 * stream already carries instead of copying it. Put recognizes multiplexed streams over dynamic
 * content or over a stream cache, and storage read streams with a content key. Anything else goes
 * to the base Put. The entry classes tie the source's lifetime to the entry, unpinning or closing
 * it on disposal.
 */
using Common;
using QUASADEX.Catalog.Abstract;
using System.IO;
using System.Diagnostics;

namespace QUASADEX.Catalog
{
    public class ServerCacheRepository : DORLERIA.Repositories.VolatileStreamRepository
    {
        protected bool ShowWrites
        {
            get
            {
                // Always false, so the timing log in Put is never written.
                return false;
            }
        }

        public ServerCacheRepository()
        {
        }

        public override byte[] Put(Stream stream, object p = null)
        {
            byte[] digest = null;

            var sw = Stopwatch.StartNew();

            string method = null;

            // Only two parent kinds are handled. A multiplexed stream with any other parent leaves
            // digest null and falls through to base.Put.
            if (stream is MultiplexReadStream rs1)
            {
                switch (rs1.Parent)
                {
                    case DORLERIA.Streams.IDynamicStreamContent dyna:
                        
                        method = "dynamic";

                        // The digest is calculated first so that OriginalDigest is available as
                        // the key.
                        dyna.CalculateDigest();

                        digest = dyna.OriginalDigest;
                        
                        SetStream(digest, new DynamicStreamContentEntry(dyna));
                        break;

                    case QUASADEX.Interfaces.IStreamCacheStream cst:

                        method = "cache-stream";

                        digest = cst.Digest;

                        // Pinned to this repository while the entry lives; CacheStreamEntry unpins
                        // it on disposal.
                        cst.Pin(this);

                        SetStream(digest, new CacheStreamEntry(this, cst.FrozenLength, cst));
                        break;
                }
            }
            else
            {
                // Requires a non-null ContentKey, and reads stream.Length, which throws
                // NotSupportedException on streams without a length.
                if (stream is IStorageReadStreamCacheKey rs && null != rs.ContentKey)
                {
                    digest = rs.ContentKey;
                    SetStream(digest, new StorageStreamEntry(stream.Length, stream));
                }
            }

            // Reached when no special case produced a digest; base.Put supplies it.
            if (null == digest)
            {
                method = "direct";
                digest = base.Put(stream, p);
            }

            if (ShowWrites)
                Log.Network("R3155-01: CACHE [{0}] PUT [{1}] method {2} took {3:0.000}s.", this, stream, method, sw.Elapsed.TotalSeconds);

            return digest;
        }

        class CacheStreamEntry : MultiplexSourceEntry
        {
            private QUASADEX.Interfaces.IStreamCacheStream _cachestream;

            private ServerCacheRepository _parent;

            public CacheStreamEntry(ServerCacheRepository parent, long contentlength, QUASADEX.Interfaces.IStreamCacheStream source)
                : base(contentlength, source)
            {
                _cachestream = source;
                _parent = parent;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                _cachestream.UnPin(_parent);
            }
        }

        class StorageStreamEntry : MultiplexSourceEntry
        {
            Stream _storagestream;

            public StorageStreamEntry(long contentlength, Stream source)
                : base(contentlength, new MultiplexStreamSourceAsync(source, false))
            {
                _storagestream = source;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                _storagestream.Close();
            }
        }
    }
}
