/*
 * Loads one contingent's manifest on demand through an event-driven state machine. The first
 * request moves the entry from Initial, or from Failed, into CacheLookup, which searches the
 * cache's directories for a local XML copy; if none loads, the entry enters Retrieval and
 * downloads the manifest from the preview location over HTTP. Each step posts its outcome back as
 * an event (CacheLookupEvent, RetrievalCompletedEvent or ErrorEvent), so every state change
 * happens inside a handler. Requests that arrive while lookup or retrieval is running are parked
 * in a waiter queue, and that queue is completed in bulk on entering Ready or Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Common.Stateful;

using BRIVOTEC.Exceptions;

namespace BRIVOTEC.Contingent
{
    /// <summary>
    /// A Contingent Manifest Entry corresponds to a Contingent Manifest Cache, indexed
    /// by the name of the Contingent Service.
    /// </summary>
    internal class ContingentManifestEntry : StatefulObject
    {
        #region Properties
        /// <summary>
        /// The trailing slash matters: RetreiveManifestFromPreviewServer resolves a relative file
        /// name against this base, and without the slash Uri would replace the last path segment
        /// instead of appending to it.
        /// </summary>
        public const string
            PreviewContingentLocation = "https://devel.manifests.example/Web/Preview/";

        /// <summary>
        /// Supplies SearchPath, the ordered list of directories that TryCacheLookup probes for a
        /// local manifest file.
        /// </summary>
        protected ContingentManifestCache Cache { get; }
        public string ContingentName { get; }
        /// <summary>
        /// Taken from ObjectNumberFactory at construction; used here only to tell entries apart in
        /// ToString.
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Each read queues a new request; the task completes once the entry reaches Ready or
        /// Failed, or immediately if it is already Ready. A read after Failed tries again.
        /// </summary>
        public Task<IContingentManifest> Manifest =>
            ((WaitableEventTask<IContingentManifest>)QueueEvent(new GetManifestEvent())).Task;

        protected bool Verbose => false;

        protected override bool ShowEvents => false;
        #endregion

        #region States
        /// <summary>
        /// CacheLookup and Retrieval carry no data; entering either one starts its work from
        /// OnEnterState.
        /// </summary>
        private class CacheLookup : StateBase { }
        private class Retrieval : StateBase { }

        /// <summary>
        /// Holds the loaded manifest, so any later request is answered at once without another
        /// lookup.
        /// </summary>
        private class Ready : StateBase
        {
            public IContingentManifest Manifest { get; }

            public Ready (IContingentManifest manifest)
            {
                Manifest = manifest;
            }
        }

        /// <summary>
        /// Keeps the error that rejected the parked requests; the next GetManifestEvent moves the
        /// entry back into CacheLookup.
        /// </summary>
        private class Failed : StateBase
        {
            public Exception Error { get; }

            public Failed (Exception error)
            {
                Error = error;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Completed either directly in ProcessGetManifest or later, through _manifestwaiters, when
        /// the entry reaches Ready or Failed.
        /// </summary>
        private class GetManifestEvent : WaitableEventTaskBase<IContingentManifest> { }

        /// <summary>
        /// A null Manifest means that no cached copy could be loaded, and ProcessCacheLookup then
        /// moves on to Retrieval.
        /// </summary>
        private class CacheLookupEvent : EventBase
        {
            public IContingentManifest Manifest { get; }

            public CacheLookupEvent (IContingentManifest manifest)
            {
                Manifest = manifest;
            }
        }

        private class RetrievalCompletedEvent : EventBase
        {
            public IContingentManifest Manifest { get; }

            public RetrievalCompletedEvent (IContingentManifest manifest)
            {
                Manifest = manifest;
            }
        }

        private class ErrorEvent : EventBase
        {
            public Exception Error { get; }

            public ErrorEvent (Exception error)
            {
                Error = error;
            }
        }
        #endregion

        /// <summary>
        /// Holds the requests that arrive during CacheLookup or Retrieval until OnEnterState
        /// completes all of them on Ready or Failed.
        /// </summary>
        private readonly WaitableEventQueue<GetManifestEvent> _manifestwaiters;

        public ContingentManifestEntry (ContingentManifestCache cache, string name)
        {
            ID = ObjectNumberFactory.GetNextID();
            Cache = cache ?? throw new ArgumentNullException(nameof(cache));
            ContingentName = name ?? throw new ArgumentNullException(nameof(name));
            _manifestwaiters = new WaitableEventQueue<GetManifestEvent>();

            // Each event type this class posts is routed to its own handler, and every handler
            // checks the current state before acting.
            AddHandler<GetManifestEvent>(ProcessGetManifest);
            AddHandler<CacheLookupEvent>(ProcessCacheLookup);
            AddHandler<RetrievalCompletedEvent>(ProcessRetrievalCompleted);
            AddHandler<ErrorEvent>(ProcessError);

            Trace(Verbose, "M5204-05: contingent " + name.Quote() + " manifest entry created.");
        }

        public override string ToString ()
        {
            return GetType().Name + "(" + ID.ToString() + ")";
        }

        #region State Machine
        /// <summary>
        /// The base call runs first; the type of the new state then decides the side effect.
        /// CacheLookup searches the files synchronously, Retrieval starts the download without
        /// awaiting it, and Ready or Failed release the parked requests.
        /// </summary>
        protected override void OnEnterState (StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is CacheLookup) {
                TryCacheLookup();
            }
            else
            if (snew is Retrieval) {
                RetrievalWork();   
            }
            else
            if (snew is Ready ready) { // satisfy manifest request(s)
                // Passes no error, together with a callback that sets each parked request's Result
                // to the manifest held by Ready.
                _manifestwaiters.Complete(null, (e) => e.Result = ready.Manifest);
            }
            else
            if (snew is Failed failed) { // reject manifest request(s)
                // Passes the failure's exception and no result callback, so the parked requests
                // are completed with that error.
                _manifestwaiters.Complete(failed.Error, null);
            }
        }
        #endregion

        #region Handler
        /// <summary>
        /// Example: on the first read the state is Initial, so SetState(CacheLookup) runs. The
        /// state is now CacheLookup, so the request is parked, and it completes when a later event
        /// leads to Ready or Failed.
        /// </summary>
        private void ProcessGetManifest (GetManifestEvent e)
        {
            bool enqueued = false;
            Exception error = null;

            try {
                // The first request starts the lookup, so nothing is loaded until a manifest is
                // asked for; the first request after a failure starts it again.
                if (State is Initial || State is Failed) {
                    SetState(new CacheLookup());
                }

                // Requests are parked in CacheLookup and Retrieval; any other state without a
                // manifest falls through to the exception below.
                if (State is CacheLookup || State is Retrieval) {
                    // A request stays pending only when the queue accepts it; otherwise it is
                    // completed below.
                    enqueued = _manifestwaiters.Enqueue(e);
                }
                else
                if (State is Ready ready) {
                    e.Result = ready.Manifest;
                }
                else {
                    throw new InvalidOperationException("E4776-08: manifest unavailable in state [" +
                        State?.ToString() + "].");
                }
            }
            catch (Exception x) {
                error = x;
            }

            // Completes right away for the Ready path, where error stays null and Result is
            // already set, and for any exception caught above.
            if (!(enqueued)) {
                e.Complete(error);
            }
        }

        private void ProcessCacheLookup (CacheLookupEvent e)
        {
            // A lookup result counts only while the entry is still in CacheLookup; in any other
            // state it is reported as unhandled and the state is left as it is.
            if (State is CacheLookup) {
                var manifest = e.Manifest;

                if (manifest != null) {
                    SetState(new Ready(manifest));
                }
                else {
                    SetState(new Retrieval());
                }
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessRetrievalCompleted (RetrievalCompletedEvent e)
        {
            if (State is Retrieval) {
                // The downloaded manifest goes to ManifestToCache before the state change that
                // releases the waiters.
                ManifestToCache(e.Manifest);
                SetState(new Ready(e.Manifest));
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessError (ErrorEvent e)
        {
            // An error from any state other than Failed or Final moves the entry to Failed and
            // rejects the parked requests; a second error after that is only reported.
            if (State is Failed || State is Final) {
                ReportUnhandledEvent(e);
            }
            else {
                SetState(new Failed(e.Error));
            }
        }
        #endregion

        /// <summary>
        /// Directories are tried in SearchPath order, and the first file that loads wins. Example:
        /// with directories A and B, where A's file fails to parse and B's loads, a warning is
        /// logged for A and B's manifest is used.
        /// </summary>
        private void TryCacheLookup ()
        {
            IContingentManifest manifest = null;

            try {
                foreach (string dir in Cache.SearchPath) {
                    string path = Path.Combine(dir, ContingentName + ".xml");

                    if (!(File.Exists(path))) {
                        continue;
                    }

                    try {
                        using (Stream stream = File.OpenRead(path)) {
                            manifest = ContingentManifestReader.Load(stream);
                            // The break leaves the loop while still inside the using block, so the
                            // stream is disposed anyway.
                            break;
                        }
                    }
                    catch (Exception x) {
                        Warning(true, "W4776-09: CUBE contingent manifest cache failed to load " +
                            path.Quote() + ":", x);
                    }
                }

                // A null manifest here covers both cases: no file existed, or every file that
                // existed failed to load.
                if (manifest == null) {
                    Warning(true, "W5204-02: contingent " + ContingentName.Quote() +
                        " manifest was not found in any of:\n" + Cache.SearchPath.ToSeparatorList(
                        "\n") + ".");
                }

                // The result is posted even when it is null, because ProcessCacheLookup uses null
                // to choose Retrieval.
                QueueEvent(new CacheLookupEvent(manifest));
            }
            catch (Exception x) {
                // Failures outside the per-file try, such as those raised while enumerating
                // SearchPath, become an ErrorEvent and lead to Failed.
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void CacheLookupCompleted (Task<IContingentManifest> task)
        {
            var error = task.Exception;

            if (error != null) {
                
            }
            else {
                
            }
        }

        private void ManifestToCache (IContingentManifest manifest)
        {
            Trace(true, LogSeverity.Restraint, "M5248-23: TODO: write manifest cache.");
        }
        #region Retreival
        /// <summary>
        /// Nothing awaits this async void method, so every exception is caught inside it, and the
        /// outcome reaches the state machine only through a queued event.
        /// </summary>
        private async void RetrievalWork ()
        {
            IContingentManifest result = null;
            // Collects each source's failure, which is then handed to ManifestNotFoundException as
            // the cause.
            List<Exception> errors = new List<Exception>();

            try {
                Trace(true, "R5204-01: CUBE contingent " + ContingentName.Quote() +
                    " manifest retrieval ...");

                try {

                    var content = await RetreiveManifestFromPreviewServer();

                    // A null stream leaves result null, and the check below turns that into
                    // ManifestNotFoundException.
                    if (content != null) {

                        result = ContingentManifestReader.Load(content);

                    }

                } catch (Exception x) {
                    // A failed download or parse is wrapped with the preview location, so the
                    // final error shows where the lookup was made.
                    errors.Add(new ApplicationException("W5248-20: CUBE contingent " +
                        ContingentName.Quote() + " manifest was not found at " + 
                        PreviewContingentLocation.Quote() + ".", x));
                }

                // Thrown into the outer catch, which turns it into an ErrorEvent and so into the
                // Failed state.
                if (result == null) {
                    throw new ManifestNotFoundException("E5248-21: contingent manifest"
                        + " unavailable.", errors);
                }

                QueueEvent(new RetrievalCompletedEvent(result));
            }
            catch (Exception x) {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private async Task<Stream> RetreiveManifestFromPreviewServer()
        {
            var url = new Uri(PreviewContingentLocation);
            // Example: for contingent name alpha, the URL becomes the preview base followed by
            // alpha.manifest.xml.
            url = new Uri(url, ContingentName + ".manifest.xml");

            try {

                using (HttpClient http = new HttpClient())  {

                    using (Stream remote = await http.GetStreamAsync(url)) {

                        // The body is copied into memory, so the returned stream stays readable
                        // after the HTTP stream and client are disposed; the caller owns the
                        // buffer.
                        var buffer = new MemoryStream();

                        await remote.CopyToAsync(buffer);

                        // Rewinds the buffer after the copy, so the reader starts at the first
                        // byte rather than at the end.
                        buffer.Position = 0;

                        return buffer;
                    }
                } 

            } catch (Exception x) {
                // Any failure, including HttpRequestException from a non-success status in
                // GetStreamAsync, is rethrown as FileNotFoundException naming the URL.
                throw new FileNotFoundException("E5248-22: manifest not found at " + 
                    url.ToString().Quote() + ".", x);
            }
        }
        #endregion
    }
}
