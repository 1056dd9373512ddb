namespace SQL2DB.Language;

/// <summary>
/// A value with a name, for example a select list entry with AS.
/// </summary>
public interface INamedValue
{
	string Name { get; }
}
