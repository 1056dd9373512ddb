using System;
using System.IO;
using System.Threading.Tasks;

using Common;
using Serialization.BER;
using Security.Context;

using DORLERIA.Repositories;
using DORLERIA.Security.Data;

namespace DORLERIA.Security
{
    /// <summary>
    /// Moves a credential from one installation to another through a CUBE repository. Establish
    /// exports the credential as password-protected PKCS#12, stores it as a stream in the
    /// repository and returns the stream key in base32 as the transfer code. Acquire reads the
    /// stream back under that code and imports it with the same password.
    /// </summary>
    public class P4585CubePfxTransfer
    {
        /// <summary>
        /// The protection service that exports and imports the PKCS#12 content.
        /// </summary>
        public ISecurityTransfer Provider { get; set; }

        /// <summary>
        /// The credential to export; it also authorizes the stream upload. An import reads the
        /// stream with it, anonymously without one.
        /// </summary>
        public ISecurityContext Security { get; set; }

        public IRepositoryLocator Repository { get; set; }

        /// <summary>
        /// Protects the PKCS#12 content; null is taken as the empty password.
        /// </summary>
        public string Password { get; set; }

        public async Task<SecurityTransferToken> Establish()
        {
            var content = await Provider.Export(Security, new SecurityExportParameters
            {
                UserName = Security?.UserName,
                Password = Password ?? string.Empty
            });

            Repository.GetRepositoryService<IStreamRepositoryAsync>(out var streams, Security);

            byte[] streamkey;
            using (var source = new MemoryStream(content))
            {
                streamkey = await streams.Put(source);
            }

            return new SecurityTransferToken { TransferCode = streamkey.ToBase32() };
        }

        public async Task<ISecurityContext> Acquire(SecurityTransferToken token)
        {
            var streamkey = Base32Encoding.GetBytes(token.TransferCode.Trim());

            Repository.GetRepositoryService<IStreamRepositoryAsync>(out var streams, Security);

            byte[] content;
            using (var source = await streams.Get(streamkey))
            {
                content = source.ReadAllBytes();
            }

            return await Provider.Import(new SecurityImportParameters
            {
                Content = content,
                Password = Password ?? string.Empty
            });
        }
    }
}
