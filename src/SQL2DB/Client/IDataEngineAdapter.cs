using System;
using System.Collections.Generic;

using SQL2DB.Interfaces;
using SQL2DB.Parser;

namespace SQL2DB.Client
{
	/// <summary>
	/// A data engine as the VDB client sees it: it is opened once, hands out logical connections,
	/// compiles statements into codelets and executes commands.
	/// </summary>
	public interface IDataEngineAdapter : IDisposable
	{
		bool IsOpen { get; }

		/// <summary>
		/// When set, disposing the adapter also unmounts its files.
		/// </summary>
		bool UnMountOnClose { get; set; }

		void Open();

		object OpenConnection();

		void CloseConnection(object lc);

		IDataEngineCodelet GetProcedureCodelet(string name);

		IDataEngineCodelet GenerateDynamicCode(IList<IParameterInfo> parameters, string text, SQLParserOptions options);

		IDataEngineResult Execute(object command, EngineExecuteOptions options);
	}
}
