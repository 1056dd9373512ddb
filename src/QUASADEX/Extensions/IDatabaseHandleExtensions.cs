namespace QUASADEX.Extensions
{
	using QUASADEX.Commands.Database;
	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides extensions to database handles.
	/// </summary>
	public static class IDatabaseHandleExtensions
	{
		/// <summary>
		/// Executes a plain SQL command.
		/// </summary>
		/// <param name="db">The database handle.</param>
		/// <param name="sqltext">The SQL text.</param>
		/// <param name="showplan">Instructs the database engine to provide an execution plan.</param>
		/// <returns>The command result as emited by the database engine.</returns>
		public static SqlResult ExecuteSQL(this IDatabaseHandle db, string sqltext, bool showplan = false)
		{
			// The database handle travels inside the command, while the handle's target executes
			// it.
			db.Target.ExecuteExtract<SqlResult>(out var result, new SqlCommand { CommandText = sqltext, Database = db, ShowPlan = showplan });

			return result;
		}

		/// <summary>
		/// Executes a stored procedure.
		/// </summary>
		/// <param name="db">The database handle.</param>
		/// <param name="sqltext">The SQL text.</param>
		/// <param name="showplan">Instructs the database engine to provide an execution plan.</param>
		/// <returns>The command result as emited by the database engine.</returns>
		public static SqlResult ExecuteStoredProcedure(this IDatabaseHandle db, string sqltext, bool showplan = false)
		{
			db.Target.ExecuteExtract<SqlResult>(out var result, new SqlCommand
			{
				CommandType = "procedure",
				CommandText = sqltext,
				Database = db,
				ShowPlan = showplan
			});

			return result;
		}
	}
}
