/*
 * Maps a transition object to its TransitionKind. A persisted transition reports the kind it
 * stores, and each of the four concrete transition classes maps to its matching kind. Any other
 * class raises an ArgumentException.
 */
using System;
using Common.ParserFramework.Persisted;
using Common.ParserFramework.Parsing.Transitions;

namespace Common.ParserFramework.Abstract {
	static class TransitionKindExtensions {
		public static TransitionKind GetKind(this ITransition transition) {
			var result = transition switch {
				PersistedTransition pt => pt.Kind,
				AllTransition => TransitionKind.All,
				TerminalTransition => TransitionKind.Terminal,
				DispatchTransition => TransitionKind.Dispatch,
				NonTerminalTransition => TransitionKind.NonTerminal,
				_ => throw new ArgumentException($"E3336-05: transition class [{transition}] was not supported.")
			};
			return result;
		}
	}
}
