/*
 * Record source over Requisites, a list created empty so GetRecords yields an empty sequence, not
 * null, when nothing was added.
 */
using System.Collections.Generic;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Testing.Results
	{

	public class TestRequisiteCollection : RecordSource<TestRequisiteResult>
		{
		public override IEnumerable<object> GetRecords ()
			=> Requisites;

		public List<TestRequisiteResult> Requisites = new List<TestRequisiteResult> ();
		}

	public class TestRequisiteResult
		{
		public string Identifier;
		public ObjectState State;
		public bool IsEnabled;
		}
	}
