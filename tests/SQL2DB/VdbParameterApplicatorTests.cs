using System.Collections.Generic;
using System.Linq;

using SQL2DB.Client;
using SQL2DB.Factory;
using SQL2DB.Interfaces;
using SQL2DB.LogicalSchema;
using SQL2DB.Op.Load;
using SQL2DB.PhysicalSchema;

using Xunit;

namespace DRATAVELHostProgram.Tests.SQL2DB
{
	public class VdbParameterApplicatorTests
	{
		[Fact]
		public void ParameterNotSuppliedLoadsItsDeclaredDefault()
		{
			// PROCEDURE P(@A INT, @B INT = 5), called with @A = 1 only
			var procedure = new Procedure(new Parameter("@A", null), new Parameter("@B", 5));
			var arguments = new VdbParameterCollection();
			arguments.Add(new VdbParameter("@A") { Value = 1 });

			var instructions = VdbParameterApplicator.Apply(procedure, arguments).ToList();

			Assert.Equal(1, Assert.IsType<LoadConstant>(instructions[0]).Value);
			Assert.Equal(5, Assert.IsType<LoadConstant>(instructions[1]).Value);
		}

		private class Parameter : IParameter
		{
			public Parameter(string name, object defaultvalue) { Name = name; DefaultValue = defaultvalue; }
			public string Name { get; }
			public IDataType DataType => DataTypeFactory.Create(DataTypeIdentifier.INT);
			public object DefaultValue { get; }
		}

		private class Procedure : IDataEngineCodelet
		{
			public Procedure(params IParameter[] parameters) { Parameters = parameters; }
			public string Listing => "";
			public IEnumerable<IParameter> Parameters { get; }
		}
	}
}
