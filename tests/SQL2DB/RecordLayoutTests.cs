using System.Linq;

using SQL2DB.DataTypes;
using SQL2DB.DataTypes.Abstract;
using SQL2DB.Factory;
using SQL2DB.Language;
using SQL2DB.PhysicalSchema;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class RecordLayoutTests
	{
		[Fact]
		public void WrittenLayoutReadsBackWithTypesLengthsAndNames()
		{
			var values = new Bucket[] { new Value(DataTypeIdentifier.INT, "ID"), new Value(DataTypeIdentifier.VARCHAR, null) };

			var fields = new RecordLayoutReader().Deserialize(new RecordLayoutWriter().Serialize(values)).ToList();

			Assert.Equal(2, fields.Count);
			Assert.Equal("ID", fields[0].Name);
			Assert.IsType<IntDataType>(fields[0].DataType);
			Assert.Equal(4, fields[0].Length);
			Assert.Equal("#1", fields[1].Name);
			Assert.Equal(8000, Assert.IsType<VarcharDataType>(fields[1].DataType).MaximumLength);
		}

		private class Value : Bucket, INamedValue
		{
			private readonly DataTypeIdentifier _type;
			public Value(DataTypeIdentifier type, string name) { _type = type; Name = name; }
			public string Name { get; }
			public override DataType BucketDataType => DataTypeFactory.Create(_type);
		}
	}
}
