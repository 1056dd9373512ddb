using System.Collections.Generic;
using System.Linq;

using SQL2DB.Language;
using SQL2DB.Language.DQL;
using SQL2DB.Language.Relations;
using SQL2DB.LogicalSchema;
using SQL2DB.LogicalSchema.Operators;
using SQL2DB.QueryPlanning;
using SQL2DB.QueryPlanning.Plans;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class IndexSelectorTests
	{
		[Fact]
		public void JoinIsPlannedAsRangeScanThenKeyLookup()
		{
			// SELECT * FROM A a JOIN B b ON a.BID = b.ID WHERE a.X > 3
			var a = new Alias("a", new Table(new Index("PK_A", "ID"), new Index("IX_X", "X")));
			var b = new Alias("b", new Table(new Index("PK_B", "ID")));
			var join = new BinaryRelation(a.Column("BID"), b.Column("ID"), new CompareEqualOperator());
			var range = new BinaryRelation(a.Column("X"), new Literal(3), new CompareGreaterOperator());

			var plan = (NestedIteration)new IndexSelector4197().WithTables(new[] { a, b }).WithCondition(join).WithCondition(range).Plan;

			var entries = plan.Entries.ToList();
			Assert.IsType<IndexRangeScan>(entries[0]);
			Assert.Same(a, entries[0].Table);
			Assert.Equal("IX_X", entries[0].Pivot.Index.Name);
			Assert.Equal(CursorDirection.Forward, entries[0].Pivot.Direction);
			Assert.Same(range, Assert.Single(entries[0].ApplicableConditions.Relations));
			Assert.IsType<IndexKeyLookup>(entries[1]);
			Assert.Same(b, entries[1].Table);
			Assert.Equal("PK_B", entries[1].Pivot.Index.Name);
			Assert.Null(entries[1].ApplicableConditions);
			Assert.Empty(plan.RemainingConditions.Relations);
		}

		[Fact]
		public void OrderingTheIndexDeliversNeedsNoSort()
		{
			// SELECT * FROM A a WHERE a.X > 3 ORDER BY a.X ASC, and then DESC
			Plan PlanOrderedBy(SortOrder order)
			{
				var a = new Alias("a", new Table(new Index("PK_A", "ID"), new Index("IX_X", "X")));
				var range = new BinaryRelation(a.Column("X"), new Literal(3), new CompareGreaterOperator());
				var ordering = new OrderingExpression(new[] { new OrderingValue(a.Column("X"), order) });
				return new IndexSelector4197().WithTables(new[] { a }).WithCondition(range).WithOrdering(ordering).Plan;
			}

			Assert.IsType<NestedIteration>(PlanOrderedBy(SortOrder.Ascending));
			Assert.IsType<NestedIteration>(Assert.IsType<Sorting>(PlanOrderedBy(SortOrder.Descending)).PreviousStep);
		}

		[Fact]
		public void OrderingTheIndexCannotDeliverIsSorted()
		{
			// SELECT * FROM A a ORDER BY a.X + 1
			var a = new Alias("a", new Table(new Index("PK_A", "ID"), new Index("IX_X", "X")));
			var computed = new OrderingExpression(new[] { new OrderingValue(new Sum(a.Column("X"), new Literal(1)), SortOrder.Ascending) });
			Assert.IsType<Sorting>(new IndexSelector4197().WithTables(new[] { a }).WithOrdering(computed).Plan);

			// SELECT * FROM A a JOIN B b ON a.BID = b.ID WHERE a.X > 3 ORDER BY b.ID
			a = new Alias("a", new Table(new Index("PK_A", "ID"), new Index("IX_X", "X")));
			var b = new Alias("b", new Table(new Index("PK_B", "ID")));
			var join = new BinaryRelation(a.Column("BID"), b.Column("ID"), new CompareEqualOperator());
			var range = new BinaryRelation(a.Column("X"), new Literal(3), new CompareGreaterOperator());
			var inner = new OrderingExpression(new[] { new OrderingValue(b.Column("ID"), SortOrder.Ascending) });
			var plan = new IndexSelector4197().WithTables(new[] { a, b }).WithCondition(join).WithCondition(range).WithOrdering(inner).Plan;
			Assert.Same(a, Assert.IsType<NestedIteration>(Assert.IsType<Sorting>(plan).PreviousStep).Entries.First().Table);
		}

		private class Sum : Bucket
		{
			private readonly Bucket _lhs, _rhs;
			public Sum(Bucket lhs, Bucket rhs) { _lhs = lhs; _rhs = rhs; }
			public override string ToString() => _lhs + " + " + _rhs;
		}

		private class Literal : Bucket
		{
			private readonly object _value;
			public Literal(object value) { _value = value; }
			public override bool IsConstant => true;
			public override string ToString() => _value.ToString();
		}

		private class Column : Bucket, IQueryColumn, IColumnName
		{
			public Column(ITableAlias alias, string name) { Alias = alias; Name = name; }
			public string Name { get; }
			public ITableAlias Alias { get; }
			public Bucket StaticConstant => null;
			public SortOrder Order => SortOrder.Ascending;
			public override bool IsConstant => ((Alias)Alias).IsSelected;
			public override string ToString() => Alias.Name + "." + Name;
		}

		private class Index : IConstraint
		{
			public Index(string name, params string[] columns) { Name = name; Columns = columns.Select(c => (IColumnName)new Column(null, c)).ToList(); }
			public string Name { get; }
			public IReadOnlyList<IColumnName> Columns { get; }
		}

		private class Table : ITableDefinition
		{
			public Table(params IConstraint[] indexes) { Indexes = indexes; }
			public IEnumerable<IConstraint> Indexes { get; }
			public IConstraint PrimaryKey => Indexes.First();
		}

		private class Alias : ITableAlias
		{
			private readonly IQueryTable _querytable;
			public Alias(string name, ITableDefinition table) { Name = name; Table = table; _querytable = new QueryTable(this); }
			public Column Column(string name) => new Column(this, name);
			public bool IsSelected { get; private set; }
			public string Name { get; }
			public ITableDefinition Table { get; }
			public JoinType JoinType => JoinType.Inner;
			public object Origin => null;
			public string Action => "SELECT";
			public bool IsKeyUpdate => false;
			public bool RequireSpooler => false;
			public double EstimatedRowCount => 100;
			public bool CanSelect => !IsSelected;
			public IQueryTable GetQueryTable() => _querytable;
			public void SetSelected() { IsSelected = true; }
		}
	}
}
