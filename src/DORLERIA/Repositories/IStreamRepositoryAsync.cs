namespace DORLERIA.Repositories {
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using DORLERIA.Repositories;

    public interface IStreamRepositoryAsync {
        /// <summary>
        /// Put returns the key as bytes; that byte form is what Get takes.
        /// </summary>
        Task<byte[]> Put(Stream source, object parameters = null);

        Task<Stream> Get(byte[] streamkey, object parameters = null);

        /// <summary>
        /// Go ask the repository if it has any of the streams with the given keys.
        /// </summary>
        Task<IEnumerable<byte[]>> Head(IEnumerable<byte[]> streamkeys);
    }
}
