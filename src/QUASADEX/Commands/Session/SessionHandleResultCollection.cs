/*
 * Exposes an array of handle results as a record source whose record type is always
 * SessionHandleResult.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QUASADEX.Commands.Session
{
	public class SessionHandleResultCollection : IRecordSource
	{
		public SessionHandleResult[] Handles;

		public Type GetRecordType()
		{
			return typeof(SessionHandleResult);
		}

		/// <summary>
		/// Returns the array itself, so a null Handles yields null rather than an empty sequence.
		/// </summary>
		public IEnumerable<object> GetRecords()
		{
			return Handles;
		}
	}
}
