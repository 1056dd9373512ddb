/*
 * Holds one history entry for a namespace path, with change time, author and template, and a file
 * size that stays null when not supplied.
 */
using System;

using Common;

using QUASADEX;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceHistoryResult
	{
		public string Path;
		public DateTime ChangeTime;
		public object Author;
		public string Template;

		/*****************************************************************************************/
		public Int64? FileSize;
	}
}
