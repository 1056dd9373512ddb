/*
 * Declares five namespace events that all share one handler delegate, which takes the sender and
 * NamespaceEventArgs.
 */
namespace DORLERIA.Namespaces;

public interface INamespaceEvents
{
    event NamespaceEventHandler Inserted;

    event NamespaceEventHandler Completed;

    event NamespaceEventHandler AttributeSet;

    event NamespaceEventHandler AttributeDeleted;

    event NamespaceEventHandler ManifestChanged;
}

public delegate void NamespaceEventHandler(object sender, NamespaceEventArgs e);
