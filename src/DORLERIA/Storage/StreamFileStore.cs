/*
 * Store backed by a caller-supplied stream: its reader and writer are both created over that same
 * stream, and it reports a fixed location string instead of a path.
 */
using System.IO;
using Security.Interfaces.Protection;
using QUASADEX.Serialization;
namespace DORLERIA.Storage
    {
    using Implementation.FileStore;
    internal class StreamFileStore 
        : FileStore
        {
        private Stream _stream;

        public StreamFileStore( Stream stream )
            {
            this._stream = stream;
            }
        /// <summary>
        /// Fixed value, so the base `ToString` and any location-based logic see the same name for
        /// every stream-backed store.
        /// </summary>
        public override string Location
            {
            get { return "quasadex:dynamic"; }
            }

        protected override QUASADEXReader CreateReader()
            {
            return QUASADEXReader.Create( this._stream );
            }
        protected override QUASADEXWriter CreateWriter()
            {
            return QUASADEXWriter.Create( this._stream );
            }

        }
    }
