using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Common;
using Common.Data;

using SQL2DB.Diagnostics;
using SQL2DB.Engine;
using SQL2DB.Interfaces;
using SQL2DB.Interop;
using SQL2DB.Op;
using SQL2DB.Parser;

namespace SQL2DB.Client
{

	public class VdbCommand : IDbCommand, IDbCommandQueryPlan
	{
#pragma warning disable CS0414
		protected bool ShowLengthyStatements = true;
#pragma warning restore CS0414

		/// <summary>
		/// Tracing every statement is switched on by a trace flag; slow statements go through
		/// ShowLengthyStatements instead.
		/// </summary>
		protected bool ShowAllStatements => ClassTrace.IsTraceEnabled(typeof(VdbClientCommandTraceFlag));

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(VdbClientVerboseTraceFlag));

		[System.Diagnostics.Conditional("DEBUG")]
		protected void Trace(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Trace).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		protected void Warning(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		private readonly VdbConnection _connection;
		private readonly VdbParameterCollection _parameters;
		private readonly Lazy<LogicalConnection> _lc;
		private IDbTransaction _transaction;
		private CommandType _commandtype;
		/// <summary>
		/// A new Lazy replaces the old one whenever the text, the type or a parameter value
		/// changes, so the next execute compiles again.
		/// </summary>
		private Lazy<object> _prepared;
		private string _listing;
		private string _text;
		private object Command => _prepared.Value;

		public string CommandText { get { return _text; } set { _text = value; InvalidateCommand(); } }

		public int CommandTimeout { get; set; }

		public CommandType CommandType { get => _commandtype; set { _commandtype = value; InvalidateCommand(); } }

		public IDbConnection Connection { get { return _connection; } set { throw new InvalidOperationException(); } }
		public double DurationWarningThreshold => 3.0;

		public bool EnableQueryPlan { get; set; }

		/// <summary>
		/// The logical connection comes only from an assigned VdbTransaction; without one it is
		/// null.
		/// </summary>
		internal LogicalConnection LC => (_transaction as VdbTransaction)?.LC as LogicalConnection;

		public IDataParameterCollection Parameters => _parameters;

		public string QueryPlanContentType => "text/plain";

		public string SourceFileURI { get; set; }

		private IDataEngineAdapter Statement => _connection.Statement;

		public IDbTransaction Transaction { get => _transaction; set => SetTransaction(value); }

		public UpdateRowSource UpdatedRowSource { get => UpdateRowSource.None; set { } }

		internal VdbCommand(VdbConnection connection)
		{
			_connection = connection;
			_parameters = new VdbParameterCollection(this);
			_lc = new Lazy<LogicalConnection>(ValidateLC);
			this.CommandType = CommandType.Text;
			this.InvalidateCommand();
			Trace(false, "M4410-09: ctor");
		}

		public IDbDataParameter CreateParameter() => new VdbParameter();

		/// <summary>
		/// Executes statements that do not report data; e.g. DDL statements like CREATE CATALOG. But also so-call 
		/// NonQuery DML statements that consist of just a single INSERT/UPDATE/DELETE statement.
		/// </summary>
		/// <returns>
		/// -1 (no explicit counting of rows is available).</returns>
		public int ExecuteNonQuery()
		{
			ExecutePrepared();

			return -1;
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			throw new NotSupportedException("E3144-06: VDB command behaviour not supported.");
		}

		/// <summary>
		/// Arranges for the execution of a database statement that may produce one or more database results. 
		/// Data may be covered in one or more record blocks, from one or more ResultSets.
		/// ResultSets may or may not have different column structures in the results.
		/// </summary>
		/// <returns>VdbDataReader</returns>
		public IDataReader ExecuteReader()
		{
			// Every execute runs the whole command, so a result is never shared between calls.
			var r2 = ExecutePrepared();
			return new VdbDataReader(r2);
		}

		/// <summary>
		/// Specialized method to retrieve a single record (row) from the first ResultSet in the database result.
		/// The row will have 0 to n columns accominate as many columns as may be in the first ResultSet.
		/// </summary>
		/// <returns><see langword="null"/>, if there are no ResultSets,
		/// or if the first ResultSet does not contain any records. Otherwise, the value of 
		/// the single first item (column) in the row is returned.</returns>
		public object ExecuteScalar()
		{
			var r2 = this.ExecutePrepared();

			if (!r2.RecordSets.Any()) return null;

			var rs = r2.RecordSets.First();
			// A first result set with no records also yields null, and the value returned is that
			// record's column 0.
			if (!rs.Any()) return null;

			var rec0 = rs.First();

			return rec0[0];
		}

		public void Cancel()
		{
			throw new NotSupportedException("E3144-07: VDB command cancellation was not supported.");
		}

		public void Prepare()
		{
			throw new NotSupportedException("E3144-08: VDB command preparation was not supported.");
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			Trace(this.Verbose, "M4410-09: disposed");
		}

		private void Dispose(bool disposing)
		{
			// Only a logical connection that was really opened gets closed.
			if (_lc.IsValueCreated)
			{
				Trace(true, "M4410-08: close LC [" + _lc.Value + "]");
				Statement.CloseConnection(_lc.Value);
			}
		}

		private LogicalConnection ValidateLC()
		{
			var lc = (LogicalConnection)this.Statement.OpenConnection();
			Trace(true, "M4410-08: using LC [" + lc + "]");
			return lc;
		}

		private void InvalidateCommand()
		{
			_prepared = new Lazy<object>(ValidateCommand);
		}

		private object ValidateCommand()
		{
			// _text is sql utf8 carriage return separated statements:
			//
			// INSERT INTO t (code,name) values(?,?);
			// INSERT INTO t (code,name) values(?,?);

			object result;

			var parameters = this.PrepareParameters();

			switch (this.CommandType)
			{
				case CommandType.StoredProcedure:
					result = PrepareStoredProcedureCommand(parameters);
					break;

				case CommandType.Text:
					result = PrepareCommandText(parameters);
					break;

				default:
					throw new ArgumentException("E2124-07: command type [" + this.CommandType + "] was not supported.");
			}

			return result;
		}

		public string ReadQueryPlan()
		{
			return _listing;
		}

		/// <summary>
		/// Applies the parameters to the procedure codelet, then adds an ExecuteNoResult that takes
		/// the count of instructions before it.
		/// </summary>
		private Instruction[] PrepareStoredProcedureCommand(IList<IParameterInfo> parameters)
		{
			var codelet = this.Statement.GetProcedureCodelet(this.CommandText);

			_listing = codelet.Listing;

			var ils = VdbParameterApplicator.Apply(codelet, _parameters).ToList();
			ils.Add(new Execute.ExecuteNoResult(this.CommandText, ils.Count));
			return ils.ToArray();
		}

		private IDataEngineCodelet PrepareCommandText(IList<IParameterInfo> parameters)
		{
			IDataEngineCodelet codelet;
			var options = new SQLParserOptions {
				  EnableQueryPlan = this.EnableQueryPlan,
				  SourceFileURI = SourceFileURI
			};
			codelet = this.Statement.GenerateDynamicCode(parameters, this.CommandText, options);
			_listing = codelet.Listing;
			return codelet;
		}

		/// <summary>
		/// Translates client DbParameter instances into <see cref="ParameterInfo"/> instances
		/// as expected by code generation method.
		/// </summary>
		/// <returns></returns>
		private List<IParameterInfo> PrepareParameters()
		{
			return _parameters.Select(p => InstructionFactory.CreateParameterInfo(p.ParameterName, p.Value)).ToList();
		}

		private IDataEngineResult ExecutePrepared()
		{
			Exception x = null;
			VdbCallReport cr;
			IDataEngineResult result;
			var eeo = new EngineExecuteOptions();
			eeo.SourceFileURI = SourceFileURI;
			eeo.LogicalConnection = this.LC;

			cr = new VdbCallReport(this.CommandType, this.CommandText);
			try
			{
				result = this.Statement.Execute(Command, eeo);
				if (null == result) throw new InvalidOperationException("E2503-13: database result not received.");

				// The duration starts when the report is built, so it counts this call's compiling
				// and running. Over 3 seconds logs a warning, cut to 49 characters of text.
				bool exceedances = DurationWarningThreshold < cr.Watch.Elapsed.TotalSeconds;

				if (ShowAllStatements || (exceedances && ShowLengthyStatements))
				{
					var excerpt = CommandText;
					excerpt = (50 - 1 < excerpt.Length) ? excerpt.Substring(0, 50 - 1) : excerpt;
					Log
						.Create(exceedances ? LogSeverity.Warning : LogSeverity.Trace)
						.WithHeader("W2134-09: VDB catalog {0} command {1,-50} took {2:0.000000}s", (this.Statement as IInProcessDataEngineAdapter)?.CatalogName, excerpt, cr.Watch.Elapsed.TotalSeconds)
						.WithData(CommandText)
						.Submit();
				}
			}
			catch (Exception defect)
			{
				x = defect;
				// The catch keeps the failure so the finally can record it; the report is always
				// finished and passed to the connection, whether or not the call succeeded.
				throw defect.PreserveStackTrace();
			}
			finally
			{
				cr.Completed(x);
				_connection.ReportCall(cr);
			}

			return result;
		}

		/// <summary>
		/// A transaction can be set once and later cleared with null; setting a second one without
		/// clearing first throws.
		/// </summary>
		private void SetTransaction(IDbTransaction argument)
		{
			if (null == _transaction)
			{
				_transaction = argument;
				Trace(Verbose, "M4410-13: using transaction [" + _transaction + "] lc [" + LC + "].");
				return;
			}

			if (null == argument)
			{
				Warning(Verbose, "M4413-04: clearing transaction from statement.");
				_transaction = null;
				return;
			}

			throw new InvalidOperationException("E4406-11: transaction was already assigned.");
		}

		internal void NotifyParameterValueChanged()
		{
			this.InvalidateCommand();
		}
	}
}
