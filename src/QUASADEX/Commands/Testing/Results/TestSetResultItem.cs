/*
 * Result collection subtype, with no serialization identifier or members of its own.
 */
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Interfaces;
using Cf = QUASADEX;

namespace QUASADEX.Commands.Testing.Results
	{
	public class TestSetResultItem : TestResultCollection
		{
		}
	}
