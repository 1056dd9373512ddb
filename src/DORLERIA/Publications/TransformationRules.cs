/*
 * Holds configured transformation rules and turns them into content transformations for a file.
 * Rules are added through AddRule or Items. On the first GetContentTransformations call they are
 * compiled once into wildcard patterns paired with a transformation type. Later lookups match a
 * file's last path segment against those patterns and create fresh transformation instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Common;

namespace DORLERIA.Publications
{
    public class TransformationRule
    {
        public string ApplyTo;
        public string Kind; 
        public int Priority;
    }

    public class TransformationRules
    {
        private readonly List<TransformationRule> _items;
        private readonly System.Lazy<WildcardRule[]> _contentrules;

        public TransformationRules()
        {
            this._items = new List<TransformationRule>();
            // Lazy caches the compiled array, so rules added after the first lookup are never
            // matched.
            this._contentrules = new System.Lazy<WildcardRule[]>(ValidateContentRules);
        }

        public List<TransformationRule> Items => this._items;

        protected IEnumerable<WildcardRule> ContentRules => this._contentrules.Value;

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        private WildcardRule[] ValidateContentRules()
        {
            return _items.SelectMany(ValidateContentRule).ToArray();
        }

        private IEnumerable<WildcardRule> ValidateContentRule(TransformationRule rule)
        {
            // Only the TextReplacements kind maps to a type. Any other kind is dropped with a
            // warning when the rules are compiled, so it matches nothing afterwards.
            switch (rule.Kind)
            {
                case "TextReplacements":
                    yield return new WildcardRule(typeof(Transformations.TextReplacements), rule.ApplyTo);
                    break;

                default:
                    Warning(true, "M4425-01: transformation kind " + rule.Kind.Quote() + " was not supported.");
                    break;
            }
        }

        public void AddRule(string kind, string applyto)
        {
            this._items.Add(new TransformationRule
            {
                Kind = kind,
                ApplyTo = applyto
            });
        }

        public IEnumerable<IContentTransformation> GetContentTransformations(string[] relativepath)
        {
            // Only the last segment is matched, e.g. ["docs","a.txt"] tests a.txt, so relativepath
            // must be non-empty. The query is deferred, so each enumeration creates new instances.
            var result = this.ContentRules
                .Where(r => r.Pattern.IsMatch(relativepath.Last()))
                .Select(r => Activator.CreateInstance(r.TransformationType))
                .OfType<IContentTransformation>();

            return result;
        }

        protected class WildcardRule
        {
            public WildcardRule(Type type, string applyto)
            {
                this.TransformationType = type;
                // The pattern is built from the applyto list as a single regex.
                this.Pattern = WildcardFactory.BuildWildcardsFromList(applyto);
            }

            public Regex Pattern { get; }
            public Type TransformationType { get; }
        }
    }
}
