using System;
using System.Collections.Generic;
using System.IO;
using Cube.Interface.Bulk;
using Cube.Interface.Mark;
using Cube.Interface.Network;
using Cube.Interface.Quotas;
using Cube.Interface.Routing;

namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// IProvider
    ///
    /// <summary>
    /// Defines the operations of a storage provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProvider : IDisposable
    {
        /// <summary>
        /// The storage location this provider serves. It can be passed to Connect or supplied by
        /// the implementation.
        /// </summary>
        string Location { get; }

        byte[] StorageID { get; }

        object LocalCredential { get; }

        object RemoteCredential { get; }

        /// <summary>
        /// Connection state, set by Connect and cleared by Disconnect. Error holds the last
        /// failure, if any.
        /// </summary>
        bool IsConnected { get; }

        Exception Error { get; }

        /// <summary>
        /// Every argument is optional. A null location or credential leaves the choice to the
        /// implementation.
        /// </summary>
        void Connect(string location = null, object credential = null, object context = null, object adapter = null);

        void Disconnect();

        void Authenticate(object credential);

        RetentionResult Retain(RetentionParameters p);

        SessionStatus Status(object specifier = null);

        /// <summary>
        /// Returns the byte key under which the stream was stored. That key is what Delete, Head,
        /// Get and the notification calls take.
        /// </summary>
        byte[] Put(Stream s, object p = null);

        void Delete(byte[] d, object p = null);

        /// <summary>
        /// Takes a stored key just as Delete does.
        /// </summary>
        void Feign(byte[] d);

        HeadResult Head(byte[] d, object p = null);

        Stream Get(byte[] d, object p = null);

        /// <summary>
        /// Attach and Query address attachments by a byte key. Detach instead takes an
        /// AttachmentIdentifier.
        /// </summary>
        AttachmentResult Attach(byte[] a, AttachmentParameters p);

        IEnumerable<AttachmentRecord> Query(byte[] a, AttachmentQuery q);

        AttachmentResult Detach(AttachmentIdentifier id);

        /// <summary>
        /// Subscriptions are per key and per handler. UnSubscribe needs the same key and the same
        /// handler that were passed to Subscribe.
        /// </summary>
        void Subscribe(byte[] d, NotificationHandler handler);

        void UnSubscribe(byte[] d, NotificationHandler handler);

        void Notify(byte[] d);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderBulk
    ///
    /// <summary>
    /// Defines the bulk import and export operations of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderBulk : IProvider, IDisposable
    {
        /// <summary>
        /// Bulk transfer is a separate interface, so callers have to test whether a given provider
        /// supports it.
        /// </summary>
        AttachmentBulkResult Import(AttachmentBulkContainer container);

        AttachmentBulkContainer Export(byte[] key, ExportParameters p);

        /// <summary>
        /// Enumeration starts at the start key and returns at most limitcount keys in one
        /// container.
        /// </summary>
        EnumerationBulkContainer EnumerateKeys(byte[] start, int limitcount, byte[] lna);

        long GetConsensusKeyCount();
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderConsensusRouting
    ///
    /// <summary>
    /// Computes routing vectors for consensus routing.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderConsensusRouting
    {
        /// <summary>
        /// The vector is derived from the address together with the seed, so different seeds for
        /// the same address can give different vectors.
        /// </summary>
        ConsensusRoutingVector ComputeRoutingVector(Address address, byte[] seed);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderContext
    ///
    /// <summary>
    /// Holds the context objects used by a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderContext
    {
        Common.ICookieContainerFactory CookieFactory { get; set; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderInitialization
    ///
    /// <summary>
    /// Concludes the initialization of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderInitialization
    {
        void ConcludeInitialization();
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderMark
    ///
    /// <summary>
    /// Defines the mark operation of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderMark
    {
        MarkResult Mark(byte[] key, MarkParameters p);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderMediaSupport
    ///
    /// <summary>
    /// Defines the media storage operations of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderMediaSupport
    {
        /// <summary>
        /// The digest and the locator are both output values. The digest is what DeleteFromMedia
        /// takes later.
        /// </summary>
        void PutToMedia(Stream s, PutParameters p, out byte[] digest, out Cube.Database.Media.MediaStreamLocator locator);

        void DeleteFromMedia(byte[] digest);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderParameters
    ///
    /// <summary>
    /// Sets named parameters of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderParameters
    {
        /// <summary>
        /// The return value reports whether the key was handled.
        /// </summary>
        bool SetParameter(string key, object argument);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderQuota
    ///
    /// <summary>
    /// Defines the storage quota operations of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderQuota
    {
        NodeStorageQuota GetQuota(Address lna);

        /// <summary>
        /// The caller should check the quota for the requested byte count before writing. After a
        /// successful write, CommitBytes records the bytes that were actually used.
        /// </summary>
        bool CheckQuota(Address lna, CubeMethod method, long bytesrequired, global::Security.ISecurityPrincipal caller);

        void CommitBytes(Address lna, long bytes);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderRetentionAccounting
    ///
    /// <summary>
    /// Defines the retention accounting operations of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderRetentionAccounting
    {
        Stream Report(string specifier = null, object credential = null);

        void Receipt(Stream content, object credential = null);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderStatus
    ///
    /// <summary>
    /// Provides the readiness status of a provider.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderStatus
    {
        Exception Error { get; }

        /// <summary>
        /// The optional callback receives an exception. The return value reports readiness.
        /// </summary>
        bool WaitReady(Action<Exception> callback = null);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IProviderWithMedia
    ///
    /// <summary>
    /// Provider media support with local media directories.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IProviderWithMedia : IProviderMediaSupport
    {
        void AddMediaDirectory(string localpath);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// NotificationHandler
    ///
    /// <summary>
    /// Handles object notifications.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public delegate void NotificationHandler(object sender, NotificationEventArgs e);

    /* --------------------------------------------------------------------- */
    ///
    /// PutDisposition
    ///
    /// <summary>
    /// Result of a put operation.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum PutDisposition
    {
        /// <summary>
        /// Every value other than NoEffect is a separate bit, so one put can report several
        /// dispositions combined with OR.
        /// </summary>
        NoEffect = 0,
        ContentAccepted = 1,
        BindingsAccepted = 2,
        ContentConsolidated = 4
    }

    /* --------------------------------------------------------------------- */
    ///
    /// PutEffect
    ///
    /// <summary>
    /// Requested effect of a put operation.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum PutEffect
    {
        /// <summary>
        /// Consolidate and Bind are separate bits and can be requested together as 3.
        /// </summary>
        Default = 0,
        Consolidate = 1,
        Bind = 2
    }
}
