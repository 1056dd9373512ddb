/*
 * Read-only parsing state rebuilt by deserialization: its position in the table, its ordered
 * transitions and an optional default transition, which may be null.
 */
using System.Collections.Generic;

namespace Common.ParserFramework.Persisted;

#region Using Directives

using System;
using System.Collections.Generic;

using Common.ParserFramework.Abstract;

#endregion

class PersistedParsingState : IParsingState
{
	public int Index { get; }
	public IEnumerable<ITransition> Transitions { get; }
	public ITransition DefaultTransition { get; }

	public PersistedParsingState(int index, ITransition[] transitions, ITransition defaulttransition)
	{
		Index = index;
		Transitions = transitions;
		DefaultTransition = defaulttransition;
	}
}
