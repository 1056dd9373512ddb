/*
 * Lists the console command, result and descriptor types as one fixed ITypeSet, and adds a build
 * result type and an identity reference type drawn from other command namespaces.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Console;
using QUASADEX.Commands.Build.Results;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class ConsoleCommandTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            return _types;
        }

        /// <summary>
        /// Built once, when the class is first used. Every GetTypes call returns this same array
        /// instance without copying, so entries always come back in this order.
        /// </summary>
        static readonly Type[] _types = new Type[]
            {
                typeof(ConsoleFeatureIdentifier),
                typeof(ConsoleNotificationResult),
                typeof(ConsoleNotificationCollection),
                typeof(ConsoleNotificationReadCommand),
                typeof(ConsoleNotificationControlCommand),
                typeof(ConsolePasswordInputCommand),
                typeof(ConsoleDecodeURICommand),
                typeof(ConsoleResourceCommand),
                typeof(ConsoleStatusCommand),
                typeof(ConsoleStatusResult),
                typeof(ConsoleNavigateResult),
                typeof(ConsoleWorkspaceStatusResult),
                typeof(ConsolePageDescriptor),
                typeof(ConsoleProgressReportItem),
                typeof(ConsoleAccountInfo),
                typeof(ConsoleAccountingStatus),
                typeof(NativeLibraryBuildResult),
                typeof(IdentityReference)
            };
    }
}
