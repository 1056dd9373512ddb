/*
 * Holds one snapshot's author, time and label.
 */
using System;
using QUASADEX.Attributes;

using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceSnapshotInfo
	{
		public object Author;
		public DateTime SnapshotTime;
		public string Label;
	}
}
