namespace BRIVOTEC.MIF.Abstract
{
    /// <summary>
    /// Answers management information queries for one network component (adapter, node,
    /// consensus node, service catalog).
    /// </summary>
    public interface IMIComponentAccessor : global::MIF.IMISource
    {
    }
}
