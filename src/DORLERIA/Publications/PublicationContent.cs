using DORLERIA.Serialization;
using DORLERIA.Streams;
using DORLERIA.Streams.IO.Contexts;
using System;
using System.Threading.Tasks;
using System.IO;
using DORLERIA.Changes;
using DORLERIA.Publications.Data;

namespace DORLERIA.Publications
   {
   /// <summary>
   /// Provides access to a publication's content information.
   /// </summary>
   public class PublicationContent
      {
      private readonly Lazy<Task<ChangeSet>> _changeset;
      private readonly Lazy<Task<IStreamLocator>> _locator;

      public PublicationEntry Entry { get; }
      public PublicationManifestHeader Header { get; }

      /// <summary>
      /// Deferred read of changes associated with a publication.
      /// </summary>

      public Task<ChangeSet> ChangeSet { get => _changeset.Value; }

      /// <summary>
      /// Deferred access to the locator of a publication stream content.
      /// </summary>

      protected Task<IStreamLocator> Locator { get => _locator.Value; }

      public PublicationContent(
         PublicationEntry entry,
         PublicationManifestHeader header)
         {
         this.Entry = entry;
         this.Header = header;

         // Both reads are deferred; the locator is decoded from the header only when the change
         // set is first needed.
         this._changeset = new Lazy<Task<ChangeSet>>(this.GetChangeSet);
         this._locator = new Lazy<Task<IStreamLocator>>(this.ValidateStreamLocator);
         }

      private async Task<IStreamLocator> ValidateStreamLocator()
         {
         IStreamLocator locator = new LocatorFactory(null).Load(this.Header.EncodedLocator);
         return await Task.FromResult(locator);
         }

      private async Task<ChangeSet> GetChangeSet()
         {
         IStreamLocator locator = await Locator;
         ChangeSet result;
         // The context is created without repositories; the content stream adds the entry's
         // repositories itself.
         RepositoryReadContext rrc = new RepositoryReadContext("R4583-05")
            .WithRepositories(null);
         using (rrc)
            {
            using (MemoryStream buffer = new MemoryStream())
               {
               using (PublicationContentStream source = new PublicationContentStream(this, locator))
                  {
                  await source.CopyToAsync(buffer);
                  // The buffer's Position is reset after the copy before it is passed on.
                  buffer.Position = 0;
                  result = new XmlChangeSetSerializer().Read(buffer);
                  }
               }
            }

         return result;
         }
      }
   }
