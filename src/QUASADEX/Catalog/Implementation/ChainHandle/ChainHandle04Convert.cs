/*
 * Turns a block report, paired with its sequence number, into a ChainBlockInfo for callers. The
 * MIME string is resolved to a content type, and when the locator is a StreamLocator the block
 * content is read from catalog storage, as text for text content types and as a byte array
 * otherwise.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Chain;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces.Operations;
using Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   internal abstract class ChainHandle04Convert : ChainHandle03Write
   {
      public ChainHandle04Convert(IExecutionTarget target) : base(target)
      {
      }

      protected ChainBlockInfo ConvertToChainBlockInfo(KeyValuePair<long,BlockReport> pair)
      {
         var info = new ChainBlockInfo();
         var report = pair.Value;
         // The sequence comes from the pair key, not from report.Sequence.
         info.Sequence = pair.Key;
         info.PreviousBlockKey = new SessionIdentifier(report.PreviousBlockKey,false);
         info.BlockKey = new SessionIdentifier(report.BlockKey,false);
         info.ContentKey = new SessionIdentifier(report.ContentKey,false);
         info.Locator = report.ContentLocator;
         info.ContentType = Target.GetContentTypeByMimeType(report.ContentType);
         info.InsertTime = report.InsertTime;
         // Only StreamLocator content is loaded; any other locator leaves Content unset and only
         // forwards a warning.
         if (report.ContentLocator is StreamLocator sloc)
         {
            using (var cstream = AcquireBlockContent(sloc, report.ContentKey ))
            {
               if (info.ContentType is ContentTypes.TextContentType)
               {
                  var text = new TextContentSpecifier
                  {
                     ContentType = info.ContentType
                  };
                  using (var reader = new StreamReader(cstream))
                  {
                     // The whole stream is read as text; StreamReader defaults to UTF-8 and
                     // switches only if it detects a byte-order mark.
                     text.Text = reader.ReadToEnd();
                  }
                  info.Content = text;
               }
               else
               {
                  using (var memory = new MemoryStream())
                  {
                     // The entire block content is buffered in memory before becoming the
                     // specifier's byte array.
                     cstream.CopyTo(memory);
                     info.Content = new BinaryContentSpecifier
                     {
                        ContentType = info.ContentType,
                        Data = memory.ToArray()
                     };
                  }
               }
            }
         }
         else
         {
            Log.Forward("W2106-04: [" + this + "] did not process block content [" + report + "].");
         }
         return info;
      }

      Stream AcquireBlockContent(StreamLocator locator, byte[] contentkey)
      {
         // A new read operation is created against Catalog on each call, so conversion needs a
         // handle that has been opened.
         var read = ObjectFactory.CreateInstance<IStorageReadOperation>(Catalog);
         return read.ReadStream(locator, contentkey, null);
      }
   }
}
