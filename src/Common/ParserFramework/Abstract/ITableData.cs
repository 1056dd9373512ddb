/*
 * Extends the table contract with direct access to every parsing state, held as an array.
 */
namespace Common.ParserFramework.Abstract {
	interface ITableData : ITable {
		IParsingState[] ParsingStates { get; }
	}
}
