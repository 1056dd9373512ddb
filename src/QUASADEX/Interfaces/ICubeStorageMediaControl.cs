using System.Collections.Generic;

using QUASADEX.Commands;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Additionally implementable control contract for a <see cref="ICubeStorage"/>
    /// </summary>
    public interface ICubeStorageMediaControl
    {
        #region Members

        IEnumerable<IMediaContainer>
        MediaContainers { get; }

        /// <summary>
        /// Adds media described by the specifier within the context.
        /// </summary>
        void AddMedia(IExecutionContext ec, object specifier);

        #endregion
    }
}
