/*
 * A file store that reads and writes through a stream handed to it and protects its content when
 * an actor credential is present. NamespaceFileStore supplies the stream, the credential and the
 * location. ProtectedFileStore sets up protection: CreateProtection makes a new key and writes its
 * key-exchange copy into the store. LoadProtection deserializes a cryptogram and loads it with a
 * key context built from the credential. Both hand the key to a key stream factory obtained from
 * ObjectFactory.
 */
using QUASADEX.Catalog.Implementation.FileStore;

namespace QUASADEX.Catalog
{
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;
    using System.IO;

    internal class  NamespaceFileStore : 
        ProtectedFileStore,
        IChangeSetStoreWithStorage,
        INamespaceFileStore
    {
        Stream Stream { get; set; }

        /// <summary>
        /// The actor passed to the constructor; when it is null, both ProtectionRequired and
        /// ShouldProtect are false.
        /// </summary>
        public override object Credential { get; }

        public override string Location
        {
            get
            {
                return "quasadex:fsn-2967:" + ID;
            }
        }

        protected override bool ProtectionRequired
        {
            get { return null != Credential; }
        }

        protected override bool ShouldProtect
        {
            get
            {
                return null != Credential;
            }
        }

        public IStorageHandle Storage
        {
            get { return this; }
        }

        public NamespaceFileStore(IExecutionTarget target, IPrincipalHandle actor, Stream stream)
            : base(target)
        {
            Credential = actor;

            Stream = stream;
        }

        /// <summary>
        /// The reader and the writer both wrap the same Stream object.
        /// </summary>
        protected override QUASADEX.Serialization.QUASADEXReader CreateReader()
        {
            return QUASADEX.Serialization.QUASADEXReader.Create(Stream, KSF);
        }

        protected override QUASADEX.Serialization.QUASADEXWriter CreateWriter()
        {
            return QUASADEX.Serialization.QUASADEXWriter.Create(Stream, KSF);
        }

        public override StereoType GetKind()
        {
            return new QUASADEX.StereoTypes.NamespaceFileStoreStereoType();
        }

        /// <summary>
        /// The store owns the stream passed in and disposes it before the base class finishes
        /// closing.
        /// </summary>
        protected override void OnClosing()
        {
            Stream.Dispose();

            base.OnClosing();
        }
    }

    public abstract class ProtectedFileStore : QUASADEX.Catalog.Implementation.FileStore.FileStore2Z
    {
        public ProtectedFileStore(IExecutionTarget target) : base(target)
        {
        }

        protected override global::Security.Interfaces.Protection.IKeyStreamFactory CreateProtection()
        {
            // The key context is bound to Credential, the same input LoadProtection uses to build
            // its key context.
            Common.ObjectFactory.CreateInstance<QUASADEX.Interfaces.IEncryptionKeyContext>(out var cryptogram, Credential);

            cryptogram.Create();
            // A duplicate of the key in the key-exchange content type is written into the store so
            // that the store carries it.
            var p1675 = cryptogram.Duplicate(null, new QUASADEX.ContentTypes.Security.KeyExchange1675ContentType());
            WriteObject(p1675);
            var fac = Common.ObjectFactory.GetService<global::Security.Interfaces.Protection.IKeyStreamFactory>();
            fac.SetKey(cryptogram);
            return fac;
        }

        protected override global::Security.Interfaces.Protection.IKeyStreamFactory LoadProtection()
        {
            // Takes the next object from Reader; anything other than an EncryptionCryptogram stops
            // loading with NotSupportedException.
            var obj = new QUASADEX.Serialization.CRSerializer(Target.GetCommands()).Deserialize(Reader);
            
            QUASADEX.Commands.Security.EncryptionCryptogram p1675;

            switch (obj)
            {
                case QUASADEX.Commands.Security.EncryptionCryptogram c: p1675 = c; break;

                default: throw new System.NotSupportedException("E2967-04: file store [" + this + "] cannot use protection argument [" + obj + "].");
            }

            Common.ObjectFactory.CreateInstance<QUASADEX.Interfaces.IEncryptionKeyContext>(out var cryptogram, Credential);

            // If the credential's key context cannot load the cryptogram, an exception ends
            // loading and no factory is returned.
            if (!cryptogram.Load(p1675))
                throw new System.Exception("TODO: could not load this cryptogram, maybe another?");

            var fac = Common.ObjectFactory.GetService<global::Security.Interfaces.Protection.IKeyStreamFactory>();
            fac.SetKey(cryptogram);
            return fac;
        }
    }
}
