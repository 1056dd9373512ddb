namespace QUASADEX.Identity.Domain.Events
{
    using QUASADEX.Interfaces;

    // --------------------------
    // EVENTS
    // --------------------------

    /// <summary>
    /// Base class for non-specific events.
    /// </summary>
    internal abstract class DomainEvent
    {
        /// <summary>
        /// Logs and unhandled-event reports show only the event's type name.
        /// </summary>
        public override string ToString()
        { return GetType().Name; }
    }

    /// <summary>
    /// Events that review services.
    /// </summary>
    internal class ServicesReviewEvent : DomainEvent
    {

    }

    /// <summary>
    /// Directs a domain to connect direct to storage. Used primarily to connect a client and server domain within the same service.
    /// </summary>
    internal class StorageConnectDirectEvent : DomainEvent
    {

    }

    /// <summary>
    /// Storage has been set.
    /// </summary>
    internal class StorageSetEvent : DomainEvent
    {
        public readonly ICubeStorage Storage;
        public readonly bool OmitManifest;

        /// <summary>
        /// OmitManifest defaults to false, so callers that don't pass it get the manifest step.
        /// </summary>
        public StorageSetEvent(ICubeStorage storage, bool omitmanifest = false)
        { Storage = storage; OmitManifest = omitmanifest; }
    }


    /// <summary>
    /// Indicate the domain handle has been cloned. The domain handle as well as both of them
    /// need to be attached to the identity manager as individual registrants.
    /// </summary>
    internal class DomainHandleCloneEvent : DomainEvent
    {
        /// <summary>
        /// Refers to the clone; the receiving handle is the other registrant.
        /// </summary>
        public readonly IDomainHandle Handle;

        public DomainHandleCloneEvent(IDomainHandle handle)
        { Handle = handle; }
    }

    /// <summary>
    /// Marker event with no payload; only its type carries meaning.
    /// </summary>
    internal class RequeryEvent : DomainEvent
    {

    }
    
    /// <summary>
    /// Marker event with no payload, like RequeryEvent.
    /// </summary>
    internal class ValidateEvent : DomainEvent
    {
        
    }
}
