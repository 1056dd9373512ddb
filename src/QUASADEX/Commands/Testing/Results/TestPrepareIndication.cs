/*
 * Indication subtype adding no members of its own.
 */
using Common;

namespace QUASADEX.Commands.Testing.Results
	{

	public class TestPrepareIndication : Indication
		{
		}
	}
