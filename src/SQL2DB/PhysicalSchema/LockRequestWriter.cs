/*
 * Packs lock requests into a byte array: a header byte for each request, then the schema and table
 * IDs that its lock scope needs.
 */
using System;
using System.Collections.Generic;
using SQL2DB.Extensions;
using SQL2DB.LogicalSchema;
using SQL2DB.Diagnostics;
using System.IO;

namespace SQL2DB.PhysicalSchema;

internal class LockRequestWriter
{
	public static byte[] Encode(IEnumerable<ILockRequest> arguments)
	{
		byte[] data;
		using (var stream = new MemoryStream())
		{
			foreach (var entry in arguments)
			{
				// byte 1:
				// <locktype> | <lockmode>
				var b1 = (((int)entry.LockType & 15) << 4) | (entry.LockMode == LOCK_MODE.LockRead ? 0 : 1);
				// The lock type fills the high nibble, and the low bit is 0 for a read lock and 1
				// for any other mode; for a type value of 2 in a non-read mode the byte is
				// (2<<4)|1 = 33.
				stream.WriteByte((byte)b1);

				switch (entry.LockType)
				{
					case LOCK_TYPE.LockDatabase:
						break;
					case LOCK_TYPE.LockSchema:
						EncodeObjectID(stream, entry.SchemaID);
						break;
					case LOCK_TYPE.LockTable:
						EncodeObjectID(stream, entry.SchemaID);
						EncodeObjectID(stream, entry.TableID);
						break;
					default:
						throw new NotSupportedException("E4413-02: lock-type " + entry.LockType + " not supported.");
				}
			}
			data = stream.ToArray();
		}
		return data;
	}

	static void EncodeObjectID(Stream s, int objectid)
	{
		RuntimeChecking.Check(0 <= objectid);
		s.WriteInt16((short)objectid);
	}
}
