/*
 * Reads a publication's content stream from its locator, with the repository read context narrowed
 * to the owning entry's content repositories.
 */
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Streams;

namespace DORLERIA.Publications
   {
   /// <summary>
   /// Provides a stream cursor for a publication's content stream.
   /// </summary>
   public class PublicationContentStream : DORLERIAStream
      {
      public PublicationContent Content { get; }

      public PublicationContentStream(
         PublicationContent content, IStreamLocator locator)
         : base(locator, true, null)
         {
         this.Content = content;
         }

      protected override RepositoryReadContext CreateRepositoryContext()
         {
         RepositoryReadContext result = base.CreateRepositoryContext();

         // Passes the entry's repository locators into the base read context.
         result = result.WithRepositories(this.Content.Entry.ContentRepositories.Locators);

         return result;
         }
      }
   }
