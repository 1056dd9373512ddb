namespace SQL2DB.Language;

/// <summary>
/// The state a statement is compiled in, handed to its parts as they allocate their variables.
/// </summary>
public class StatementContext
{
}
