/*
 * A record for one log message as a table row, filled by MILogCollector.ConvertMessage. The
 * ColumnDescriptor attributes set each column's header, width, style, sortability and visibility.
 * Source is hidden by default.
 */
using System;
using System.Collections.Generic;
using Common;

namespace MIF.Logging.Data
{
	public class LogMessageMI
	{
		[ColumnDescriptor(Header = "ID", Alignment = MIColumnAlignment.Right, Width = "50px")]
		public long Sequence;

		[ColumnDescriptor(Style = "long-datetime", Width = "150px")]
		public DateTime EventTime;

		[ColumnDescriptor(Style = "log-severity", Sortable = false, Width = "100px")]
		public string Severity;

		[ColumnDescriptor(Style = "log-source", Sortable = false, Width = "160px", Visible = false)]
		public string Source;

		/// <summary>
		/// Stays null when the message has no body parts, because ConvertMessage sets it only for a
		/// non-empty body.
		/// </summary>
		[ColumnDescriptor(Style = "log-body", Sortable = false, Width = "18px", Header = "·")]
		public List<string> Body;

		[ColumnDescriptor(Style = "log-header", Sortable = false, Width = "70%")]
		public string Header;

	}
}
