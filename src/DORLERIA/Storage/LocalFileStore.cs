/*
 * Store backed by a location string: it keeps the location and builds its reader and writer from
 * it, and its `ToString` shows the whole location rather than only its last segment.
 */
namespace DORLERIA.Storage
    {
    using QUASADEX.Serialization;

    using Implementation.FileStore;

    using global::Security.Interfaces.Protection;

    public class LocalFileStore : FileStore 
        {
        public override string Location { get; }

        public LocalFileStore( string location )
            {
            this.Location = location;
            }

        public override string ToString()
            {
            return this.GetType().Name + "(" + this.Location + ")";
            }
        /// <summary>
        /// Called lazily on first use of `Reader`, which is after the constructor has set
        /// `Location`.
        /// </summary>
        protected override QUASADEXReader CreateReader()
            {
            return QUASADEXReader.Create( this.Location );
            }
        protected override QUASADEXWriter CreateWriter()
            {
            return QUASADEXWriter.Create( this.Location );
            }
        }
    }
