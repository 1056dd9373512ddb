/*
 * Exposes an array of key distribution records as a record source. It reports
 * KeyDistributionStatus as the record type and returns Items directly, so an unassigned array
 * yields null records.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	public class KeyDistributionStatusCollection : IRecordSource
	{
		public string ContentType;

		/// <summary>
		/// Counts carried beside the items; nothing here derives them from Items.
		/// </summary>
		public int AttachCount;
		public int DetachCount;

		public KeyDistributionStatus[] Items;

		/*****************************************************************************************/
		public Type GetRecordType() { return typeof(KeyDistributionStatus); }
		/*****************************************************************************************/
		public IEnumerable<object> GetRecords() { return Items; }
	}
}
