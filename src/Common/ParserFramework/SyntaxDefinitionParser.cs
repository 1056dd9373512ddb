/*
 * Parses syntax definition text into a Production by feeding tokens through a reduction stack
 * driven by the shared SyntaxDefinitionRuleCollection. Parse may register a main definition for
 * the class or the default key. It then reduces and pushes each token, collects dot-delimited
 * action tokens into a RuleAction, and finally resolves references in every definition and in
 * every production left on the stack. Names without a local definition go through
 * LookupDefinition, which raises ResolveSyntax and otherwise creates an external definition. Token
 * class names are looked up in a static command dictionary built once from the Token assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

using Common.Commands;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Definitions;
using Common.ParserFramework.Syntax.Productions;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework
{
	public class SyntaxDefinitionParser : ReductionStack
	{
		private static readonly object _syncroot = new object();
		private static readonly SyntaxDefinitionRuleCollection _rules = new SyntaxDefinitionRuleCollection();
		/// <summary>
		/// Built under _syncroot by the first constructor call and shared by every instance.
		/// </summary>
		private static CommandDictionary _tokentypedictionary;

		public Type ClassType { get; set; }
		public string DefaultKey { get; set; }

		/// <summary>
		/// Definitions by key for this parser; Add throws on a duplicate key.
		/// </summary>
		private Dictionary<string, Production> _definitions = new Dictionary<string, Production>();
		public event SyntaxEventHandler ResolveSyntax;

		public SyntaxDefinitionParser()
			: base(_rules)
		{
			try
			{
				InstallTokenTypes();
			}
			catch (Exception ex)
			{
				// The failure is logged and rethrown, so the constructor does not complete.
				Log.Error("E2622-11: failed to install token types:\n{0}", ex.ToSummaryString());
				throw;
			}
		}

		private static void InstallTokenTypes()
		{
			lock (_syncroot)
			{
				if (_tokentypedictionary == null)
				{
					_tokentypedictionary = new CommandDictionary();

					var tokentypes = PartialTypeResolver.GetLoadableTypes(typeof(Token).Assembly).Where(
						t => PartialTypeResolver.IsAssignableFromLoadable(typeof(Token), t));

					_tokentypedictionary.AddTypes(tokentypes);

					var classtypes = PartialTypeResolver.GetLoadableTypes(typeof(Token).Assembly).Where(
						t => PartialTypeResolver.IsAssignableFromLoadable(typeof(TokenClass), t));

					_tokentypedictionary.AddTypes(classtypes);
				}
			}
		}

		/// <summary>
		/// Calls are removed at compile time unless VERBOSE is defined.
		/// </summary>
		[System.Diagnostics.Conditional("VERBOSE")]
		void Trace(string format, params object[] args)
		{
			Log.Trace(format, args);
		}

		public Production Parse(string text)
			=> Parse(new TokenReader().Read(text));

		public Production Parse(IEnumerable<Token> tokens)
		{
			MainDefinition maindef = null;
			IEnumerator<Token> it;
			Token first = null;

			// ClassType takes precedence over DefaultKey; with neither set, no main definition is
			// registered and the result is not bound to one.
			if (ClassType != null)
			{
				AddDefinition(maindef = new MainDefinition(ClassType));
			}
			else if (this.DefaultKey != null)
			{
				AddDefinition(maindef = new MainDefinition(this.DefaultKey));
			}

			it = tokens.GetEnumerator();

			while (it.MoveNext())
			{
				var current = it.Current;

				// The first token read, comments included, is kept for error reporting.
				first = first ?? current;

				if (current is Comment)
				{
					continue;
				}

				if (current is StartOfFile)
				{
					Push(new Start());
					continue;
				}

				// Pending reductions run with the current token as lookahead before that token is
				// pushed.
				Reduce(current);

				if (current is EndOfFile)
				{
					// At end of file, a Stop marker is pushed and reduced once more so the
					// definition can collapse to one item.
					Push(new Stop());
					Reduce(current);
					break;
				}

				// A dot is not pushed; the tokens up to the next dot become one RuleAction.
				if (current is DotSeparator)
				{
					ParseActionTokens(it);
				}
				else
				{
					Push(current);
				}
			}

			ResolveReferences();

			// More than one item left means the tokens did not reduce to a single rule.
			if (Count > 1)
			{
				throw new SyntaxDefinitionSyntaxException(first, "E2139-25: failed to reduce syntax definition.");
			}

			if (!TryGet(0, out OuterProduction result))
			{
				throw new SyntaxDefinitionSyntaxException("E2139-26: failed to extract rule from syntax definition.");
			}

			if (maindef != null)
			{
				maindef.SetRule(result);
			}

			return result;
		}

		internal void AddDefinition(Definition definition)
		{
			_definitions.Add(definition.Key, definition);
		}

		/// <summary>
		/// Local definitions take precedence, and otherwise ResolveSyntax may supply one, which is
		/// not stored. If there is still no result, an ExternalDefinition for the key is created
		/// and registered, so later lookups of that key return the same object.
		/// </summary>
		internal Production LookupDefinition(string key)
		{
			SyntaxEventArgs e = new SyntaxEventArgs();

			if (!_definitions.TryGetValue(key, out e.Result))
			{
				if (this.ResolveSyntax != null)
				{
					e.NameToResolve = key;
					this.ResolveSyntax(this, e);
				}
			}

			if (e.Result == null)
			{
				var def = new ExternalDefinition(key);
				AddDefinition(def);
				e.Result = def;
			}

			return e.Result;
		}

		/// <summary>
		/// An identifier gives one placeholder and a dashed string gives one placeholder per part.
		/// The first match in the dictionary is used, and no match throws.
		/// </summary>
		internal Type GetTokenType(Token token)
		{
			CommandSelection command;
			string[] placeholders;

			if (token is Identifier)
			{
				placeholders = new string[] { token.Value };
			}
			else if (token is DashedString dashed)
			{
				placeholders = dashed.Values.Select(t => t.Value).ToArray();
			}
			else
			{
				throw new SyntaxDefinitionSyntaxException(token, "unable to process '" + token + "'.");
			}

			command = _tokentypedictionary.Select(placeholders, null);

			var result = command.Results.FirstOrDefault();

			if (result == null)
			{
				throw new SyntaxDefinitionSyntaxException(token, "unresolved token class reference '" + token + "'.");
			}

			return result.SyntaxType;
		}

		protected override bool ApplyRule(ReductionRule rule, object lookahead)
		{
			if (base.ApplyRule(rule, lookahead))
			{
				return true;
			}

			return false;
		}

		protected override void BeforeReduce(object la)
		{
		}

		/// <summary>
		/// The closing dot is consumed. Two adjacent dots push nothing, and if the input ends
		/// before a closing dot, the collected tokens still become an action.
		/// </summary>
		private void ParseActionTokens(IEnumerator<Token> it)
		{
			var tokens = new List<Token>();

			while (it.MoveNext())
			{
				Token current = it.Current;

				if (current is DotSeparator)
				{
					break;
				}

				tokens.Add(current);
			}

			if (tokens.Any())
			{
				Push(new RuleAction(tokens));
			}
		}

		/// <summary>
		/// Definitions are resolved first, then every Production still on the stack.
		/// </summary>
		private void ResolveReferences()
		{
			foreach (var kv in this._definitions)
			{
				kv.Value.ResolveReferences(this);
			}

			foreach (var r in this.OfType<Production>())
			{
				r.ResolveReferences(this);
			}
		}
	}
}
