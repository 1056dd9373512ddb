/*
 * Describes a record: its columns, its type identifier string and, when typed, its CLR type.
 */
using System;
using System.Collections.Generic;

namespace MIF.Data.RecordSets
{
	public class MIRecordDescriptor
	{
        public string TypeIdentifier;
		public List<MIColumn> Fields;
        public Type RecordType;
    }
}
