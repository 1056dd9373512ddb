/*
 * Parses the PURGE and STREAMS keywords into a list of action strings for a cache status command.
 */
namespace QUASADEX.Commands.Storage
{
  [Common.SyntaxSpecification(@"
        {
            PURGE . AddAction(MakeString($)) .
        |
            STREAMS . AddAction(MakeString($)) .
        }
    ")]
  public class StorageCacheStatusCommand : StorageCommand, ICommandWithResult
  {
    public System.Collections.Generic.List<object> Actions;
    /// <summary>
    /// Actions is created lazily on the first keyword, so it stays null when no keyword is given.
    /// </summary>
    private void AddAction(object action)
    {
      Actions = Actions ?? new System.Collections.Generic.List<object>();
      Actions.Add(action);
    }
  }
}
