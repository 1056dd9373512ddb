using System.Collections.Generic;
using System.Text;
using Common.Tokenization;

namespace Common.ParserFramework.Syntax
{
	/// <summary>
	/// Base class for all rule or production sub-types involved.
	/// </summary>
	public abstract class Production
	{
		/// <summary>
		/// Gets a diagnostic, syntax definition text for the prefixes
		/// of this production rule. This consists of a combination of all
		/// prefixes defined, belonging to a parse tree item and therefore constituting
		/// a list of type values handled and producing something for the following actions
		/// attached.
		/// </summary>
		public virtual string GetPrefixDebugInfo()
		{
			// Each prefix takes one line: its text left-aligned in a 30-character column, then the
			// name of its prefix type.
			StringBuilder builder = new StringBuilder();

			foreach (Prefix prefix in SearchPrefixes())
			{
				builder.AppendFormat("  {0,-30} {1}", prefix, prefix.GetType().Name);
				builder.AppendLine();
			}

			return builder.ToString();
		}

		/// <summary>
		/// In case of a complex subtype of production rule, several rules can be addressed.
		/// In order to distinguish on the way results can be gathered, a handle (ID) is used.
		/// The intension is to make use of virtual constructors, having one actual implementation
		/// type and different interpretation depending on the actual rule.
		/// </summary>
		public int ID { get { return _ruleid; } }

		//
		//	Language Builder specific extensions.
		//
		/// <summary>
		/// Gets the children/elements/alternatives of a production.
		/// This can be used to address the atomic (leaf) rules of a sequence or alternative.
		/// The parser uses this to call actions, having discovered productions..
		/// </summary>
		public virtual IEnumerable<Production> Elements { get { yield break; } }

		/// <summary>
		/// Gets a boolean value that checks whether a production has
		/// been assigned a qualifier role.
		/// </summary>
		public ProductionQualifier Qualifier { get; internal set; }

		/// <summary>
		/// Gets a value indicating that the production rule has the
		/// potential to match the empty string, which can be used to
		/// handle the case of missing syntax constructs. This can be
		/// used to detect whether a construct has to be excluded due to
		/// conflicts - concrete or implicit. Productions that return true here
		/// are called optional.
		/// </summary>
		public bool CanBeEmpty
		{
			get
			{
				// A fresh search per call, so the visited set from an earlier query never cuts a
				// later one short.
				return IsOptional(new OptionalSearch());
			}
		}

		/// <summary>
		/// A set of actions that have to be executed before the production is matched.
		/// </summary>
		public virtual IEnumerable<RuleAction> ActionsBefore
		{
			get
			{
				return _actionsbefore;
			}
		}

		/// <summary>
		/// A set of actions that have to be executed after the production is matched.
		/// </summary>
		public virtual IEnumerable<RuleAction> ActionsAfter
		{
			get
			{
				return _actionsafter;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this rule is marked as a suffix
		/// operator. This is necessary to be specified using a mark - a tilde (~)
		/// character preceding the name of the underlying definition name.
		/// </summary>
		public virtual bool IsSuffix
		{
			get
			{
				// This is a bit test, so further qualifier flags set next to AllowSuffix do not
				// change the result.
				return ((Qualifier & ProductionQualifier.AllowSuffix) == ProductionQualifier.AllowSuffix);
			}
		}

		public bool IsPrefix
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Creates a version of the same producation that does not constain
		/// any delimiters (such as curly brackets, parentheses and square brackets).
		/// </summary>
		public virtual Production WithNoDelimiters()
		{
			// The base production has no delimiters to strip, so it returns itself rather than a
			// copy.
			return this;
		}

		public virtual string ToText()
		{
			TokenWriter writer = new TokenWriter();

			WriteTo(writer);

			return writer.Text;
		}

		internal virtual void WriteTo(TokenWriter writer)
		{
			writer.Write(Name);
		}

		public virtual IEnumerable<IPrefixInfo> GetPrefixInfo()
		{
			return SearchPrefixes();
		}

		public IEnumerable<ISuffixInfo> GetSuffixes()
		{
			return SearchSuffixes();
		}

		/// <summary>
		/// Each call walks the production again from a new PrefixSearch; the results are not
		/// cached.
		/// </summary>
		internal IEnumerable<Prefix> SearchPrefixes()
		{
			PrefixSearch search = new PrefixSearch();

			SearchPrefixes(search);

			return search.Prefixes;
		}

		//
		// Search for all suffixes.
		//
		internal IEnumerable<Suffix> SearchSuffixes()
		{
			SuffixSearch search = new SuffixSearch();

			SearchSuffixes(search);

			return search.Suffixes;
		}

		internal virtual void SearchSuffixes(SuffixSearch search)
		{
		}

		internal virtual void ResolveReferences(ReductionStack s)
		{
		}

		internal virtual void SearchPrefixes(PrefixSearch search)
		{
		}

		/// <summary>
		/// By default a production cannot match the empty input; subclasses that can match it
		/// override this.
		/// </summary>
		internal virtual bool IsOptional(OptionalSearch search)
		{
			return false;
		}

		internal virtual void AddActionBefore(RuleAction action)
		{
			// Inserting at the front means the action added last runs first among the
			// before-actions.
			_actionsbefore.Insert(0, action);
		}

		internal virtual void AddActionAfter(RuleAction action)
		{
			// After-actions run in the order they were added.
			_actionsafter.Add(action);
		}

		public virtual string Name
		{
			// The name carries the rule ID, so two productions of the same type stay
			// distinguishable, e.g. "<Keyword:R7>".
			get { return "<" + GetType().Name + ":R" + _ruleid.ToString() + ">"; }
		}

		public override string ToString()
		{
			return Name;
		}

		private List<RuleAction> _actionsbefore = new List<RuleAction>();

		private List<RuleAction> _actionsafter = new List<RuleAction>();

		private static int _ruleseed = 0;
		/// <summary>
		/// IDs start at 1 and rise by one per production created, in creation order. The shared
		/// counter is incremented without locking.
		/// </summary>
		private int _ruleid = ++_ruleseed;
	}
}
