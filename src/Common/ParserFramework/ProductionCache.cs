/*
 * Loads syntax productions for a set of types by turning each type's SyntaxSpecification text into
 * a production and then into transition tables, from which parsing rules are built. LoadTypes
 * expands the input types and fills the command dictionary on a background task. It then calls
 * LoadType in repeated passes until every type loads or a pass makes no progress. Each type gets a
 * ClassProductions entry in _classes, and the Get*Rules methods look that entry up, throwing for
 * types never loaded. LoadPrefixRules and LoadSuffixRules build tables from a ClassProductions
 * entry; when EnableTableCache is on, tables are round-tripped through the serializer and kept in
 * separate prefix and suffix caches. _lockobj guards _classes during loading and lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Text;

using Common.ParserFramework.Cache;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Parsing;
using Common.ParserFramework.Serialization;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Productions;
using Common.ParserFramework.TraceFlags;

namespace Common.ParserFramework
{
	public class ProductionCache
	{
		/// <summary>
		/// Shared instance, created on the first read of Instance.
		/// </summary>
		private static ProductionCache _instance;

		/// <summary>
		/// Built from the types that carry SyntaxSpecificationAttribute, on a separate task started
		/// by LoadTypes.
		/// </summary>
		private readonly CommandDictionary _commanddictionary;
		/// <summary>
		/// One ClassProductions per type. An entry is added before the type's first load attempt,
		/// so a type that fails stays here with its failure state recorded.
		/// </summary>
		private readonly Dictionary<Type, ClassProductions> _classes;
		/// <summary>
		/// Types in the order they were first attempted; OnResolveSyntax passes this list to
		/// PartialTypeResolver.Resolve when a definition names another class.
		/// </summary>
		private readonly List<Type> _supportedtypes;
		/// <summary>
		/// Prefix and suffix tables are kept in separate caches keyed by type;
		/// RegisterTransitionTable adds to them only when EnableTableCache is on.
		/// </summary>
		private readonly TransitionTableCache _prefixtables;
		private readonly TransitionTableCache _suffixtables;
		private readonly object _lockobj = new object();

		/// <summary>
		/// Raises retry messages from debug to warning severity.
		/// </summary>
		public bool ShowRetries = true;

		public ProductionCache()
		{
			this._commanddictionary = new CommandDictionary();
            this._classes = new Dictionary<Type, ClassProductions>();
			this._prefixtables = new TransitionTableCache();
			this._suffixtables = new TransitionTableCache();
			this._supportedtypes = new List<Type>();
        }

		public static ProductionCache Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ProductionCache();
				}

				return _instance;
			}
		}

		public CommandDictionary Dictionary
			=> _commanddictionary;

        /// <summary>
        /// Copies the keys under the lock, so callers can enumerate the result while loading
        /// continues.
        /// </summary>
        public IEnumerable<Type> Types
		{
			get
			{
				lock (_lockobj)
				{
					return _classes.Keys.ToList();
				}
			}
		}

		/// <summary>
		/// When true, every non-abstract type's prefix rules are built during loading; otherwise
		/// only types whose SyntaxParsingOptionsAttribute sets LoadEarly get this.
		/// </summary>
		public bool LoadEarly
		{
			get;
			set;
		}

        public bool LoadFromFile
        {
            get;
            set;
        }

		public bool ShowTable
			=> ClassTrace.IsTraceEnabled(typeof(TraceSyntaxParserProductionCacheTables));

		public bool ShowVerbose
			=> ClassTrace.IsTraceEnabled(typeof(ProductionCacheVerboseTraceFlag));

		public bool ShowSummary
			=> ClassTrace.IsTraceEnabled(typeof(ProductionCacheSummaryTraceFlag));

		private bool _enabletablecache = false;

		/// <summary>
		/// Reads as true when set explicitly or when the enable trace flag is on.
		/// </summary>
		public bool EnableTableCache
		{
			get
			{
				return _enabletablecache
					|| ClassTrace.IsTraceEnabled(typeof(ProductionCacheEnableTraceFlag));
			}
			set
			{
				_enabletablecache = value;
			}
		}

		/// <summary>
		/// Writes a debug line only when verbose tracing is enabled.
		/// </summary>
		void Trace(string message)
		{
			if (this.ShowVerbose)
			{
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .Submit();
            }
        }

        public override string ToString() => GetType().Name;

        /// <summary>
        /// Drops only the ClassProductions entries; the table caches, the command dictionary and
        /// the supported type list keep their contents.
        /// </summary>
        public void Clear() => _classes.Clear();

		/// <summary>
		/// Loads exactly the given types without expanding to assignable types.
		/// </summary>
		public void LoadTypes(params Type[] types)
			=> LoadTypes(types, false);

		/// <summary>
		/// Runs passes over the expanded types, keeping those whose LoadType returns false for the
		/// next pass. The loop stops once a pass fails on every type it tried. For example, with
		/// types A, B and C, if pass one loads B and C but fails on A, pass two tries only A; if A
		/// fails again, one warning names A and the loop ends, leaving retrycount at 2.
		/// </summary>
		public void LoadTypes(IEnumerable<Type> types, bool expandclasses = false)
		{
			List<Type> expanded;
			Queue<Type> queue;
			List<Type> items, tempretry;
			var stopwatch = new Stopwatch();
			int loadedcount = 0, retrycount = 0;

			stopwatch.Start();

			// Copy of the input; ExpandTypes consumes it.
			queue = new Queue<Type>(types);

			Trace("production cache loading " + queue.Count + " types [" + types.GetType().Name + "] ...");

			// Duplicates are dropped here, so each type is attempted at most once per pass.
			expanded = ExpandTypes(queue, expandclasses);

			Trace("production cache expanded " + expanded.Count + " types after "
				+ stopwatch.Elapsed.TotalSeconds.ToString("0.000") + " ...");

			// Load command dictionary first, which is independent of productions
			var commandtypes = expanded.Where(t => t.GetCustomAttribute<SyntaxSpecificationAttribute>() != null);
			// Runs outside the lock, in parallel with production loading, and is joined by
			// task.Wait before the method returns.
			var task = new System.Threading.Tasks.Task(() =>
				_commanddictionary.AddTypes(commandtypes));
			task.Start();

			lock (_lockobj)
			{
				Trace("production cache commands dictionary after "
					+ stopwatch.Elapsed.TotalSeconds.ToString("0.000") + " ...");

				// Then, load productions

				items = new List<Type>();
				items.AddRange(expanded);

				while (items.Any())
				{
					// The types that fail in this pass become the input for the next pass.
					tempretry = items;
					items = new List<Type>();

					foreach (var item in tempretry)
					{
						// Also true for a type that is already loaded and has no retry pending.
						if (this.LoadType(item))
						{
							loadedcount++;
						}
						else
						{
							items.Add(item);
							retrycount++;
						}
					}

					// A full pass with no success is reported once and ends the loop, since
					// another pass would fail on the same types again.
					if (items.Count == tempretry.Count)
					{
						Log.CreateWarning()
							.WithHeader("E2172-19: failed to parse productions: "
								+ items.Select(e => e.Name).ToSeparatorList(null) + ".")
							.Submit();
						break;
					}
				}
			}

            // Ensures the command dictionary is complete when LoadTypes returns; an exception
            // thrown inside AddTypes surfaces here, wrapped by the task.
            task.Wait();
			stopwatch.Stop();

            Trace("production cache loaded " + _classes.Count + " type(s) in "
				+ stopwatch.Elapsed.TotalSeconds.ToString("0.000") + "s.");

			if (this.ShowSummary)
			{
				var logger = Log.CreateDebug();
				var message = "production cache loaded " + loadedcount + " type(s)";

				// Any retry raises the summary line to warning severity, even if every type loaded
				// in the end.
				if (retrycount > 0)
				{
					message += " with " + retrycount + " retries";
					logger = logger.WithSeverity(LogSeverity.Warning);
				}

				message += " in " + stopwatch.Elapsed.TotalSeconds.ToString("0.000") + "s.";

				logger.WithHeader("M2269-19: {0}", message).Submit();
			}
		}

		/// <summary>
		/// Abstract types get a rule that selects among classes; concrete types get their prefix
		/// parsing rules.
		/// </summary>
		public ReductionRuleCollection GetRules(Type classtype)
		{
			if (classtype.IsAbstract)
			{
				return this.GetSelectionRules(classtype);
			}
			else
			{
				return this.GetParsingRules(classtype);
			}
		}

		/// <summary>
		/// Throws for abstract types; GetProductions throws for types that were never loaded.
		/// </summary>
		public ReductionRuleCollection GetParsingRules(Type classtype)
		{
			if (classtype.IsAbstract)
			{
				throw new ArgumentException("E3137-01: unable to derive parsing rules for abstract class ["
					+ classtype.Name + "].");
			}

			ClassProductions cp = GetProductions(classtype);

			Trace("@GetParsingRules(" + cp.ClassType.Name + ")"
				+ " => " + cp.PrefixRules);

			return cp.PrefixRules;
		}

		/// <summary>
		/// The SelectClassRule is created under the lock on the first call and reused on later
		/// calls for the same type.
		/// </summary>
		public ReductionRuleCollection GetSelectionRules(Type classtype)
		{
			ClassProductions cp = this.GetProductions(classtype);

			lock (_lockobj)
			{
				if (cp.SelectionRules == null)
				{
					cp.SelectionRules = new SelectClassRule(this, classtype);
				}
			}

			return cp.SelectionRules;
		}

		/// <summary>
		/// Builds a new selection rule over an explicit set of types on every call; nothing is
		/// cached.
		/// </summary>
		public ReductionRuleCollection GetSelectionRules(TypeCollection types)
			=> new SelectClassRule(this, types);

		public ReductionRuleCollection GetSuffixRules(Type classtype)
		{
			ClassProductions cp;
			ReductionRuleCollection result;

			lock (_lockobj)
			{
				cp = GetProductions(classtype);
				result = cp.SuffixRules;
			}

			Trace("@GetSuffixRules("
				+ cp?.ClassType?.Name + ")"
				+ " => " + result);

			return result;
		}

		/// <summary>
		/// Walks the queue breadth first. With expandclasses, each newly seen type enqueues every
		/// loadable type in its own assembly that PartialTypeResolver reports as assignable to it.
		/// The hash set keeps the walk finite, and the list keeps types in first-seen order.
		/// </summary>
		private List<Type> ExpandTypes(Queue<Type> queue, bool expandclasses)
		{
			Type type;
			var list = new List<Type>();
			IEnumerable<Type> types;
			var hashset = new HashSet<Type>();

			while (queue.Any())
			{
				type = queue.Dequeue();

				if (hashset.Add(type))
				{
					list.Add(type);

					if (expandclasses)
					{
						Trace("expanding type [" + type.FullName + "] ...");

						types = PartialTypeResolver.GetLoadableTypes(type.Assembly).Where(t => PartialTypeResolver.IsAssignableFromLoadable(type, t));

						foreach (Type t in types)
						{
							queue.Enqueue(t);
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Throws ClassSyntaxNotFoundException for any type without an entry in _classes.
		/// </summary>
		private ClassProductions GetProductions(Type type)
		{
			ClassProductions result;

			lock (_lockobj)
			{
				if (!_classes.TryGetValue(type, out result))
				{
					throw new ClassSyntaxNotFoundException("E2549-07: SPF productions for class ["
						+ type.Name + "] were not found; did you load the type?"
						+ " Does the type have a [SyntaxSpecification] attribute?");
				}
			}

			return result;
		}

		/// <summary>
		/// Returns true when the type already has an entry with no retry pending, or when this
		/// attempt succeeds. Returns false when the attempt throws, after cp.PrefixParsingFailed
		/// has recorded the exception.
		/// </summary>
		private bool LoadType(Type type)
		{
			bool result;
			ClassProductions cp;

			// 1. Classify: Class without retry OR
			// 2. Classify: Class with retry pending

			if (!_classes.TryGetValue(type, out cp) || cp.RetryNeeded)
			{
				// 3. If not previously present

				if (cp == null)
				{
					// Registered before the load attempt, so a failure leaves the entry in place
					// for the next pass.
					cp = new ClassProductions(this, type);

					_classes[type] = cp;
					_supportedtypes.Add(type);
				}

				try
				{
					// 4. Load prefix rules
					if (!type.IsAbstract)
					{
						// Abstract types get no prefix rules here.
						if (this.LoadEarly || this.ShouldLoadEarlySpecification(cp.ClassType))
						{
							// The value is discarded. The read exists so that any exception thrown
							// while getting the rules happens now and is handled by the catch
							// below.
							var temp = cp.PrefixRules;
						}
					}

					if (cp.RetryCount > 0)
					{
						// Success after retries is logged at debug level only when ShowRetries is
						// off and there was at most one retry; otherwise it is logged as a
						// warning.
						Log.CreateDebug()
							.WithSeverity(!this.ShowRetries && cp.RetryCount <= 1 ? LogSeverity.Debug : LogSeverity.Warning)
							.WithHeader("W2172-20: {0}", "production [" + type.Name
								+ "] succeeded after "
								+ cp.RetryCount + " retries.")
							.Submit();
					}

					result = true;
				}
				catch (Exception ex)
				{
					// A false result from PrefixParsingFailed is logged as a permanent failure and
					// a true result as one to retry; in both cases LoadType returns false.
					if (!cp.PrefixParsingFailed(ex))
					{
						Log.CreateError()
							.WithHeader("E2172-17: {0}", "production [" + type.Name + "] failed permanently:\n"
								+ ex.ToSummaryString())
							.WithExceptionData(ex)
							.Submit();
					}
					else
					{
						Log.CreateDebug()
							.WithSeverity(this.ShowRetries ? LogSeverity.Warning : LogSeverity.Debug)
							.WithHeader("E2172-16: production [" + type.Name + "] failed"
								+ " and will be retried [" + ex.GetType().Name + "]:")
							.WithExceptionData(ex)
							.Submit();
					}

					result = false;
				}
			}
			else
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Returns false when the type has no SyntaxParsingOptionsAttribute.
		/// </summary>
		private bool ShouldLoadEarlySpecification(Type classtype)
		{
			bool result;
			var attribute = classtype.GetCustomAttribute<SyntaxParsingOptionsAttribute>();

			if (attribute != null)
			{
				result = attribute.LoadEarly;
			}
			else
			{
				result = false;
			}

			return result;
		}

		private bool TryGetSyntaxSpecification(Type classtype, out SyntaxSpecificationAttribute spec)
		{
			spec = classtype.GetCustomAttribute<SyntaxSpecificationAttribute>();

			if (spec == null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Returns null for types without SyntaxSpecificationAttribute. Otherwise a new parser is
		/// bound to the class, and names it cannot find among its own definitions go to
		/// OnResolveSyntax.
		/// </summary>
		private Production LoadSyntaxSpecification(Type classtype)
		{
			Production result = null;
			SyntaxDefinitionParser parser;
			SyntaxSpecificationAttribute spec;

			if (TryGetSyntaxSpecification(classtype, out spec))
			{
				parser = new SyntaxDefinitionParser();
				parser.ClassType = classtype;
				parser.ResolveSyntax += new SyntaxEventHandler(OnResolveSyntax);

				try
				{
					result = parser.Parse(spec.Text);
				}
				catch (Exceptions.SyntaxDefinitionSyntaxException ex)
				{
					// Only syntax errors are wrapped with the class type; other exceptions
					// propagate unchanged.
					throw new ClassSyntaxSpecificationException(classtype, ex);
				}
				finally
				{
					// Removing a new delegate instance works because delegate equality compares
					// target and method.
					parser.ResolveSyntax -= new SyntaxEventHandler(OnResolveSyntax);
				}
			}

			return result;
		}

		/// <summary>
		/// Collects suffixes, from every loaded production, whose definition class is assignable
		/// from classtype, then keeps those whose left type is also assignable from it. One
		/// extension is used as is, and several are joined as an alternative; the result is wrapped
		/// in Conditional and then OuterProduction. Returns null when nothing matches, and the
		/// result depends on which types are loaded at the time of the call.
		/// </summary>
		private Production CreateSuffixProduction(Type classtype)
		{
			Trace("class [" + classtype.Name + "] load suffix rules for ...");

			var suffixpaths = new List<SuffixPath>();

			foreach (ClassProductions classdefinition in this._classes.Values)
			{
				if (classdefinition.Production != null)
				{
					foreach (ISuffixInfo si in classdefinition.Production.GetSuffixes())
					{
						Type siclasstype = si.Definition.ClassType;

						if (null != siclasstype && siclasstype.IsAssignableFrom(classtype))
						{
							Trace("class [" + classtype.Name + "] found suffix: " + si.Definition?.ToString());

							suffixpaths.Add(new SuffixPath(classdefinition.ClassType, si));
						}
					}
				}
			}

			var defs = suffixpaths.Where(e => e.Left != null);

			defs = defs.Where(e => e.Left.IsAssignableFrom(classtype));

			var exts = new List<Extension>();
			Production result;

			if (!defs.Any())
			{
				result = null;
			}
			else
			{
				var sb = new StringBuilder();

				foreach (SuffixPath sp in defs)
				{
					sb.AppendFormat("  {0,-20} = {1,-20} {2}", sp.DefinedBy.Name, sp.Left.Name,
						sp.Right == null ? "(converter)" : sp.Right.ToString());
					sb.AppendLine();

					exts.Add(new Extension(sp.DefinedBy, sp.Suffix.Left, sp.Right));
				}

				if (!exts.Any())
				{
					throw new ProductionCacheException("no extensions found.");
				}

				Production production;

				if (exts.Count == 1)
				{
					production = exts.First();
				}
				else
				{
					production = Alternative.FromExtensions(exts);
				}

				production = new Conditional(production);
				production = new OuterProduction(production);

				result = production;
			}

			return result;
		}

		/// <summary>
		/// Resolves a name against the types in _supportedtypes and answers with an external
		/// definition wrapping the type found.
		/// </summary>
		private void OnResolveSyntax(object sender, SyntaxEventArgs e)
		{
			Type t = PartialTypeResolver.Resolve(e.NameToResolve, _supportedtypes);
			e.Result = new Syntax.Definitions.ExternalDefinition(t);
		}

		/// <summary>
		/// Returns null unless the entry is initial or awaits a retry. A cached table is used when
		/// one exists; otherwise the specification is parsed, recorded in cp, and turned into a
		/// table if it has prefixes. The result is null when there is no specification or when it
		/// has no prefixes.
		/// </summary>
		internal ReductionRuleCollection LoadPrefixRules(ClassProductions cp)
		{
			Production production;
			Abstract.ITable table = null;
			TableGenerator generator;
			Type classtype = cp.ClassType;
			ReductionRuleCollection result = null;

			System.Diagnostics.Contracts.Contract.Assert(null != classtype);

			Trace("production cache loading prefix rules [" + classtype.Name + "] ...");

			if (!cp.IsInitial && !cp.RetryNeeded)
			{
			}
			else if (!this.TryGetTransitionTable(classtype, false, out table))
			{
				production = this.LoadSyntaxSpecification(classtype);

				if (production == null)
				{
					// Marks the class as having no syntax; the result stays null.
					cp.SetSyntaxNotPresent();
				}
				else
				{
					Trace("load [" + classtype.Name + "] production "
						+ production + " ...");

					cp.PrefixParsingSucceeded(production);

					if (!production.SearchPrefixes().Any())
					{
						Trace("class [" + classtype.Name + "]"
						 +" has no primary productions.");
					}
					else
					{
						generator = new TableGenerator();
						table = generator.Generate(production);
						// May return the deserialized copy instead of the generated table.
						table = this.RegisterTransitionTable(classtype, false, table);
					}
				}
			}
			else
			{
				Trace("U3349-19: using cache for [" + classtype.Name + "].");
			}

			if (table != null)
			{
				result = new PrefixParsingClassRules(cp.ClassType, new TableRuleCollection(table));
			}

			return result;
		}

		/// <summary>
		/// Works only on the first call for an entry: AreSuffixRulesLoaded is set afterwards, even
		/// when there are no suffix productions, so later calls return null. If an exception is
		/// thrown before the flag is set, the next call tries again.
		/// </summary>
		internal ReductionRuleCollection LoadSuffixRules(ClassProductions cp)
		{
			Type classtype;
			Abstract.ITable table;
			ReductionRuleCollection result = null;

			if (!cp.AreSuffixRulesLoaded)
			{
				classtype = cp.ClassType;

				if (!this.TryGetTransitionTable(classtype, true, out table))
				{
					Production production = this.CreateSuffixProduction(classtype);

					if (production != null)
					{
						var generator = new TableGenerator();
						table = generator.Generate(production);
						table = this.RegisterTransitionTable(classtype, true, table);
					}
					else
					{
						Trace("class [" + classtype.Name + "]"
							+ " has no suffix productions.");
					}
				}

				if (table != null)
				{
					result = new SuffixParsingClassRules(classtype, new TableRuleCollection(table));
					Trace("class [" + classtype.Name + "] suffix rules loaded.");
				}

				cp.AreSuffixRulesLoaded = true;
			}

			return result;
		}

		private bool TryGetTransitionTable(Type type, bool suffixes, out Abstract.ITable table)
		{
			var cache = suffixes ? this._suffixtables : this._prefixtables;

			return cache.TryGetTable(type, out table);
		}

		/// <summary>
		/// With caching off, the table is returned unchanged and nothing is stored. With caching
		/// on, the table is serialized and deserialized, and the copy is both cached and returned.
		/// A serialization error is logged as a warning, and the original table is returned without
		/// being cached.
		/// </summary>
		private Abstract.ITable RegisterTransitionTable(Type type, bool suffixes, Abstract.ITable table)
		{
			var cache = suffixes ? this._suffixtables : this._prefixtables;

			if (this.EnableTableCache)
			{
				try
				{
					// The point of a serialize-deserialize operation is to ensure the
					// serializer doesn't need Syntax and Prefix values except
					// those in the transition table.

					var serializer = new TransitionTableSerializer();
					var value = serializer.Serialize(type, table);
					var other = new TransitionTableSerializer().Deserialize(value);

					cache.Add(type, other);
					table = other;
				}
				catch (Exception ex)
				{
					Log.Warning("W3347-04: PC table serialization error [{0}]:\n{1}",
						ex.GetType().Name, ex.ToSummaryString());
				}
			}

			return table;
		}
	}
}
