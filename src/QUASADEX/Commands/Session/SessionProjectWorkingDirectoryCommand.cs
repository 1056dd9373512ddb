/*
 * Session command that carries one working directory path as a string.
 */
namespace QUASADEX.Commands.Session
{
    public class SessionProjectWorkingDirectoryCommand : SessionCommand
    {
        public string WorkingDirectory;
    }
}
