namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Resolves namespace names and anchors.
    /// </summary>
    public interface INamespaceResolver
    {
        INamespaceHandle ResolveNamespace(IExecutionContext ec, object argument, bool defaulttoroot);
    }
}
