/*
 * Closes this group of layers with a protected constructor and no members of its own.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System.Diagnostics;

    using QUASADEX;
    using QUASADEX.Serialization;

    using Common;
    using Common.Diagnostics;

    using Security;
    using global::Security.Interfaces.Protection;
    using global::Security.Protection;

    using DORLERIA.Exceptions;

    public abstract class FileStore0Z
        : FileStore06Errors
        {
        [DebuggerHidden]
        protected FileStore0Z()
            {
            }
        }
    }
