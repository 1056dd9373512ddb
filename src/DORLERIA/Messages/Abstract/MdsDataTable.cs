/*
 * Base for the message store's DataTables, adding tolerant readers: ReadDateTime turns dates
 * before year 1600 into default(DateTime), and ReadInt32 returns 0 for any cell that is not a
 * boxed int, such as DBNull.
 */
using System;
using System.Data;
using DORLERIA.Security;
using Common;

namespace DORLERIA.Messages.Abstract
{
	public abstract class MdsDataTable : DataTable
	{
		public MdsDataTable(string name)
			: base(name)
		{ }

		#region Helpers

		protected DateTime ReadDateTime(DataRow existing, string colname)
		{
			DateTime retval = (DateTime) existing[colname];
			if (retval.Year < 1600) retval = default(DateTime);
			return retval;
		}

		protected int ReadInt32(DataRow row, int colindex)
		{
			int retval = 0;
			var val = row[colindex];

			if (val is int iset)
			{
				retval = iset;
			}

			return retval;
		}

		protected int ReadInt32(DataRow row, string name)
		{
			int retval = 0;
			var val = row[name];

			if (val is int iset)
			{
				retval = iset;
			}

			return retval;
		}
		#endregion

	}
}
