using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Common.ParserFramework
{
	/// <summary>
	/// Shift-reduce stack. Items are addressed from the bottom with indexes 0, 1, ... and from the
	/// top with -1, -2, ...; Reduce applies the rules of Top for a lookahead until none applies or
	/// a rule ends the reduction.
	/// </summary>
	public class ReductionStack : IEnumerable<object>
	{
		private readonly List<object> _items = new List<object>();
		private bool _endreduce;
		private bool _reduced;

		public ReductionStack(ReductionRuleCollection rules)
		{
			Top = rules;
		}

		/// <summary>
		/// The rules this stack reduces with.
		/// </summary>
		public ReductionRuleCollection Top { get; }

		public int Count
		{
			get { return _items.Count; }
		}

		public object this[int index]
		{
			get { return _items[Position(index)]; }
		}

		public virtual void Push(object item)
		{
			_items.Add(item);
		}

		public void Clear()
		{
			_items.Clear();
		}

		/// <summary>
		/// Removes count items from the top.
		/// </summary>
		public void PopRight(int count)
		{
			_items.RemoveRange(_items.Count - count, count);
		}

		/// <summary>
		/// Removes count items from the top and pushes item in their place.
		/// </summary>
		public void Replace(int count, object item)
		{
			PopRight(count);
			Push(item);
		}

		public T Get<T>(int index)
		{
			return (T)_items[Position(index)];
		}

		public bool TryGet<T>(int index, out T value)
		{
			int position = Position(index);

			if (position >= 0 && position < _items.Count && _items[position] is T item)
			{
				value = item;
				return true;
			}

			value = default(T);
			return false;
		}

		public bool Match<T>(int index)
		{
			return TryGet(index, out T _);
		}

		/// <summary>
		/// Items strictly above index after, up to index to from the top (0 is the top end).
		/// </summary>
		public IEnumerable<object> GetRange(int after, int to)
		{
			int start = Position(after) + 1;
			int end = _items.Count + to;
			return _items.Skip(start).Take(end - start).ToList();
		}

		/// <summary>
		/// True when the topmost items match the pattern, the last predicate testing the top item.
		/// </summary>
		public bool MatchRight(params Predicate[] pattern)
		{
			int offset = _items.Count - pattern.Length;

			if (offset < 0)
			{
				return false;
			}

			for (int i = 0; i < pattern.Length; i++)
			{
				if (!pattern[i](_items[offset + i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True when the bottom items match the pattern, the first predicate testing the bottom item.
		/// </summary>
		public bool MatchLeft(params Predicate[] pattern)
		{
			if (_items.Count < pattern.Length)
			{
				return false;
			}

			for (int i = 0; i < pattern.Length; i++)
			{
				if (!pattern[i](_items[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Applies the first rule of Top that accepts the stack and lookahead, then selects again,
		/// until no rule applies or a rule calls EndReduce. Returns whether the lookahead was taken.
		/// </summary>
		public bool Reduce(object lookahead)
		{
			bool applied;

			BeforeReduce(lookahead);
			_endreduce = false;
			_reduced = false;

			do
			{
				applied = false;

				foreach (ReductionRule rule in Top.Select(this, lookahead))
				{
					if (ApplyRule(rule, lookahead))
					{
						applied = true;
						break;
					}
				}
			}
			while (applied && !_endreduce);

			return _reduced;
		}

		/// <summary>
		/// Ends the running Reduce after the current rule; reduced tells whether the lookahead was
		/// taken by the stack.
		/// </summary>
		public void EndReduce(bool reduced = true)
		{
			_endreduce = true;
			_reduced = reduced;
		}

		protected virtual bool ApplyRule(ReductionRule rule, object lookahead)
		{
			return rule.Apply(this, lookahead);
		}

		protected virtual void BeforeReduce(object la)
		{
		}

		public IEnumerator<object> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private int Position(int index)
		{
			return index < 0 ? _items.Count + index : index;
		}
	}
}
