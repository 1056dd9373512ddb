#region Using Directives

using QUASADEX.Interfaces;
using QUASADEX.Commands.Conversation;
using QUASADEX.Commands.Publication;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>
  /// Loads publications and gets the conversation manager through single commands.
  /// </summary>
  public static class IExecutionTargetPublicationExtensions
  {
    /// <summary>Loads the publication.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="source">The publication source.</param>
    /// <param name="actor">Any actor.</param>
    /// <returns>Returns a publication record.</returns>
    public static IPublicationRecord LoadPublication(
      this IExecutionTarget et, object source, object actor = null)
    {
      // Actor may be null and is copied into the command unchanged.
      return et.ExecuteExtract <IPublicationRecord>( new PublicationLoadCommand { Source = source, Actor = actor } );
    }

    /// <summary>Gets the conversation manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the conversation manager.</returns>
    public static IConversationManager GetConversationManager( this IExecutionTarget et )
    {
      return et.ExecuteExtract<IConversationManager>( new ConversationManagerGetCommand() );
    }
  }
}
