/*
 * Turns content locators into byte arrays and back using a tagged recursive format. Each locator
 * starts with a type code byte (1 for a collection, 2 for a storage locator) followed by its
 * payload. A storage locator writes its network address. A collection writes a record count, then
 * each element in turn, through the same dispatch. Deserialize reads the code and branches to the
 * matching reader. An unknown type throws NotSupportedException in either direction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Serialization;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Storage.Serialization
{
    public class ContentLocatorSerializer
    {
        public IContentLocator Deserialize(byte[] data)
        {
            IContentLocator result;

            using (var s = new MemoryStream(data))
            {
                using (var reader = new NetworkFrameReader(s, Encoding.UTF8, false))
                {
                    result = DeserializeLocator(reader);
                }
            }

            return result;
        }

        public byte[] Serialize(IContentLocator locator)
        {
            byte[] result;

            using (var ms = new MemoryStream())
            {
                using (var writer = new NetworkFrameWriter(ms, false))
                {
                    SerializeLocator(writer, locator);

                    result = ms.ToArray();
                }
            }

            return result;
        }

        void SerializeLocator(NetworkFrameWriter writer, IContentLocator locator)
        {
            // Only these two types can be written, and subclasses match their base type's check.
            if (locator is ContentLocatorCollection clc)
            {
                SerializeContentLocatorCollection(writer, clc);
            }
            else if (locator is StorageContentLocator scl)
            {
                SerializeStorageContentLocator(writer, scl);
            }
            else
            {
                throw new NotSupportedException($"E4081-08: locator [{locator}] serialization was not supported.");
            }
        }

        IContentLocator DeserializeLocator(NetworkFrameReader reader)
        {
            IContentLocator result;

            byte code;

            // The type code must be read first, because each branch reads only the payload that
            // follows it.
            switch (code = reader.ReadByte())
            {
                case ContentLocatorCollectionCode:
                    result = DeserializeLocatorCollection(reader);
                    break;

                case StorageContentLocatorCode:
                    result = DeserializeStorageLocator(reader);
                    break;

                default:
                    throw new NotSupportedException($"E4753-07: CUBE storage locator type {code} was not supported.");
            }

            return result;
        }

        #region StorageLocator (de)Serializers

        void SerializeStorageContentLocator(NetworkFrameWriter writer, StorageContentLocator scl)
        {
            writer.Write(StorageContentLocatorCode);

            // The address is written in the storage-service format, while the reader reads it back
            // without naming a format.
            writer.WriteAddress(scl.Location, NetworkAddressFormat.CubeStorageServiceAddress);
        }

        IContentLocator DeserializeStorageLocator(NetworkFrameReader reader)
        {
            var result = new StorageContentLocator();

            // No code byte is read here, since DeserializeLocator has already taken it.
            result.Location = reader.ReadAddress();

            return result;
        }

        #endregion

        #region ContentLocatorCollection (de)Serializers

        void SerializeContentLocatorCollection(NetworkFrameWriter writer, ContentLocatorCollection c)
        {
            writer.Write(ContentLocatorCollectionCode);

            // The count comes before the elements. For example, a collection of two storage
            // locators is written as 1, count 2, then 2 and an address, then 2 and an address.
            writer.WriteRecordCount(c.Elements.Count);

            foreach (var locator in c.Elements)
            {
                SerializeLocator(writer, locator);
            }
        }

        IContentLocator DeserializeLocatorCollection(NetworkFrameReader reader)
        {
            // A count of zero gives an empty Elements list rather than null.
            var count = reader.ReadRecordCount();

            var result = new ContentLocatorCollection();

            result.Elements = new List<IContentLocator>();

            for (var i = 0; i < count; i++)
            {
                // Each element goes through the full dispatch, so nested collections are read
                // recursively in the order they were written.
                result.Elements.Add(DeserializeLocator(reader));
            }

            return result;
        }

        #endregion

        /// <summary>
        /// These values are the wire tags, so changing them makes bytes written earlier unreadable.
        /// </summary>
        const byte ContentLocatorCollectionCode = 1;

        const byte StorageContentLocatorCode = 2;
    }
}
