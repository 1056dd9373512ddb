/*
 * Reads the column at Index as a byte array and wraps it in a SessionIdentifier; a DBNull or any
 * other non-byte-array value yields null.
 */
using System;
using System.Data;

using QUASADEX.Commands;

namespace QUASADEX.Database.Mappings
{
    public class BinaryToSessionIdentifierMapping : Common.Data.Mappings.Mapping
    {
        public override object ReadValue(IDataReader reader)
        {
            object result = null;

            byte[] storage = reader.GetValue(Index) as byte[];

            if (storage != null)
            {
                result = new SessionIdentifier(storage, false);
            }

            return result;
        }
    }
}
