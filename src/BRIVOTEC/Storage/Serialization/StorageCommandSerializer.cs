/*
 * Converts storage commands and action results to bytes on a stream and back, for relayed PUT and
 * GET exchanges. On write, a type switch maps the object to an identifier byte, a bit mask records
 * which fields hold values, and only those fields follow. On read, the identifier byte picks a
 * fresh object of the matching type, and the same mask decides which fields to fill. Retention
 * lists and locator lists are nested inside, each with its own count, and retention entries also
 * carry their own mask. Each call opens and disposes its own writer or reader, so nothing is
 * shared between calls.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Storage.Abstract;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Exceptions;
using DRATAVEL.Data;
using DRATAVEL.Serialization;
using Serialization.S4450;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIVOTEC.Storage.Serialization
{
    /// <summary>
    /// Encodes commands and results as an identifier byte, a flags byte, then only the fields whose
    /// flag bits are set.
    /// </summary>
    public class StorageCommandSerializer
    {
        #region Command serialization

        public void SerializeCommand(Stream s, StorageCommand p)
        {
            // Bit 1 means content key, bit 2 content length, bit 4 retention list. For example, a
            // PUT with a key, a length of 1000 and no retention gives fields 3.
            var fields = 0;

            using (var writer = new MessageWriter(s, true))
            {
                // A null key is not written, and the reader then leaves ContentKey unassigned on
                // the new command.
                fields |= (p.ContentKey == null) ? 0 : 1;
                // A length of zero or below is not sent and reads back as 0, so negative lengths
                // are lost.
                fields |= p.ContentLength <= 0 ? 0 : 2;
                // A null list and an empty list both leave bit 4 clear, so an empty retention list
                // is not rebuilt on the reading side.
                fields |= IsEmptyList(p.Retention) ? 0 : 4;

                // command code
                writer.Write(GetCommandIdentifier(p)); 
                // fields
                writer.Write((byte)fields);

                // The order of the fields must match DeserializeCommand, which reads them in bit
                // order 1, 2, 4.
                if ((fields & 0x01) != 0) writer.WriteBuffer(p.ContentKey);
                // The length is written as a variable-length integer and read back with
                // ReadVarInteger.
                if ((fields & 0x02) != 0) writer.WriteVarInteger(p.ContentLength);
                if ((fields & 0x04) != 0) SerializeRetentionParameterList(writer, p.Retention);
            }
        }

        public StorageCommand DeserializeCommand(Stream s)
        {
            int fields;

            StorageCommand result;

            using (var reader = new MessageReader(s, true))
            {
                // The identifier byte chooses the concrete command type before any field is read;
                // an unknown value throws NotSupportedException, and the flags byte is left
                // unread.
                result = GetStorageCommand((SerializationIdentifier)reader.ReadByte());

                // Bits other than 1, 2 and 4 are ignored, so any such bits in the byte have no
                // effect.
                fields = reader.ReadByte();

                if ((fields & 0x01) != 0) result.ContentKey           = reader.ReadBuffer();
                if ((fields & 0x02) != 0) result.ContentLength        = reader.ReadVarInteger();
                if ((fields & 0x04) != 0) result.Retention            = DeserializeRetentionParameterList(reader);
            }

            return result;
        }

        #endregion

        #region Result serialization

        public void SerializeResult(Stream s, StorageActionResult argument)
        {
            var fields = 0;

            using (var writer = new MessageWriter(s, true))
            {
                // A zero value, null or empty list is left out; after a round trip an empty
                // Locators list comes back as null.
                fields |= argument.BytesReceived == 0 ? 0 : 1;
                // Result bits are 1 for bytes received, 2 for locators, 4 for status and 8 for
                // error message. A PUT that fails with Status 1 and an error summary sends fields
                // 12. A PUT that succeeds with a byte count and one locator sends fields 3.
                fields |= IsEmptyList(argument.Locators) ? 0 : 2;
                // A zero Status is not sent, so the reader keeps whatever value the new result
                // object starts with.
                fields |= argument.Status == 0 ? 0 : 4;
                fields |= argument.ErrorMessage == null ? 0 : 8;

                // return code
                writer.Write(GetResultIdentifier(argument));
                // The flags byte must come right after the identifier, because DeserializeResult
                // reads the two in that order.
                writer.Write((byte)fields);

                // BytesReceived is written at fixed width here but read with ReadInt64, unlike the
                // variable-length ContentLength in commands.
                if ((fields & 0x01) != 0) writer.Write(argument.BytesReceived);
                if ((fields & 0x02) != 0) WriteLocatorList(writer, argument.Locators);
                if ((fields & 0x04) != 0) writer.Write(argument.Status);
                // ErrorMessage is flagged only when it is non-null, so an empty string is still
                // sent.
                if ((fields & 0x08) != 0) writer.Write(argument.ErrorMessage);
            }
        }

        public StorageActionResult DeserializeResult(Stream s)
        {
            StorageActionResult result;

            int fields;

            using (var reader = new MessageReader(s, true))
            {
                // The result type comes from the identifier byte, and an unknown identifier throws
                // NotSupportedException.
                result = GetStorageResult((SerializationIdentifier)reader.ReadByte());

                fields = reader.ReadByte();

                if ((fields & 0x01) != 0) result.BytesReceived = reader.ReadInt64();
                // ToList forces every locator to be read here, before the reader is disposed.
                if ((fields & 0x02) != 0) result.Locators      = ReadContentLocatorList(reader).ToList();
                if ((fields & 0x04) != 0) result.Status        = reader.ReadInt32();
                // ReadString pairs with the Write(string) call in SerializeResult.
                if ((fields & 0x08) != 0) result.ErrorMessage  = reader.ReadString();
            }

            return result;
        }

        #endregion

        #region Serialize RetentionParameters

        void SerializeRetentionParameterList(MessageWriter writer, List<RetentionParameters> retention)
        {
            // The count goes before the entries, and DeserializeRetentionParameterList reads
            // exactly that many.
            writer.WriteVarInt32(retention.Count);

            foreach (var p in retention)
            {
                SerializeRetentionParameters(writer, p);
            }
        }

        void SerializeRetentionParameters(MessageWriter writer, RetentionParameters rp)
        {
            var fields = 0;

            // A zero ActionCode and a null PolicyName are left out of the entry, and the reader
            // then leaves those properties unassigned.
            fields |= rp.ActionCode == 0 ? 0 : 1;
            fields |= rp.PolicyName == null ? 0 : 2;

            writer.Write((byte)fields);

            // The action is written as its int value and cast back to RetentionAction on read.
            if ((fields & 0x01) != 0) writer.WriteVarInt32((int)rp.ActionCode);
            if ((fields & 0x02) != 0) writer.Write(rp.PolicyName);
        }

        #endregion Serialize RetentionParameters

        #region Deserialize RetentionParameters

        List<RetentionParameters> DeserializeRetentionParameterList(MessageReader reader)
        {
            var result = new List<RetentionParameters>();

            // A count of zero yields an empty list; a negative count makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            var count = reader.ReadVarInt32();

            foreach (var index in Enumerable.Range(0, count))
            {
                result.Add(DeserializeRetentionParameters(reader));
            }

            return result;
        }

        RetentionParameters DeserializeRetentionParameters(MessageReader reader)
        {
            var result = new RetentionParameters();

            var fields = reader.ReadByte();

            if ((fields & 0x01) != 0) result.ActionCode = (RetentionAction)reader.ReadVarInt32();
            if ((fields & 0x02) != 0) result.PolicyName = reader.ReadString();

            return result;
        }

        #endregion Deserialize RetentionParameters

        #region Deserialize StorageLocators

        /// <summary>
        /// This is lazy; the caller's ToList forces it to run while the reader is still open.
        /// </summary>
        IEnumerable<IContentLocator> ReadContentLocatorList(MessageReader reader)
        {
            // The count is read in the record-count format written by WriteLocatorList.
            var count = reader.ReadRecordCount();

            for (var i = 0; i < count; i++)
            {
                yield return ReadContentLocator(reader);
            }
        }

        /// <summary>
        /// Result locators have no type code and are always read back as StorageContentLocator.
        /// </summary>
        IContentLocator ReadContentLocator(MessageReader reader)
        {
            var result = new StorageContentLocator();

            // This pairs with the WriteAddress call in WriteContentLocator, one address per
            // locator.
            result.Location = reader.ReadAddress();

            return result;
        }

        void WriteLocatorList(MessageWriter writer, List<IContentLocator> locators)
        {
            // Locators are written in list order, and ReadContentLocatorList reads them back in
            // that order.
            writer.WriteRecordCount(locators.Count);

            foreach (var locator in locators)
            {
                WriteContentLocator(writer, locator);
            }
        }

        /// <summary>
        /// Only StorageContentLocator can go into a result; a collection throws here, although
        /// ContentLocatorSerializer accepts collections.
        /// </summary>
        void WriteContentLocator(MessageWriter writer, IContentLocator locator)
        {
            var scl = locator as StorageContentLocator;

            if (scl != null)
            {
                writer.WriteAddress(scl.Location, NetworkAddressFormat.CubeStorageServiceAddress);
            }
            else
            {
                throw new System.NotSupportedException($"E4079-10: content locator [{locator}] was not supported.");
            }
        }

        #endregion Deserialize StorageLocators

        #region Generic

        /// <summary>
        /// Null and empty lists count as the same, so callers need no separate null check.
        /// </summary>
        bool IsEmptyList<T>(List<T> argument) => argument == null || argument.Count == 0;

        #endregion Generic

        #region Serialization Identifiers

        byte GetCommandIdentifier(object p)
        {
            SerializationIdentifier result;

            switch (p)
            {
                case PutRelayParameters x:
                    result = SerializationIdentifier.PutCommand;
                    break;
                case GetRelayParameters x:
                    result = SerializationIdentifier.GetCommand;
                    break;
                default:
                    // SerializeCommand calls this before writing anything, so an unsupported
                    // command leaves the stream untouched.
                    throw new System.NotSupportedException($"E4078-04: command [{p}] was not supported.");
            }

            // The enum is narrowed to one byte, which matches the single ReadByte used to get it
            // back.
            return (byte)result;
        }

        byte GetResultIdentifier(StorageActionResult p)
        {
            SerializationIdentifier result;

            switch (p)
            {
                case PutRelayResult x:
                    result = SerializationIdentifier.PutResult;
                    break;
                case GetRelayResult x:
                    result = SerializationIdentifier.GetResult;
                    break;
                default:
                    // Like commands, an unsupported result type throws before any byte is written.
                    throw new System.NotSupportedException($"E4078-07: result [{p}] was not supported.");
            }

            return (byte)result;
        }

        StorageCommand GetStorageCommand(SerializationIdentifier id)
        {
            StorageCommand result;

            switch (id)
            {
                // The new command is empty; DeserializeCommand fills its fields afterwards from
                // the flags.
                case SerializationIdentifier.PutCommand: result = new PutRelayParameters();  break;
                case SerializationIdentifier.GetCommand: result = new GetRelayParameters();  break;
                default:
                    throw new System.NotSupportedException($"E4078-05: command [{id}] was not supported.");
            }

            return result;
        }

        StorageActionResult GetStorageResult(SerializationIdentifier id)
        {
            StorageActionResult result;

            switch (id)
            {
                case SerializationIdentifier.PutResult: result = new PutRelayResult();  break;
                case SerializationIdentifier.GetResult: result = new GetRelayResult();  break;
                default:
                    throw new System.NotSupportedException($"E4078-06: result [{id}] was not supported.");
            }

            return result;
        }

        #endregion Serialization Identifiers

        protected static readonly CUBE4450Serializer S4450 = CUBE4450Serializer.Instance;
    }
}
