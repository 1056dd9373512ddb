using System.Threading.Tasks;

namespace BRIVOTEC.MIF.Abstract
{
    /// <summary>
    /// Answers management information queries for one network component (adapter, node,
    /// consensus node, service catalog).
    /// </summary>
    public interface IMIComponentAccessor
    {
        Task<global::MIF.MIResult> Query(global::MIF.MIQuery query);
    }
}
