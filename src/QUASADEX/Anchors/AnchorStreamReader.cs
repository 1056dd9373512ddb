/*
 * Checks whether an anchor key has data in a provider and, when it does, buffers that data into
 * memory. Validate returns the status. With FeignIfNotPresent set, a missing or unreadable anchor
 * is feigned on the provider and reported as Feignd.
 */
using System;
using System.IO;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using Common;
using Cube.Interface;

namespace QUASADEX.Anchors
{
    #region class AnchorStreamReader

    /// <summary>
    /// Possible interaction with internal operations that mutate anchor content.
    /// </summary>
    internal class AnchorStreamReader : IAnchorStreamReader
    {
        /// <summary>
        /// Null until a Validate call finds data; a later call that finds nothing does not clear
        /// it.
        /// </summary>
        private Stream _content;

        /// <summary>
        /// Content of the anchor stream.
        /// </summary>
        public Stream Content { get => _content; }

        public bool FeignIfNotPresent { get; set; }

        public AnchorStreamStatus Validate(IProvider provider, byte[] key)
        {
            AnchorStreamStatus status;

            try
            {
                HeadResult head = provider.Head(key, null);

                if (head.HasData)
                {
                    _content = new MemoryStream();
                    provider.Get(key, null).CopyTo(_content);
                    // Rewinds after copying so readers of Content start at the first byte.
                    _content.Position = 0;

                    status = AnchorStreamStatus.ContentPresent;
                }
                else
                {
                    status = AnchorStreamStatus.NotPresent;
                }
            }
            catch (Exception x)
            {
                // Any failure in Head or Get is logged and treated as NotPresent, so the call can
                // still go on to feign.
                Common.Log.Warning("{0}", "E2143-07: anchor stream reader failed, pass anyway:\n" + x.ToSummaryString());

                status = AnchorStreamStatus.NotPresent;
            }

            if ((status == AnchorStreamStatus.NotPresent) && FeignIfNotPresent)
            {
                // Runs outside the try block, so an exception from Feign reaches the caller.
                provider.Feign(key);
                status = AnchorStreamStatus.Feignd;
            }

            return status;
        }
    }
    #endregion
}
