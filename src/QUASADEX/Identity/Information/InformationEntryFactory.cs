/*
 * Builds information entries by calling the InformationEntry constructor directly, with no further
 * setup.
 */
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Information;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Information;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;

namespace QUASADEX.Identity.Information
{
    /// <summary>
    /// Single creation point for information entries.
    /// </summary>
    internal class InformationEntryFactory
    {
        /// <summary>
        /// Each call returns a new entry that starts expired and empty; a null key throws
        /// ArgumentNullException from the constructor.
        /// </summary>
        public static InformationEntry Create(InformationKey key)
        {
            return new InformationEntry(key);
        }
    }
}
