/*
 * Caches the outcome of information queries for one key. Catalog records go into a record
 * collection whose newest record supplies Results and UpdateTime, while LastCompleted and Error
 * track the last query. A query applies records through ApplyCatalogResult, may call SetError,
 * then calls CompleteQuery, which stamps the time and raises OnCompleted. Invalidate clears the
 * stamp so the entry reads as expired.
 */
using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Comparers;
using QUASADEX.Converter;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Operations;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security;
using QUASADEX.Security.Authentication;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Information;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Security.Protection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using QUASADEX.Commands.Catalog.Results;

namespace QUASADEX.Identity.Information
{
    internal class InformationEntry : Identity.Abstract.IInformationEntry
    {
        /// <summary>
        /// Number of seconds a completed query stays fresh for IsExpired.
        /// </summary>
        public const double InformationCacheIntervalTime = 5.0;
        public InformationEntry(InformationKey key)
        {
            Key = key ?? throw new ArgumentNullException();
            Records = new InformationRecordCollection();
            _publicationkeys = new HashSet<string>();
            _current = new HashSet<object>(new DescriptorComparer());
            // _updates compares elements with DescriptorComparer, so AddUpdate rejects an element
            // that comparer deems equal to one already held and returns false.
            _updates = new HashSet<object>(new DescriptorComparer());
        }
        public DateTime LastCompleted { get; private set; }
        public DateTime UpdateTime => Records.Current?.UpdateTime ?? default;
        public InformationKey Key { get; }

        public IEnumerable<object> Results => Records.Results;
        public Exception Error { get; private set; }
        /// <summary>
        /// A never-completed or invalidated entry has LastCompleted at its default value, so the
        /// elapsed time is huge and the entry is always expired. Otherwise it expires once more
        /// than 5 seconds have passed.
        /// </summary>
        public bool IsExpired => (DateTime.UtcNow - LastCompleted).TotalSeconds > InformationCacheIntervalTime;
        /// <summary>
        /// An error takes precedence over any results. With no error, one or more filtered results
        /// give ready and none give notfound.
        /// </summary>
        public ObjectState State => Error != null ? ObjectState.failed : Results.Any() ? ObjectState.ready : ObjectState.notfound;
        protected InformationRecordCollection Records { get; }
        /// <summary>
        /// Calls are compiled away unless the VERBOSE symbol is defined.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(string message, params object[] data) => Log.Create(LogSeverity.Trace).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();

        /// <summary>
        /// A key without an instance gives, for example,
        /// InformationEntry(PersonaCommonNameInformation); an instance is appended after a comma.
        /// </summary>
        public override string ToString() => $"{GetType().Name}({Key.Class.Name}{(Key.Instance==null?null:(", " + Key.Instance))})";

        /// <summary>
        /// Occurs when <see cref="InformationEntry"/> is completed.
        /// </summary>
        public event EventHandler OnCompleted;
        /// <summary>
        /// Adds the element to the current updates collection.
        /// </summary>
        /// <param name="element">.</param>
        /// <returns><c>true</c> if the element was added (<c>false</c> otherwise.
        /// </returns>
        public bool AddUpdate(object element) => _updates.Add(element);
        /// <summary>
        /// Applies the catalog results to this instance.
        /// </summary>
        /// <param name="record">.</param>
        /// <returns><c>true</c> if the results represent an elevation over existing results <c>false</c> otherwise.</returns>
        public bool ApplyCatalogResult(CatalogResultItem record)
        {
            // True only when the record changes the collection's current (newest) record. An older
            // or already-known record returns false.
            bool result = Records.AddRecord(record);
            return result;
        }
        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="ex">.</param>
        public void SetError(Exception ex) => Error = ex;
        /// <summary>
        /// Completes the query for this information..
        /// </summary>

        public void CompleteQuery()
        {
            LastCompleted = DateTime.UtcNow;
            // Handlers receive null event arguments.
            OnCompleted?.Invoke(this, null);
        }
        public bool Invalidate()
        {
            bool result = false;
            // Returns true only when there was a completion to clear, so repeated calls after the
            // first return false.
            if (LastCompleted != default)
            {
                LastCompleted = default;
                result = true;
            }
            return result;
        }


        private readonly HashSet<string> _publicationkeys;
        private readonly HashSet<object> _current;
        private readonly HashSet<object> _updates;
    }

}
