/*
 * A result item that is also a record source over its own Results list. Because Results holds
 * TestResultItem and this type is one, collections nest into trees, with method items as leaves.
 */
using System.Collections.Generic;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Interfaces;
using Common;
using Cf = QUASADEX;
using Model = QUASADEX.Commands;
using Kf = QUASADEX.Commands.Testing;
using Ks = QUASADEX.StereoTypes.Testing;
using QUASADEX.Attributes;
using QUASADEX.StereoTypes.Testing;

namespace QUASADEX.Commands.Testing.Results
	{
	[ SerializationSyntax (SyntaxIdentifier.TestResultCollection) ]
	[ HtmlConverter ("TestResultToHtmlConverter") ]

	public class TestResultCollection : TestResultItem, IRecordSource
		{
		/// <summary>
		/// Tags 32 to 35 on this type's fields sit apart from the inherited item tags 1 to 14.
		/// </summary>
		[ SerializationSyntax (34) ]
		public TestResultSummary Summary;

		[ SerializationSyntax (35) ]
		public BuildTagResult CurrentBuildTag;

		public System.Type GetRecordType ()
			=> typeof (TestResultItem);
	
		public IEnumerable<object> GetRecords ()
			=> Results;

		[ SerializationSyntax (33) ]
		public List<TestResultItem> Results = new List<TestResultItem> ();

		[ SerializationSyntax (32) ]
		public string URI {get;}
		}
	}
