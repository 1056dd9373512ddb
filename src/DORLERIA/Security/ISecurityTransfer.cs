/*
 * Moves security contexts in and out asynchronously: Export turns a context into bytes under
 * export parameters, and Import returns a context from import parameters.
 */
using DORLERIA.Security.Data;
using Security.Context;
using System.Threading.Tasks;

namespace DORLERIA.Security
{
    public interface ISecurityTransfer
    {
        Task<byte[]>          Export(ISecurityContext context, SecurityExportParameters parameters);

        Task<ISecurityContext> Import(SecurityImportParameters parameters);
    }
}
