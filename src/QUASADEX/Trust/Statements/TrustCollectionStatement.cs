/*
 * Groups several trust statements into one and flattens nested collections when combining or
 * listing elements. The static Combine picks the smallest shape that fits: an empty statement, a
 * single statement or a collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines a trust statement that is comprised of one or more elements. Collections are usually very
    /// rare generally.
    /// </summary>
    public class TrustCollectionStatement : TrustStatement
    {
        private readonly List<TrustStatement> _statements;

        /// <summary>
        /// Returns the underlying list of statements.
        /// </summary>
        public List<TrustStatement> Statements
        {
            get
            {
                return this._statements;
            }
        }

        public override bool IsEvidenceRequired
        {
            get { return false; }
        }

        public override IEnumerable<TrustStatement> GetElements()
        {
            // Each member expands to its own elements, so a collection nested inside another
            // appears as its leaf statements.
            return this.Statements.SelectMany(s => s.GetElements());
        }

        public TrustCollectionStatement(IEnumerable<TrustStatement> list)
            : base(null)
        {
            this._statements = list.ToList();
        }

        public TrustCollectionStatement(params TrustStatement[] list)
            : base(null)
        {
            this._statements = list.ToList();
        }

        public override TrustStatement Combine(TrustStatement other)
        {
            // Changes this collection in place and returns it, so every holder of this instance
            // sees the added elements.
            this._statements.AddRange(other.GetElements());

            return this;
        }

        public static TrustStatement Combine(IEnumerable<TrustStatement> list)
        {
            // Count and the later reads enumerate the sequence again. For example, three
            // statements give a collection, one gives that statement itself, and none gives an
            // empty statement.
            var count = list.Count();

            if (count == 0)
            {
                return new EmptyTrustStatement();
            }
            else if (count == 1)
            {
                return list.First();
            }
            else
            {
                return new TrustCollectionStatement(list);
            }
        }

        protected override void OnJournalWrite(Interfaces.IJournalWriter writer)
        {
            base.OnJournalWrite(writer);

            foreach (var s in this.Statements)
                s.WriteTo(writer);
        }
    }
}
