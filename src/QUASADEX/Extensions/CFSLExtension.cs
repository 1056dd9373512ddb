namespace QUASADEX.Extensions
{
	using System;
	using System.Collections.Generic;

	using Common;

	using QUASADEX.Commands.Parser;
	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides extensions to parse and execute CFSL.
	/// </summary>
	[IncludeType(typeof(IExecutionTargetExecuteExtensions))]
	public static class CFSLExtension
	{
		/// <summary>
		/// Queries a CFSL parser from an execution target.
		/// </summary>
		/// <param name="et">The execution target.</param>
		/// <returns>The CFSL parser.</returns>
		/// <exception cref="System.NotSupportedException">Thrown when the execution target does not support CFSL.</exception>
		public static ICFSLParser GetCommandParser(this IExecutionTarget et)
		{
			// A target that cannot supply a parser leaves the result null instead of throwing, so
			// the null check below turns that into NotSupportedException.
			et.ExecuteExtract(out ICFSLParser result, new ParserAcquireCommand());

			if (result == null)
			{
				throw new NotSupportedException($"E3082-02: execution target [{et}] does not support CFSL parsing.");
			}

			return result;
		}

		/// <summary>
		/// Parses and execute CFSL.
		/// </summary>
		/// <param name="et">The execution target.</param>
		/// <param name="commandtext">The CFSL to parse.</param>
		/// <param name="options">The execution options. If null, this argument defaults to <see cref="ExecutionOptions.Testing"/>.</param>
		/// <returns>The result of the executed command.</returns>
		public static object ParseExecute(this IExecutionTarget et, string commandtext, ExecutionOptions options = null)
		{
			// When no options are given, the command runs with the Testing options.
			options = options ?? ExecutionOptions.Testing;

			var parser = et.GetCommandParser();
			// The parser gets null as its second argument.
			var command = parser.Parse(commandtext, null);
			var result = et.Execute(command, options);

			return result;
		}

		/// <summary>
		/// Gets the set of commands the execution target accepts.
		/// </summary>
		/// <param name="et">The execution target.</param>
		/// <returns>The set of types that apply to all commands the execution target accepts.</returns>
		/// <exception cref="NotSupportedException">Thrown when the execution target is not a commands execution target.</exception>
		public static IEnumerable<Type> GetCommands(this IExecutionTarget et)
		{
			// Only targets that implement IExecutionTargetCommands can list their commands; any
			// other target throws.
			if (et is IExecutionTargetCommands etep)
			{
				return etep.GetCommands();
			}
			else
			{
				throw new NotSupportedException($"E2724-01: target [{et}] does not support commands.");
			}
		}
	}
}
