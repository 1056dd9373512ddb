/*
 * Collects log messages in memory and serves them as a queryable source. The constructor registers
 * the collector as the "LogCollector" source and as a follower of the default log context. From
 * then on, Submit stores messages newest-first under a lock and caps the list. A query with no
 * path segments returns a self description and the two collection names. "Warnings" or
 * "AllMessages" return a page of messages filtered by minimum severity, and any failure becomes an
 * error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Logging;
using MIF.Converters;
using MIF.Data;
using MIF.Logging.Data;

namespace MIF.Logging
{
	public class MILogCollector : MIF.Abstract.MISourceBase, ILogFollower
	{
		/// <summary>
		/// Newest message at index 0. Submit adds to it and ReadMessages reads it, both under a
		/// lock on the list itself.
		/// </summary>
		private readonly List<ILogMessage> _messages;

		/// <summary>
		/// Running count of submitted messages. Written under the lock on _messages.
		/// </summary>
		private int _submittedCount;

		protected static MIManager Manager { get { return MIManager.Instance; } }
		/// <summary>
		/// Once the list passes this cap, Submit drops the oldest entries.
		/// </summary>
		protected int MessageCountLimit { get { return 1000; } }

		public MILogCollector() : base()
		{
			_messages = new List<ILogMessage>();
			this.AddHandler<MIF.Abstract.MISourceBase.QueryEvent>(ProcessQuery);
			Manager.Register(this, new MIF.Data.MISourceParameters() { Key = "LogCollector" });
			// Submit receives messages from the default log context from here on.
			LogContext.Default.AddFollower(this);
		}

		protected override void Dispose(bool disposing)
		{
			_messages.Clear();
			Manager.UnRegister(this);
			base.Dispose(disposing);
		}

		private void ProcessQuery(MIF.Abstract.MISourceBase.QueryEvent e)
		{
			var analyzer = new MIQueryAnalyzer(e.Parameters);
			try
			{
				// With an empty path the query lists the source itself and its collections.
				if (analyzer.NumberOfSegments == 0)
				{
					e.Result = CreateResult()
						.WithRecordSet(GetSelfRS())
						.WithRecordSet(GetCollectionsRS())
						;
				}
				else
				{
					string collectionName = analyzer.Names.First();
					LogSeverity level;
					// The collection name sets the minimum severity that ReadMessages keeps:
					// Warning for "Warnings" and Trace for "AllMessages".
					switch (collectionName)
					{
						case "Warnings":
							level = LogSeverity.Warning;
							break;
						case "AllMessages":
							level = LogSeverity.Trace;
							break;
						default:
							// The catch below turns this into an error result instead of letting
							// it leave the handler.
							throw new NotSupportedException($"E4125-15: MIFL query {analyzer.Path.Quote()} not supported.");
					}
					e.Result = CreateMessagesResult(collectionName, analyzer.Offset, analyzer.Fetch, level);
				}
			}
			catch (Exception ex)
			{
				this.Warning("W4125-16: MIFL error [" + ex.GetType().Name + "]:", ex.ToSummaryString());
				e.Result = CreateResult().WithErrorMessage(ex.ToSummaryString());
			}
			// Runs on both the success and the error path, so every query completes.
			e.Complete();
		}

		private LogMessageMI ConvertMessage(ILogMessage argument)
		{
			var r = new LogMessageMI();
			r.Header = argument.Header;
			r.Source = argument.Source;
			r.Severity = argument.Severity.ToString();
			r.EventTime = argument.EventTime;
			r.Sequence = argument.Sequence;
			// A null Body gives a null int?, and the comparison is then false. Null and empty
			// bodies both leave r.Body null.
			if (0 < argument.Body?.Length)
			{
				r.Body = argument.Body.Select(ConvertMessageContent).ToList();
			}
			return r;
		}

		private string ConvertMessageContent(ILogMessageContent content)
		{
			// Content that is not a string is replaced by an error text and logged as a warning,
			// so the rest of the message still converts.
			var result = content.Content as String;
			if (result != null)
			{
				return result;
			}
			result = $"E4882-10: content type [{content.Content}] unsupported.";
			this.Warning(result);
			return result;
		}

		private MIResult CreateMessagesResult(string colname, int offset, int fetch, LogSeverity level)
		{
			IEnumerable<LogMessageMI> data;
			int totalCount;
			(data, totalCount) = ReadMessages(level, offset, fetch);
			var rs = MIRecordSetFactory.Create(colname, data);
			// TotalCount is the count of every held message, taken before the severity filter.
			rs.TotalCount = totalCount;
			rs.Offset = offset;
			var r = CreateResult().WithRecordSet(rs);
			return r;
		}

		private (IEnumerable<LogMessageMI> messages, int totalCount) ReadMessages(LogSeverity level, int offset, int fetch)
		{
			IEnumerable<LogMessageMI> messages;
			int totalCount;
			lock (_messages)
			{
				// Filters first, then pages. For example, offset 20 and fetch 10 return the 21st
				// to 30th matching messages, newest first. ToList finishes the work inside the
				// lock, so later enumeration cannot race with Submit.
				messages = _messages.Where(e => level <= e.Severity).Skip(offset).Take(fetch).Select(ConvertMessage).ToList();
				totalCount = _messages.Count;
			}
			return (messages, totalCount);
		}

		private MIRecordSet GetCollectionsRS()
		{
			var r = MIRecordSetFactory.CreateCollection(
				new MICollection("AllMessages"),
				new MICollection("Warnings")
				);
			return r;
		}

		private MIRecordSet GetSelfRS()
		{
			var self = new LogCollectorMI
			{
				Implementation = this.GetType().AssemblyQualifiedName,
				NumberOfMessages = _messages.Count
			};
			var r = MIRecordSetFactory.CreateSelf(self);
			return r;
		}

		#region ILogFollower

		void ILogFollower.Submit(ILogMessage message, LogMessageSubmitOptions options)
		{
			lock (_messages)
			{
				// Sequence is the number of messages submitted before this one, so it stays
				// unique after the cap is reached.
				message.Sequence = _submittedCount++;
				_messages.Insert(0, message);
				// Normally this runs at most once: with 1000 held, the insert makes 1001 and the
				// oldest entry at the tail is removed.
				while (MessageCountLimit < _messages.Count)
				{
					_messages.RemoveAt(_messages.Count - 1);
				}
			}
		}

		#endregion
	}
}
