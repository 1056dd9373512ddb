/*
 * Validates what a search delivers and moves the domain through its trust and manifest states.
 * ProcessManifestReceive routes a received manifest by the current state. During the trust search
 * it is checked as a trust list on a background task; in manifest, storage or extract states a
 * ManifestValidateEvent is queued instead. An accepted trust list is stored and announced through
 * OnTrustListAccepted, and the state switches to SearchManifest using that trust list's origin and
 * locator, while a rejected one becomes a search failure. Domain manifest validation runs
 * synchronously in the event handler and yields either a ManifestAcceptEvent or a search failure.
 */
using System;
using System.Threading.Tasks;

using Common;

using QUASADEX.Extensions;

using QUASADEX.Identity.Domain.Events;

using QUASADEX.Exceptions;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Internal;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Interfaces.Identity;

using QUASADEX.Operations.Domain;

using QUASADEX.Trust;

using QUASADEX.Commands.Storage;
using System.Linq;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject {
    /// <summary>
    /// Supports manifest validation functions.
    /// </summary>
    internal abstract class DomainHandle030Validation : DomainHandle020Catalog {
        // fields ...
        private IReadOnlyPublicationRecord _trustlist;
        // properties ...

        /// <summary>
        /// Gets the trust list for this domain.
        /// </summary>
        public override IReadOnlyPublicationRecord TrustList {
            get => _trustlist;
        }

        /// <summary>
        /// Initializes a new instance of the DomainHandle class.
        /// </summary>
        /// <param name="et">Execution target.</param>
        protected DomainHandle030Validation(IExecutionTarget et) : base(et) {
            AddHandler<TrustValidateCompleteEvent>(this.ProcessTrustValidateComplete);
        }

        /// <summary>
        /// Carries the original receive event back from the validation task, with Error null on
        /// success, so the outcome is applied in the event handler.
        /// </summary>
        private class TrustValidateCompleteEvent : DomainEvent {
            public readonly ManifestReceiveEvent Received;
            public readonly Exception Error;

            public TrustValidateCompleteEvent(ManifestReceiveEvent received, Exception error) {
                this.Received = received;
                this.Error = error;
            }
        }

        /// <summary>
        /// Processes manifest receive events.
        /// </summary>
        /// <param name="e">Event.</param>
        protected sealed override void ProcessManifestReceive(ManifestReceiveEvent e) {
            TraceManifest($"receive [{e.Manifest}] from [{e.Origin}] in [{State}] ...");

            switch (State) {
                // The trust list is validated on a separate task, and its result comes back as a
                // TrustValidateCompleteEvent.
                case SearchTrust _: {
                    this.StartValidateTrustList(e);
                    break;
                }

                case SearchManifest _: {
                    this.QueueEvent<ManifestValidateEvent>(new ManifestValidateEvent(e));
                    break;
                }

                case StorageManifest _: {
                    // The state changes to StorageValidate before the validation event is queued.
                    // ProcessManifestValidate then sees that state and passes resolve as true to
                    // ValidateDomainManifest, whereas the other states pass false.
                    this.SetState(new StorageValidate());
                    this.QueueEvent<ManifestValidateEvent>(new ManifestValidateEvent(e));
                    break;
                }

                case DomainExtract _: {
                    this.QueueEvent<ManifestValidateEvent>(new ManifestValidateEvent(e));
                    break;
                }

                // Manifests arriving once the domain is Ready or Final are ignored rather than
                // reported.
                case Ready _:
                case Final _: {
                    break;
                }

                default: {
                    ReportUnhandledEvent(e);
                    break;
                }
            }
        }

        private void ProcessTrustValidateComplete(TrustValidateCompleteEvent e) {
            ManifestReceiveEvent received = e.Received;

            if (e.Error == null) {
                // The trust list is stored before OnTrustListAccepted runs and before the state
                // change, so both can already read it through TrustList.
                this._trustlist = received.Manifest;
                this.OnTrustListAccepted(received);
                // SearchManifest carries the trust list's origin and locator. For example, a trust
                // list received from the web makes the manifest search start on the web as well.
                this.SetState(new SearchManifest(received.Origin, received.Locator));
            }
            else {
                // A rejected trust list is wrapped in TrustListNotAcceptedException, with the
                // cause's type name in the message, and becomes a search failure carrying the
                // receive event.
                this.QueueEvent<ManifestSearchFailedEvent>(new ManifestSearchFailedEvent(
                    received, new TrustListNotAcceptedException($"W2143-44: domain {this.Name.Quote()} trust-list validation error [{e.Error.GetType().Name}].", e.Error)
                ));
            }
        }

        /// <summary>
        /// Processes manifest validation events.
        /// </summary>
        /// <param name="e">Event.</param>
        protected sealed override void ProcessManifestValidate(ManifestValidateEvent e) {
            // Validation needs a state implementing IValidateManifest and no manifest validation
            // in progress, meaning a null or Pending manifest state.
            if (State is IValidateManifest) {
                if (MState == null || MState is Pending) {
                    // Validating is set first, so later validate events are reported as unhandled
                    // until the manifest state changes. ProcessSearchFailed moves Validating back
                    // to Pending.
                    SetManifestState(new Validating());
                    ResolutionStatement resolution = ValidateDomainManifest(e.Manifest, State is StorageValidate);

                    if (resolution is AcceptStatement accept) {
                        // 2014-06-21: to allow manifest accept notification in derived classes.
                        QueueEvent(new ManifestAcceptEvent(e, accept));
                    }
                    else {
                        Exception error = new DomainManifestNotAcceptedException("E2144-12: domain manifest was not accepted.");
                        // Any resolution that is not an AcceptStatement, including the
                        // RejectStatement produced by a validator exception, turns into a search
                        // failure tied to the previous receive event.
                        QueueEvent(new ManifestSearchFailedEvent(e.Previous, error));
                    }
                }
                else {
                    ReportUnhandledEvent(e);
                }
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Validates the specified domain manifest.
        /// </summary>
        /// <param name="manifest">Manifest to validate.</param>
        /// <param name="resolve">Resolve flag.</param>
        /// <returns>Resolution statement.</returns>
        protected override ResolutionStatement ValidateDomainManifest(IReadOnlyPublicationRecord manifest, bool resolve) {
            TraceManifest("validate domain-manifest ...");
            ResolutionStatement result;

            // NOTE: 2017-03-07 cubedomain01/DomainBCFailTest needs failure processing when the domain-manifest is not accepted.
            using (IExecutionContext cnt = CreateDomainHandleContext()) { 
                // A validator exception is reported and converted to a RejectStatement, so the
                // caller gets a resolution instead of an exception.
                try {
                    result = new DomainManifestValidator(cnt, this.Name, this.Trust).ValidateManifest(manifest, resolve);
                }
                catch (Exception e) {
                    ReportError(e);
                    result = new RejectStatement(null);
                }
            }

            return result;
        }

        private void StartValidateTrustList(ManifestReceiveEvent e) {
            new Task(() => {
                ValidateTrustWork(e);
            }).Start();
        }

        /// <summary>
        /// Runs on a task. A rejection is logged with WarningAlways and captured, and either way
        /// the outcome is queued rather than applied here.
        /// </summary>
        private void ValidateTrustWork(ManifestReceiveEvent e) {
            Exception error = null;

            try {
                this.TraceManifest("validate trust-list ...");
                new TrustListInstaller(base.Target, this.ThisHandle).ProcessTrustList(e.Manifest);
                this.TraceManifest($"trust-list [{e.Manifest}] validated.");
            }
            catch (Exception ex) {
                WarningAlways($"E2872-02: domain {this.Name} trust list [{e.Manifest}] was not accepted.", ex);
                error = ex;
            }

            this.QueueEvent<TrustValidateCompleteEvent>(new TrustValidateCompleteEvent(e, error));
        }
    }
}
