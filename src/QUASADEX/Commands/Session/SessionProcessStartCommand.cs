/*
 * Describes starting a process from a session. The executable comes from a path or from a command
 * result, with optional parameters, working directory, initializer block, wait flag and timeout.
 * The command gives both a result and a target result, and its selection priority attribute is 1.
 */
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    [CommandSelectionPriority(1)]
    [SyntaxSpecification(@"
        {
            EXECUTABLE NamespacePathSpecifier . Executable = $ . 
        |
            FROM ICommandWithResult . Executable = $ .
        |
            INTERNAL . UseAppDomain = 1 .
        |
            PARAMETERS ProgramParameterExpression . Parameters = $ .
        |
            IN NamespacePathSpecifier . WorkingDirectory = $ .
        |
            '{' CommandSequence . Initializer = $ . '}' 
        |
            WAIT . Wait = MakeLong(1) .
        |
            TIMEOUT LabelSyntax . Timeout = $ .
        }
    ")]
    public class SessionProcessStartCommand : SessionCommand, ICommandWithResult, ICommandWithTargetResult
    {
        public object Executable;

        public object WorkingDirectory;

        /// <summary>
        /// Set by INTERNAL. Without that clause it stays false.
        /// </summary>
        public bool UseAppDomain;

        public ProgramParameterExpression Parameters;

        public object Initializer;

        /// <summary>
        /// WAIT stores the long 1 through MakeLong. Without WAIT it remains null.
        /// </summary>
        public object Wait;

        public object Timeout;
    }
}
