/*
 * Both methods follow a chain of transform locators through Transfer to the first locator that is
 * not a transform. If that one is dynamic they ask it about effectiveness or wait for its commit;
 * any other locator, or a null Transfer, ends the walk with false or no action.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Locators.Streams;

namespace QUASADEX.Extensions
{
    public static class StreamLocatorExtensions
    {
        /// <summary>
        /// Returns TRUE when the stream is NOT effective.
        /// </summary>
        public static bool IsDynamic(this StreamLocator locator)
        {
            while (locator != null!)
            {
                // The answer is inverted: a dynamic locator counts as dynamic only while
                // IsEffective returns false.
                if (locator is DynamicStreamLocator dynamic) return dynamic.IsEffective!() == false;
                if (locator is TransformStreamLocator transformer)
                {
                    locator = transformer.Transfer;
                    continue;
                }
                return false;
            }
            return false;
        }

        public static void WaitCommit(this StreamLocator locator)
        {
            while (locator != null!)
            {
                if (locator is DynamicStreamLocator streamer)
                {
                    streamer.WaitCommit!();
                    return;
                }
                if (locator is TransformStreamLocator transformer)
                {
                    locator = transformer.Transfer;
                    continue;
                }
                return;
            }
        }
    }

}
