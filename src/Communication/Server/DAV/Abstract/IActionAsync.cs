/*
 * Internal contract for actions started asynchronously, returning a task of int.
 */
using System.Threading.Tasks;

namespace Communication.Server.DAV.Abstract
{
    internal interface IActionAsync
    {
        Task<int> BeginExecute();
    }
}
