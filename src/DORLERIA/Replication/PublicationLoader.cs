/*
 * Reads change sets back from publications. Each entry point resolves an encoded locator through a
 * LocatorFactory, opens the stream it names and deserializes the XML change set. The container
 * variant then nests the loaded elements under a single directory change named after the
 * publication's content key.
 */
using Common;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Replication.Data;
using DORLERIA.Streams;
using DORLERIA.Serialization;
using CM = DORLERIA.Changes.ChangeSet;

namespace DORLERIA.Replication
{
    public static class PublicationLoader
    {
        /// <summary>
        /// Loads the change-set, wraps it into a directory-change (key=content-key)
        /// and returns the directory-change as a change-set.
        /// </summary>
        public static CM LoadPublicationChangeSetContainer(this PublicationManifestHeader argument,
            IRepositoryLocator repository = null)
        {
            // The loaded set with elements e1 and e2 and content key K becomes a set with the same
            // header and one directory element, named Base32(K), that holds e1 and e2.
            CM cset = LoadPublicationChangeSet(argument.EncodedLocator, argument.ContentType, repository);
            var dirch = ChangeSetFactory.Directory(argument.ContentKey.ToBase32());
            dirch = dirch.WithElements(cset.Elements);
            cset = cset.CloneHeader().WithElement(dirch);
            return cset;
        }
        // ------------------------------------------------------------------------
        public static CM LoadPublicationChangeSet(this PublicationManifestHeader argument,
            IRepositoryLocator repository = null)
        {
            CM cset = LoadPublicationChangeSet(argument.EncodedLocator, argument.ContentType, repository);
            return cset;
        }
        // ------------------------------------------------------------------------
        public static CM LoadPublicationChangeSet(ChangeSetPublication argument, IRepositoryLocator repository)
        {
            return LoadPublicationChangeSet(argument.EncodedLocator,
                argument.ContentType, repository);
        }
        // ------------------------------------------------------------------------
        public static CM LoadPublicationChangeSet(byte[] encodedlocator, string contenttype, IRepositoryLocator repository)
        {
            // An unexpected content type is only logged, and loading still goes ahead.
            if (contenttype != "x-application/aonrpl-4271-07-03")
            {
                Log.Warning("W4395-02: publication content-type "
                    + contenttype.Quote() + " unexpected, ignored.");
            }

            CM cset;

            // A null repository is passed to LocatorFactory as it is.
            var lf = new LocatorFactory(repository);
            IStreamLocator locator = lf.Load(encodedlocator);
            // The stream is disposed as soon as the change set has been read.
            using (var buffer = new DORLERIAStream(locator))
            {
                cset = new XmlChangeSetSerializer().Read(buffer);
            }
            return cset;
        }
    }
}
