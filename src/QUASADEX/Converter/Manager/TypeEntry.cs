/*
 * Immutable record of one rule mapping that keeps the caller's Parameters array reference;
 * CompositeCRT gives transitions priorities from 1 and its default a null MatchType and priority
 * 0.
 */
using System;

namespace QUASADEX.Converter.Manager
{
	/// <summary>
	/// A rule type entry for mappings.
	/// </summary>
	public class TypeEntry
	{
		#region fields
		public readonly Type MatchType;
		public readonly Type RuleType;
		public readonly int Priority;
		public readonly object[] Parameters;
		#endregion

		#region constructors/destructors
		public TypeEntry(Type matchtype, Type ruletype, int priority, object[] p)
		{
			this.MatchType = matchtype;
			this.RuleType = ruletype;
			this.Priority = priority;
			this.Parameters = p;
		}
		#endregion
	}
}
