/*
 * Holds one transition read back from a serialized table and decides whether a lookahead object
 * fits it. Each constructor serves one transition kind and sets Priority: 4 for the rule-only
 * form, 0 for a terminal with a text value, 1 for a terminal without one, and 3 for the
 * non-terminal and dispatch forms. Match picks its test from Kind.
 */
namespace Common.ParserFramework.Persisted;

#region Using Directives

using System;

using Common.ParserFramework.Abstract;
using Common.ParserFramework.Parsing;
using Common.Tokens;

#endregion

class PersistedTransition : ITransition
{
	public string Tag { get; }
	public TransitionKind Kind { get; }
	public int Priority { get; }
	public IPrefix Head { get; set; }

	public TokenKind TokenKind { get; }

	public Type Predicate { get; }
	public IProductionRule Rule { get; }

	public string Value { get; }

	public PersistedTransition(TransitionKind kind, IProductionRule rule)
	{
		Priority = 4;
		Kind = kind;
		Rule = rule;
	}

	public PersistedTransition(TransitionKind kind, IProductionRule rule, TokenKind token, string value) :
		this(kind, rule)
	{
		// The stored token kind is turned back into its token class, which MatchTerminal checks
		// the lookahead against.
		Predicate = TokenKindFactory.GetTokenType(token);
		TokenKind = token;
		Value = value;
		Priority = value == null ? 1 : 0;
	}

	public PersistedTransition(TransitionKind kind, IProductionRule rule, Type type) :
		this(kind, rule)
	{
		Priority = 3;
		Predicate = type;
	}

	public PersistedTransition(TransitionKind kind, IProductionRule rule, TypeCollection types) :
		this(kind, rule)
	{
		Priority = 3;
	}

	public override string ToString()
	{
		return "PersistedTransition(" + Kind.ToString() + ", " + Priority.ToString() + ")";
	}

	public bool Match(object la)
	{
		bool result;

		// All accepts everything, null included; an unknown kind throws.
		switch (Kind)
		{
		case TransitionKind.All:
			result = true;
			break;
		case TransitionKind.Terminal:
			result = MatchTerminal(la);
			break;
		case TransitionKind.NonTerminal:
			result = MatchNonTerminal(la);
			break;
		case TransitionKind.Dispatch:
			// Dispatch matching is handed to DispatchApplicator together with this transition's
			// rule.
			result = DispatchApplicator.Match(la, Rule);
			break;
		default:
			throw new NotImplementedException("E3348-08: transition " + Kind.ToString() + " was not supported.");
		}

		return result;
	}

	bool MatchNonTerminal(object la)
	{
		// Null never matches; otherwise the lookahead's runtime type must be Predicate or derive
		// from it.
		return la != null && Predicate.IsAssignableFrom(la.GetType());
	}

	/// <summary>
	/// When Value is set, the token must also match it as text, case-insensitively.
	/// </summary>
	bool MatchTerminal(object la)
	{
		bool result;

		if (la is Token tt)
		{
			result = Predicate.IsAssignableFrom(tt.GetType());
			if (result && null != Value)
			{
				result = string.Compare(Value, tt.Value, true) == 0;
			}
		} else
		{
			result = false;
		}

		return result;
	}
}
