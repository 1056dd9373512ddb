namespace DORLERIA.Interfaces;

/// <summary>
/// The author of a change set, written under its name.
/// </summary>
public interface IChangeSetAuthor
{
    string Name { get; }
}
