/*
 * Console feature identifiers and console process exit codes; Success is 0, and 4 and 8 to 30 are
 * unassigned before ShowSyntax at 31.
 */
namespace QUASADEX.Commands.Console
{

public enum ConsoleFeatureIdentifier
{
    PSCM = 1
}

public enum ConsoleProcessExitCode
{
    Success         = 0,
    NotStopped      = 1,
    UnexpectedFlow  = 2,
    NotInteractive  = 3,
    SetupFailed     = 5,
    ExecutionFailed = 6,
    Crash           = 7,
    ShowSyntax      = 31
}
}
