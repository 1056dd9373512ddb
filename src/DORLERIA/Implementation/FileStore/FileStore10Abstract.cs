/*
 * Adds the change set contract to the file store chain: subclasses supply the serializer for
 * change sets and implement `Publish`.
 */
namespace DORLERIA.Implementation.FileStore
    {


    using Common;
    using Common.Diagnostics;

    using DORLERIA.Changes;
    using DORLERIA.Serialization;

    using DORLERIA.Interfaces;

    public abstract class FileStore10Abstract : FileStore0Z
        {
        protected abstract IChangeSetSerializer ChangeSetSerializer { get; }

        public abstract void Publish( ChangeSet cset, ChangeSetPublishParameters parameters );


        }
    }
