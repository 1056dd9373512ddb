using System.Collections.Generic;
using System.IO;
using System.Linq;

using DORLERIA.Streams.Caching;

using DRATAVEL.Data;

namespace DRATAVEL.Network
{
    /// <summary>
    /// Checks the contents the database lists against the streams their containers hold.
    /// </summary>
    internal class CUBE4729ContentTracker
    {
        private readonly Dictionary<string, LocalStreamRepository> _repositories = new Dictionary<string, LocalStreamRepository>();

        public List<ContentContainerStatus> Containers { get; } = new List<ContentContainerStatus>();

        public ContentSummary Summary { get; } = new ContentSummary();

        /// <summary>
        /// A container whose directory is missing throws DirectoryNotFoundException.
        /// </summary>
        public void AddContainer(ContentContainerStatus container)
        {
            if (!Directory.Exists(container.ContainerURI))
            {
                throw new DirectoryNotFoundException("E4729-17: CUBE content container " + container.ContainerURI + " not found.");
            }

            _repositories[container.ContainerURI] = new LocalStreamRepository(container.ContainerURI);
            Containers.Add(container);
        }

        /// <summary>
        /// Counts each content, and as missing when no known container holds its stream.
        /// </summary>
        public void AddContents(ContentStatusCollection contents)
        {
            foreach (var content in contents.Contents)
            {
                Summary.NumberOfStreams++;

                var holders = (content.ContainerURI != null && _repositories.TryGetValue(content.ContainerURI, out var repository))
                    ? new[] { repository }
                    : _repositories.Values.ToArray();

                if (!holders.Any(r => r.Head(content.ContentKey)))
                {
                    Summary.NumberOfMissingStreams++;
                }
            }
        }

        public class ContentSummary
        {
            public int NumberOfStreams;

            public int NumberOfMissingStreams;
        }
    }
}
