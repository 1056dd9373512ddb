using System.Threading.Tasks;


using DRATAVEL.Data;

namespace DRATAVEL.Extensions
{
    public static class CUBEClientExtensions
    {       
        /// <summary>
        /// Delete an entire content and all its attachments.
        /// </summary>
        /// <param name="client">CUBE host interface client.</param>
        /// <param name="contentkey">Key of the content.</param>
        public static async Task<RetentionResponse> Delete(this ICUBE4365Client client, byte[] contentkey)
        {
            var request = new RetentionRequest();
            request.Action = RetentionAction.Delete;
            request.WithAffected(contentkey);
            var response = await client.Retain(request);
            return response;
            
        }
    }
}
