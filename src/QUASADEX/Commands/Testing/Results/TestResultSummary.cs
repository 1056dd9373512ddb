/*
 * Summary of a result set: an array of status and test-count pairs exposed as records.
 */
using System.Collections.Generic;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Testing;
using Common;
using Cf = QUASADEX;
using Model = QUASADEX.Commands;
using Kf = QUASADEX.Commands.Testing;
using Ks = QUASADEX.StereoTypes.Testing;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{
	public class TestResultSummaryItem
		{
		public Ks.TestResultStereoType Status;
		public int NumberOfTests;
		}

	public class TestResultSummary : RecordSource<TestResultSummaryItem>
		{
		public TestResultSummaryItem[] Items;

		/// <summary>
		/// Returns the Items array itself, or null if Items was never assigned.
		/// </summary>
		public override IEnumerable<object> GetRecords()
			=> Items;
		}
	}
