/*
 * Cleared-tests result: an array of entries, each holding a name, examinee identifier and count.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{

	[ HtmlConverter ("TestResultToHtmlConverter") ]

	public class TestClearedCollection
		{
		public TestClearedResult [] Cleared;
		}

	public class TestClearedResult
		{
		public string Name;
		public BinaryIdentifier ExamineeIdentifier;
		public int Count;
		}
	}
