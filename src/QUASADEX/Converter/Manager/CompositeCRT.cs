/*
 * Collects conversion transitions in a template, keyed by the argument type to match, plus a set
 * of goal types and one default transition. Each is stored as a TypeEntry naming the rule type and
 * its constructor parameters, and the Add methods fill it.
 */
using System;
using System.Collections.Generic;
using LogObject = Common.Log;

namespace QUASADEX.Converter.Manager
{
	/// <summary>
	/// A composite conversion rule template.
	/// </summary>
	public abstract class CompositeCRT
	{
		#region properties
		/// <summary>
		/// Exposes the type mapping.
		/// </summary>
		public IDictionary<Type, TypeEntry> Map => _typemap;
		readonly Dictionary<Type, TypeEntry> _typemap;

		/// <summary>
		/// Exposes the type goals.
		/// </summary>
		public ICollection<Type> Goals => _goals;
		readonly HashSet<Type> _goals;

		/// <summary>
		/// Exposes the default type transition rule type.
		/// </summary>
		public TypeEntry Default => _defaultruletype;
		#endregion

		#region constructor/destructor
		public CompositeCRT()
		{
			_typemap = new Dictionary<Type, TypeEntry>();
			_goals = new HashSet<Type>();
		}
		#endregion

		#region methods
		protected void AddDefaultTransition(Type ruletype, object[] ruleparams)
		{
			// Each call replaces the previous default; its match type is null and its priority 0.
			_defaultruletype = new TypeEntry(null, ruletype, 0, ruleparams);
		}

		protected void AddTypeGoal(Type type)
		{
			// Duplicate goals are silently ignored by the set.
			_goals.Add(type);
		}

		public void AddTypeTransition(Type matchtype, Type ruletype, object[] ruleparams)
		{
			if (!_typemap.ContainsKey(matchtype))
			{
				// Priorities count up from 1 in registration order, above the default's 0; a
				// second rule for the same match type throws without consuming a priority.
				_typemap.Add(matchtype, new TypeEntry(matchtype, ruletype, ++_priority, ruleparams));
			}
			else
			{
				throw new ArgumentException("E2059-12: a rule for [" + matchtype.FullName + "] was already defined, the conflicting rule is [" + ruletype.Name + "].");
			}
		}

		public void AddTransition<T, R>(params object[] ruleparams)
		{
			AddTypeTransition(typeof(T), typeof(R), ruleparams);
		}

		public void AddGoal<T>()
		{
			AddTypeGoal(typeof(T));
		}

		public void AddDefaultTransition<R>(params object[] ruleparams)
		{
			AddDefaultTransition(typeof(R), ruleparams);
		}

		private TypeEntry _defaultruletype;
		private int _priority;
		#endregion
	}
}
