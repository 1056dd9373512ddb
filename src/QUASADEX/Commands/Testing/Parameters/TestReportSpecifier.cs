/*
 * Abstract, member-less base type for test report specifiers.
 */
using Cf = QUASADEX;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Testing.Abstract;
using Common;

namespace QUASADEX.Commands.Testing.Parameters
	{
	public abstract class TestReportSpecifier
		{
		}
	}
