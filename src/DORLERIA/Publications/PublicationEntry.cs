/*
 * Tracks the publication records received for one content key, ordered by publication time, and
 * the repositories they came from. The latest record defines the entry: its header is decoded on
 * demand, and the content object built from that header loads the change set lazily. AddRecord
 * ignores a record whose time is already present. It resets the lazy header and content only when
 * the new record is later than every stored one. The entry also acts as a repository binding
 * source over ContentRepositories.
 */
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Replication.Converters;
using DORLERIA.Streams;
using Common;
using Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Publications
   {
   public class PublicationEntry : IRepositoryBindingSource
      {
      /// <summary>
      /// The keys are sorted ascending, so the last value is always the latest record.
      /// </summary>
      private readonly SortedDictionary<DateTime, PublicationRecord> _records;

      private Lazy<PublicationManifestHeader> _header;
      private Lazy<PublicationContent> _content;

      public PublicationContent Content { get => _content.Value; }

      /// <summary>
      /// Digest of the original ChangeSet path.
      /// {manifest.ContentData.ContentKey}.
      /// </summary>
      public byte[] ContentKey { get; }

      /// <summary>
      /// A collection of repository locators involved in a publication's encoding.
      /// </summary>
      public RepositoryLocatorList ContentRepositories { get; }

      /// <summary>
      /// Get the header information of the latest publication record.
      /// </summary>
      public PublicationManifestHeader Header { get => _header.Value; }

      /// <summary>
      /// Create entry with a publication content digest.
      /// </summary>
      /// <param name="contentkey">Hashing digest of a publication content ChangeSet path.</param>

      public PublicationEntry(byte[] contentkey)
         {
         this.ContentKey = contentkey;
         this._records = new SortedDictionary<DateTime, PublicationRecord>();
         this.ContentRepositories = new RepositoryLocatorList(true);

         // Creates the lazies. Reading Header before any record is added throws
         // InvalidOperationException.
         this.Invalidate();

         this.Trace(Verbose,
            "M4523-17: publication "
            + DigestFormatter.To7String(contentkey)
            + " entry created.");
         }

      protected bool Verbose
         {
         get => Common.ClassTrace.IsTraceEnabled(typeof(PublicationEntry));
         }

      public override string ToString()
         {
         return GetType().Name + "(" + DigestFormatter.To7String(ContentKey) + ")";
         }

      protected void Trace(
         bool condition, LogSeverity severity, string message, params object[] data)
         {
         if (condition)
            {
            ILogMessageTemplate trace = Log.Create(severity);
            trace.WithHeader("[{0,-30}] {1}", this, message);
            trace.WithData(data);
            trace.Submit();
            }
         }

      [System.Diagnostics.Conditional("DEBUG")]
      protected void Trace(bool condition, string message, params object[] data)
         {
         this.Trace(condition, LogSeverity.Debug, message, data);
         }

      protected void Warning(string message, params object[] data)
         {
         this.Trace(true, LogSeverity.Warning, message, data);
         }

      public bool AddRecord(PublicationRecord record)
         {
         bool result = false;
         // ValidateHeader locks the same dictionary, so it never reads it mid-insert.
         lock (this._records)
            {
            DateTime key = record.PublicationTime;
            // A record whose time is already present changes nothing, not even the repository
            // list, and returns false.
            if (!this._records.ContainsKey(key))
               {
               // On an empty dictionary this gives DateTime.MinValue, not null, so the first
               // record activates unless its own time is MinValue.
               DateTime? last =
                  this._records.Keys.LastOrDefault();
               // The repository is added for every newly timed record, including an older one that
               // does not activate.
               if (record.RepositoryLocation != null)
                  {
                  ContentRepositories.Add(RepositoryManager.Lookup(record.RepositoryLocation));
                  }
               else
                  {
                  Warning("W4814-12: publication record repository location unavailable.",
                  ObjectDebugFormatter.ToDebugString(record));
                  }
               this._records.Add(key, record);
               // For example, after a 10:00 record, a 09:00 record is stored and its repository
               // added, but the result is false and the header stays at 10:00.
               result = last < key;
               this.Trace(Verbose,
                  "M4435-14: publication "
                  + DigestFormatter.To7String(ContentKey)
                  + " record " + record.PublicationTime.ToString("O")
                  + " from " + record.RepositoryLocation.Quote() + " "
                  + (result ? "activated" : "expired") + ".");
               if (result)
                  {
                  // Resets the lazies so the next Header and Content reflect the new latest
                  // record; PublicationContent objects already handed out keep their old header.
                  this.Invalidate();
                  }
               }
            else
               {
               ;
               }
            }
         return result;
         }

      private void Invalidate()
         {
         this._header = new Lazy<PublicationManifestHeader>(this.ValidateHeader);
         this._content = new Lazy<PublicationContent>(this.ValidateContent);
         }

      private PublicationManifestHeader ValidateHeader()
         {
         PublicationManifestHeader result;

         PublicationRecord latest;
         lock (this._records)
            {
            latest = this._records.Values.LastOrDefault();
            }
         if (latest == null)
            {
            throw new InvalidOperationException(
               "E4382-02: publication record missing.");
            }
         // A decoded object that is not a PublicationManifestHeader throws ArgumentException.
         object tmp = new PublicationEncoder().Decode(latest);
         if (tmp is PublicationManifestHeader h)
            {
            result = h;
            }
         else
            {
            throw new ArgumentException(
               "E4382-04: unexpected [" + tmp + "].");
            }

         return result;
         }

      private PublicationContent ValidateContent()
         {
         // Building the content reads Header first, so header decoding errors surface when Content
         // is accessed.
         PublicationContent result = new PublicationContent(this, this.Header);
         return result;
         }

      bool IRepositoryBindingSource.Add(IRepositoryLocator repository)
         {
         return this.ContentRepositories.Add(repository);
         }

      RepositoryLocatorList IRepositoryBindingSource.GetRepositories()
         {
         return this.ContentRepositories;
         }
      }
   }
