/*
 * Base class for query sources. Query wraps the query in a QueryEvent, hands it to QueueEvent and
 * returns that event's task, so a derived handler supplies the result later. Handlers finish the
 * event through QueryComplete. It turns a faulted task or a null result into an error result, can
 * wrap the result under a container path, traces it when IO tracing is on, and then completes the
 * event.
 */
using Common;
using Common.Stateful;
using System;
using System.Threading.Tasks;
using MIF.Data;
using MIF.Diagnostics;

namespace MIF.Abstract
{
	public abstract class MISourceBase : MIStatefulObject, IMISource
	{
		public Task<MIResult> Query(MIQuery query) => QueueEvent(new QueryEvent(query)).Task;
		protected bool ShowIO => Common.ClassTrace.IsTraceEnabled(typeof(MIComponentIOTraceFlag));

		protected MIResult CreateResult(string path = null)
		{
			return new MIResult
			{
				Origin = this.GetType().Name,
				ContainerPath = path,
			};
		}

		protected void QueryComplete(QueryEvent e, Task<MIResult> t,string cpath = null)
		{
			MIResult result;
			if (t.Exception == null)
			{
				if (t.Result != null)
				{
					result = t.Result;
				}
				else
				{
					result = this.CreateResult();
					result.ErrorMessage = $"E4318-06: MI source did not return a result.";
				}
			}
			else
			{
				result = this.CreateResult();
				result.ErrorMessage = t.Exception.ToSummaryString();
			}
			if(cpath != null)
			{
				// The original result is nested inside a fresh one, so the container path labels
				// only the outer level.
				result = this.CreateResult().WithNestedResult(result);
				result.ContainerPath = cpath;
			}
			// The exception is still passed on, so the event completes with the error even though
			// the result already carries its summary.
			this.QueryComplete(e, result, t.Exception);
		}

		protected virtual void QueryComplete(QueryEvent e, MIResult result, Exception error = null)
		{
            Assert(result != null);
			this.Trace(ShowIO,$"M4109-06: MI ====> result {result.ContainerPath.Quote()}:",ObjectDebugFormatter.ToDebugString(result));
			e.Result = result;
			e.Complete(error);
		}

		protected class QueryEvent : WaitableEventTaskBase<MIQuery, MIResult>
		{
			public QueryEvent(MIQuery parameters) : base(parameters)
			{
			}
		}
    }
}
