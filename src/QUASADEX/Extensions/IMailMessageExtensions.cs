/*
 * Helpers on mail messages: reference extraction through the common mail converter, wrapping the
 * body in a description element, and typed element lookup.
 */
#region Using Directives
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Mail.Results;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Converter;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Communication.Interfaces;

using static Common.StringExtensions;

#endregion

namespace QUASADEX.Extensions
{
  public static class IMailMessageExtensions
  {
    /// <summary>The message extension to extract references.</summary>
    /// <param name="message">Message to extend.</param>
    /// <returns>An enumerator of <c>MailMessageReferenceElement</c>.</returns>
    public static IEnumerable<MailMessageReferenceElement> ExtractMessageReferences( this IMailMessage message )
    {
      return CommonConverters.MailConverter.ExtractReferences( message );
    }
    public static DescriptionElement ExtractMessageBody( this IMailMessageHandle message )
    {
      // The body is fetched with a null argument and stored as the content of a new description
      // element.
      return new DescriptionElement
      {
        Content = message.GetBody( null )
      };
    }

    public static T GetElement<T>( this IMailMessage message )
    {
      // Only elements assignable to T are kept and the last one wins; when none match, default(T)
      // is returned.
      var el = message.GetElement( typeof( T ), null ).OfType<T>();
      return el.LastOrDefault();
    }
  }
}
