/*
 * Keeps the set of trusted root certificates as a state machine. Public calls queue events, and
 * the first read or reload moves from the initial state to Loading, which starts a background load
 * of three embedded certificate resources followed by every *.cer file in the trusted-roots
 * directory. While loading, requests are parked in a waiter queue. On Ready they are requeued and
 * answered from a map of subject name to CertificateEntry; on Failed they are completed with the
 * load error. A root not found in the map can still be accepted if it is self-signed and present
 * in the current-user or local-machine Root store, after which it is cached in its entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DORLERIA.Diagnostics;
using DORLERIA.Security.Abstract;
using DORLERIA.Security.Certificates;
using Common;
using Common.Collections;
using Common.Stateful;
using DORLERIA.Configuration;

namespace DORLERIA.Security
{
    public class PfxRootCertificates : StatefulObject, ICertificateTrustManager
    {

        /// <summary>
        /// Process-wide instance, built on first use from the configured trusted-roots directory;
        /// other instances can still be made through the public constructor.
        /// </summary>
        private static readonly Lazy<PfxRootCertificates> _instance
            = new Lazy<PfxRootCertificates>(() => new PfxRootCertificates(DORLERIAConfiguration.TrustedRootsDirectory));


        /// <summary>
        /// Events that arrived during Loading. They are requeued when Ready is entered, or
        /// completed with the error when Failed is entered.
        /// </summary>
        private readonly WaitableEventQueue<WaitableEvent> _waiters;
        /// <summary>
        /// Maps subject DN to entry, matched with DistinguishedNameComparer. While the state is
        /// Loading only the background loader writes it, because every handler that would touch it
        /// enqueues its event instead.
        /// </summary>
        private readonly Dictionary<X500DistinguishedName, CertificateEntry> _map;




        public ICertificateCache Cache { get; }


        public static PfxRootCertificates Instance
            => _instance.Value;


        /// <summary>
        /// Each read queues a list event and blocks until it is answered, including the time a
        /// first load takes.
        /// </summary>
        public IEnumerable<X509Certificate2> RootCertificates
            => GetRootCertificates();


        public string TrustedRootsDirectory { get; }


        public PfxRootCertificates(string directory)
        {
            _map = new Dictionary<X500DistinguishedName, CertificateEntry>(new DistinguishedNameComparer());
            _waiters = new WaitableEventQueue<WaitableEvent>();

            TrustedRootsDirectory = directory ?? throw new ArgumentNullException(nameof(directory));
            Cache = new PfxCertificateCache(null);


            // Each handler below runs for its event type once the event is dequeued; the public
            // methods only create and queue events.
            AddHandler<RootGetEvent>(ProcessRootGet);
            AddHandler<RootIsTrustedEvent>(ProcessRootIsTrusted);
            AddHandler<LoadingCompletedEvent>(ProcessLoadingCompleted);
            AddHandler<SetTrustedRootEvent>(ProcessSetTrustedRoot);
            AddHandler<RootListEvent>(ProcessRootList);
            AddHandler<ReloadEvent>(ProcessReload);
            AddHandler<ErrorEvent>(ProcessError);
        }



        protected bool Verbose
            => ClassTrace.IsTraceEnabled(typeof(DORLERIARootCertificateVerboseTraceFlag));


        protected override bool ShowEvents
            => ClassTrace.IsTraceEnabled(typeof(DORLERIARootCertificateEventsTraceFlag));




        /// <summary>
        /// Entering Loading starts LoadMaps, which ends by queuing LoadingCompletedEvent or
        /// ErrorEvent. Entering Ready requeues every waiter so its handler runs again and answers
        /// from the map. Entering Failed hands the waiters to DeferredCompletionWorker, which
        /// completes them with the stored error outside this call.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is Loading)
            {
                // The returned task is not awaited, so the load's outcome arrives here only as a
                // queued event.
                Task.Factory.StartNew(LoadMaps);
            }
            else if (State is Ready)
            {
                _waiters.Requeue(e => QueueEvent(e));
            }
            else if (State is Failed failed)
            {
                DeferredCompletionWorker.Instance.QueueWork(() => _waiters.Complete(failed.Error, null));
            }
        }



        /// <summary>
        /// Only valid from Loading. If an error already moved the state to Failed, the completion
        /// is reported as unhandled and the failure stands.
        /// </summary>
        private void ProcessLoadingCompleted(LoadingCompletedEvent e)
        {
            if (State is Loading)
            {
                SetState(new Ready());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }


        /// <summary>
        /// The first error wins: once Failed, later errors are dropped and the state keeps the
        /// original exception.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            if (!(State is Failed))
            {
                SetState(new Failed(e.Error));
            }
        }


        /// <summary>
        /// The read handlers share one shape. Initial triggers loading, Loading parks the event
        /// without completing it, Ready answers, and any other state (Failed) throws into exx. The
        /// event is completed here only when it was not parked, with exx null on success.
        /// </summary>
        private void ProcessRootGet(RootGetEvent e)
        {
            var queued = false;
            Exception exx = null;

            try
            {
                if (State is Initial)
                {
                    SetState(new Loading());
                }

                if (State is Loading)
                {
                    queued = _waiters.Enqueue(e);
                }
                else if (State is Ready)
                {
                    e.Result = SearchBySubjectDN(e.Parameters);
                }
                else
                {
                    throw new InvalidOperationException("E4993-06: cannot read in state [" + State + "].");
                }
            }
            catch (Exception ex)
            {
                exx = ex;
            }

            if (!queued)
            {
                e.Complete(exx);
            }
        }



        private void ProcessRootIsTrusted(RootIsTrustedEvent e)
        {
            var queued = false;
            Exception exx = null;
            var cert = e.Parameters;

            try
            {
                if (State is Initial)
                {
                    SetState(new Loading());
                }

                if (State is Loading)
                {
                    queued = _waiters.Enqueue(e);
                }
                else if (State is Ready)
                {
                    // GetEntry adds an empty entry for an unknown subject, so this lookup grows
                    // the map even when the answer is false.
                    var entry = GetEntry(cert.SubjectName);

                    e.Result = entry.Contains(cert);

                    // Fallback for roots that only the OS trusts: the platform match is stored
                    // under the label (certificate-store) so the next check for the same
                    // certificate hits the entry. Result becomes true even when AddCertificate
                    // reports a duplicate hash, for example a stored certificate that Contains
                    // skipped because it is outside its validity window.
                    if (!e.Result)
                    {
                        if (IsRootTrustedByPlatform(cert))
                        {
                            entry.AddCertificate(cert, $"(certificate-store)");
                            e.Result = true;
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("E4993-06: cannot read in state [" + State + "].");
                }
            }
            catch (Exception ex)
            {
                exx = ex;
            }

            if (!queued)
            {
                e.Complete(exx);
            }
        }


        private void ProcessRootList(RootListEvent e)
        {
            var queued = false;
            Exception exx = null;

            try
            {
                if (State is Initial)
                {
                    SetState(new Loading());
                }

                if (State is Loading)
                {
                    queued = _waiters.Enqueue(e);
                }
                else if (State is Ready)
                {
                    // Flattens each entry's currently valid certificates; entries created by
                    // GetEntry with no certificates add nothing.
                    e.Result = _map.Values.SelectMany(c => c.ActiveCertificates).ToArray();
                }
                else
                {
                    throw new InvalidOperationException("E4993-06: cannot read in state [" + State + "].");
                }
            }
            catch (Exception ex)
            {
                exx = ex;
            }

            if (!queued)
            {
                e.Complete(exx);
            }
        }





        /// <summary>
        /// A reload passes through here twice. On the first pass, from Ready the map is emptied
        /// before entering Loading, then the event is marked WasQueued and parked. After loading,
        /// Ready requeues it; the second pass skips the block, so the event completes with no error
        /// once the new load has finished. In Failed the first pass throws and the event completes
        /// with that error.
        /// </summary>
        private void ProcessReload(ReloadEvent e)
        {
            var queued = false;
            Exception exx = null;

            try
            {
                if (!e.WasQueued)
                {
                    // at the earliest opportunity, assume emptiness - until Loading completion

                    if (State is Initial)
                    {
                        SetState(new Loading());
                    }
                    else if (State is Ready)
                    {
                        // Clearing before SetState means certificates from removed files and roots
                        // added through SetTrustedRoot do not survive the reload; the loader
                        // starts from empty entries.
                        _map.Clear();
                        SetState(new Loading());
                    }


                    if (State is Loading)
                    {
                        e.WasQueued = true;
                        queued = _waiters.Enqueue(e);
                    }
                    else
                    {
                        throw new InvalidOperationException("E5001-11: cannot reload in state [" + State + "].");
                    }
                }
            }
            catch (Exception ex)
            {
                exx = ex;
            }

            if (!queued)
            {
                e.Complete(exx);
            }
        }


        private void ProcessSetTrustedRoot(SetTrustedRootEvent e)
        {
            // A root set while loading is held until loading ends, then sits in _map beside the
            // loaded ones.
            var queued = false;
            Exception exx = null;

            try
            {
                // Only Loading defers. In Initial, Ready or Failed the certificate is added at
                // once, and in Initial this does not start a load.
                if (State is Loading)
                {
                    queued = _waiters.Enqueue(e);
                }
                else
                {
                    RegisterCertificate(e.Parameters, $"(custom)");
                }
            }
            catch (Exception ex)
            {
                exx = ex;
            }

            if (!queued)
            {
                e.Complete(exx);
            }
        }


        /// <summary>
        /// Completes after the reload's second pass, once the new load has finished, or with the
        /// error if the reload is refused.
        /// </summary>
        public Task Reload()
        {
            var e = new ReloadEvent();
            return QueueEvent(e).Task;
        }



        public Task SetTrustedRoot(X509Certificate2 cert)
        {
            var e = new SetTrustedRootEvent(cert);
            return QueueEvent(e).Task;
        }


        /// <summary>
        /// Blocks until answered. Returns the currently valid roots whose subject matches
        /// issuername, latest expiry first, or an empty array when no entry exists.
        /// </summary>
        public IEnumerable<X509Certificate2> TryGetRootCertificate(X500DistinguishedName issuername)
        {
            var e = QueueEvent(new RootGetEvent(issuername)).WaitAndValidate();
            return e.Result;
        }


        public bool IsRootCertificate(X509Certificate2 cert)
        {
            var e = QueueEvent(new RootIsTrustedEvent(cert)).WaitAndValidate();
            return e.Result;
        }



        public IEnumerable<X509Certificate2> GetRootCertificates()
        {
            var e = QueueEvent(new RootListEvent()).WaitAndValidate();
            return e.Result;
        }

        
        // this method has no interaction with state machine
        
        public static bool IsRootTrustedByPlatform(X509Certificate2 cert)
        {
            if (cert == null) throw new ArgumentNullException(nameof(cert));

            // Only self-signed certificates count, judged by byte-equal subject and issuer names,
            // so an intermediate placed in a Root store is still rejected.
            if (!IsSelfSigned(cert)) return false;

            // CurrentUser is checked before LocalMachine; a match in either is enough.
            if (IsInStore(cert, StoreName.Root, StoreLocation.CurrentUser)) return true;
            if (IsInStore(cert, StoreName.Root, StoreLocation.LocalMachine)) return true;

            return false;
        }


        private static bool IsSelfSigned(X509Certificate2 cert)
        {
            return cert.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData);
        }


        /// <summary>
        /// Matches by thumbprint, ignoring case. Any exception from opening or reading the store
        /// counts as not found, so the platform check returns false instead of throwing.
        /// </summary>
        private static bool IsInStore(X509Certificate2 cert, StoreName name, StoreLocation location)
        {
            using var store = new X509Store(name, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.OfType<X509Certificate2>().Any(
                    c => c.Thumbprint?.Equals(cert.Thumbprint, StringComparison.OrdinalIgnoreCase) ?? false);
            }
            catch
            {
                return false;
            }
        }






        /// <summary>
        /// Returns the entry for dn, creating and inserting an empty one when absent.
        /// SearchBySubjectDN uses TryGetValue instead, so lookups by issuer add no entries.
        /// </summary>
        private CertificateEntry GetEntry(X500DistinguishedName dn)
        {
            if (!_map.TryGetValue(dn, out var entry))
            {
                entry = new CertificateEntry(dn);
                _map.Add(dn, entry);

                Trace(Verbose, $"M4993-10: certificate {dn.Name.Quote()} entry created.");
            }

            return entry;
        }



        /// <summary>
        /// Runs on the background task started by OnEnterState. Embedded roots go in first, then
        /// directory files, and a certificate whose hash is already registered is skipped.
        /// Exceptions escaping both loaders become an ErrorEvent so parked waiters are released
        /// with the error.
        /// </summary>
        private void LoadMaps()
        {
            try
            {
                LoadEmbeddedMap();
                LoadCertificateMap();
            }
            catch (Exception ex)
            {
                ex = ex.PruneToSignificant();
                Warning(true, $"E5003-06: certificate trust loading failed: {ex.Message}", ex);
                QueueEvent(new ErrorEvent(ex));
            }
        }


        private void LoadEmbeddedMap()
        {
            var embeds = new List<string>();

            embeds.Add("cube256-root-ca-production.cer");
            embeds.Add("cube256-root-ca-development.cer");
            embeds.Add("gdrootclass2.cer");

            foreach (var resource in embeds)
            {
                // A missing resource throws in GetResourceStream. The catch below then logs a
                // warning and moves on, so one bad resource does not stop the rest.
                using var memory = new MemoryStream();

                try
                {
                    using var stream = GetType().Assembly.GetResourceStream(resource);
                    stream.CopyTo(memory);

                    // The copied bytes are parsed as one certificate and filed under its subject
                    // with the source label resource:<name>.
                    var cert = new X509Certificate2(memory.ToArray());
                    RegisterCertificate(cert, $"resource:{resource}");
                }
                catch (Exception ex)
                {
                    Warning(Verbose, $"W5001-15: certificate resource {resource.Quote()} was not loaded:", ex);
                }
            }
        }


        /// <summary>
        /// A missing directory is created, so a fresh setup loads only the embedded roots. A file
        /// that fails to read or parse is logged and skipped. LoadingCompletedEvent is queued only
        /// after all files; failing to create or list the directory queues ErrorEvent instead,
        /// which moves the state to Failed.
        /// </summary>
        private void LoadCertificateMap()
        {
            try
            {
                var rootdir = TrustedRootsDirectory;

                if (!Directory.Exists(rootdir))
                {
                    Directory.CreateDirectory(rootdir);
                    Trace(Verbose, $"M4993-09: directory {rootdir.Quote()} created.");
                }


                Trace(Verbose, $"M5001-13: searching directory {rootdir.Quote()} ...");

                foreach (var file in Directory.GetFiles(rootdir, "*.cer"))
                {
                    try
                    {
                        var content = File.ReadAllBytes(file);
                        var cert = new X509Certificate2(content);
                        RegisterCertificate(cert, file);
                    }
                    catch (Exception ex)
                    {
                        Warning(Verbose, $"W4993-08: certificate file {file.Quote()} was not loaded:", ex);
                    }
                }

                QueueEvent(new LoadingCompletedEvent());
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
            }
        }


        /// <summary>
        /// The filename is only a source label recorded in the entry and the trace; the certificate
        /// is keyed by subject, then by hash.
        /// </summary>
        private void RegisterCertificate(X509Certificate2 certificate, string filename)
        {
            var entry = GetEntry(certificate.SubjectName);

            if (entry.AddCertificate(certificate, filename))
            {
                Trace(Verbose, $"M5001-10: certificate {certificate.Subject.Quote()} ({certificate.GetCertHashString()}) inserted.", filename);
            }
        }


        /// <summary>
        /// Returns the entry's cached active array itself.
        /// </summary>
        private X509Certificate2[] SearchBySubjectDN(X500DistinguishedName argument)
        {
            X509Certificate2[] result;

            if (_map.TryGetValue(argument, out var entry))
            {
                result = entry.ActiveCertificates;
            }
            else
            {
                Warning(Verbose, $"M5001-12: issuer {argument.Name.Quote()} no certificate available.");
                result = new X509Certificate2[0];
            }

            return result;
        }


        /// <summary>
        /// Both bounds are inclusive: a certificate counts as active at exactly NotBefore and at
        /// exactly NotAfter.
        /// </summary>
        private static bool IsCertificateActive(X509Certificate2 cert)
        {
            var result = false;
            var now = DateTime.UtcNow;

            result = now >= cert.NotBefore && now <= cert.NotAfter;

            return result;
        }

        private class Loading : StateBase
        {
        }

        private class Ready : StateBase
        {
        }

        private class Failed : StateBase
        {
            public Exception Error { get; }

            public Failed(Exception error)
            {
                Error = error;
            }
        }

        private class LoadingCompletedEvent : EventBase
        {
        }


        private class RootGetEvent : WaitableEventTaskBase<X500DistinguishedName, X509Certificate2[]>
        {
            public RootGetEvent(X500DistinguishedName parameters) : base(parameters)
            { }
        }


        private class RootIsTrustedEvent : WaitableEventTaskBase<X509Certificate2, bool>
        {
            public RootIsTrustedEvent(X509Certificate2 parameters) : base(parameters)
            { }
        }


        private class RootListEvent : WaitableEventTaskBase<X509Certificate2[]>
        {
            public RootListEvent()
            { }
        }


        private class ReloadEvent : WaitableEventTaskBase<int>
        {
            /// <summary>
            /// False on the first pass and set before parking, so the requeued pass completes the
            /// event instead of reloading again.
            /// </summary>
            public bool WasQueued = false;

            public ReloadEvent()
            { }
        }

        private class SetTrustedRootEvent : WaitableEventTaskBase<X509Certificate2, int>
        {
            public SetTrustedRootEvent(X509Certificate2 parameters) : base(parameters)
            { }
        }

        private class ErrorEvent : EventBase
        {
            public Exception Error { get; }

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Holds the certificates that share one subject DN, deduplicated by certificate hash
        /// compared with ByteArrayComparer.
        /// </summary>
        private class CertificateEntry
        {
            /// <summary>
            /// Recreated on each successful add. The active list is built on the first read after
            /// that, so validity is judged at that moment and not rechecked until the next add.
            /// </summary>
            private Lazy<X509Certificate2[]> _active;
            private Dictionary<byte[], X509Certificate2> _reported;
            /// <summary>
            /// Source label of each certificate added to this entry.
            /// </summary>
            private OrderedSet<string> _filenames;


            public X509Certificate2[] ActiveCertificates
                => _active.Value;


            public CertificateEntry(X500DistinguishedName subjectdn)
            {
                _reported = new Dictionary<byte[], X509Certificate2>(new ByteArrayComparer());
                _filenames = new OrderedSet<string>();

                Invalidate();
            }


            private void Invalidate()
            {
                _active = new Lazy<X509Certificate2[]>(Validate);
            }


            /// <summary>
            /// Keeps only certificates inside their validity window and orders them by NotAfter,
            /// latest first. With two valid roots, the one expiring later comes first.
            /// </summary>
            private X509Certificate2[] Validate()
            {
                return _reported.Values.Where(IsCertificateActive).OrderByDescending(c => c.NotAfter).ToArray();
            }


            /// <summary>
            /// Returns true only when the hash is new. A duplicate leaves the stored certificate,
            /// the labels and the cached active list unchanged.
            /// </summary>
            public bool AddCertificate(X509Certificate2 c, string filename)
            {
                bool result;
                var hash = c.GetCertHash();

                if (!_reported.ContainsKey(hash))
                {
                    _reported.Add(hash, c);
                    _filenames.Add(filename);

                    Invalidate();

                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }


            public bool Contains(X509Certificate2 c)
            {
                // Checks only active certificates and compares hash strings, so an expired
                // certificate already stored here reads as absent.
                return ActiveCertificates.Any(e => e.GetCertHashString() == c.GetCertHashString());
            }
        }
    }
}
