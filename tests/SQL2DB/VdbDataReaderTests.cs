using System.Collections.Generic;
using System.Data;
using System.Linq;

using SQL2DB.Client;
using SQL2DB.Factory;
using SQL2DB.Interfaces;
using SQL2DB.LogicalSchema;
using SQL2DB.PhysicalSchema;
using SQL2DB.Records;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class VdbDataReaderTests
	{
		[Fact]
		public void SchemaIsGivenBeforeReadingAndTheLoadedReaderIsClosed()
		{
			var set = new RecordSet(new Layout(DataTypeIdentifier.INT, DataTypeIdentifier.VARCHAR));
			set.AddRecord(new object[] { 1, "one" });
			set.AddRecord(new object[] { 2, "two" });
			var reader = new VdbDataReader(new Result(set));

			Assert.Equal(2, reader.GetSchemaTable().Rows.Count);
			var table = new DataTable();
			table.Load(reader);

			Assert.Equal(new object[] { 2, "two" }, table.Rows[1].ItemArray);
			Assert.True(reader.IsClosed);
			Assert.Equal(-1, reader.RecordsAffected);
		}

		private class Layout : ClientRecordLayout
		{
			private readonly IRecordField[] _fields;
			public Layout(params DataTypeIdentifier[] types) { _fields = types.Select((t, i) => (IRecordField)new TableRecordField(i, DataTypeFactory.Create(t))).ToArray(); }
			protected override IRecordField[] ValidateFields() => _fields;
		}

		private class Result : IDataEngineResult
		{
			public Result(params RecordSet[] sets) { RecordSets = sets; }
			public IEnumerable<RecordSet> RecordSets { get; }
		}
	}
}
