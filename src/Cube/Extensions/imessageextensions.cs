/*
 * Helpers that read a message's annotations and interfaces: the origin channel, loading a deferred
 * body element by callback or by blocking, and whether the message is a client request or wants
 * acknowledgement.
 */
using Cube.Interface.Messages;
using Cube.Interface.Network;
using Cube.Interface.Network.Annotations;
using System;
using System.Linq;
using System.Threading;

namespace Cube.Extensions {
  public static class IMessageExtensions {
    /* ---------------------------------------------------------------------- */
    /// GetOriginChannel
    /// <summary>
    /// Gets an originating channel annotation from the specified message,
    /// or null if unavailable.
    /// </summary>
    /* ---------------------------------------------------------------------- */
    public static IChannel GetOriginChannel(this IMessage message) {
      IChannel rs = null;
      var ann = message.Annotations;
      if (ann != null) {
        // When several origin annotations exist, the last one in the sequence wins; none at all
        // yields null.
        rs = message.Annotations.OfType<OriginChannelAnnotation>().LastOrDefault()?.Channel;
      }
      return rs;
    }

    /// <summary>
    /// Only the last deferred body element annotation is loaded; with none, or with null
    /// annotations, completion runs at once on the caller's thread.
    /// </summary>
    public static void LoadDeferredElement(this IMessage message, Action completion) {
      var deferred = message.Annotations?.OfType<IMessageBodyElement>()
        .LastOrDefault();
      if (deferred != null) {
        deferred.Load(completion);
      } else {
        completion();
      }
    }

    public static void LoadDeferredElements(this IMessage message) {
      using (var signal = new ManualResetEvent(false)) {
        message.LoadDeferredElement(() => signal.Set());
        // Waits up to 10000 ms for the completion callback; if it never fires, this throws
        // InvalidOperationException instead of returning.
        if (!signal.WaitOne(10000)) {
          throw new InvalidOperationException(
            "E2532-14: [LoadDeferredElements] timeout waiting for deferred content.");
        }
      }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IsClientMessage
    ///
    /// <summary>
    /// Gets value indicating whether the specified message is client request.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public static bool IsClientMessage(this IMessage message) {
      var rs = false;
      if (message is IMessageClientRequest mr && mr.FromClient) rs = true;
      return rs;
    }

    /* --------------------------------------------------------------------- */
    ///
    /// WantsAck
    ///
    /// <summary>
    /// Gets value indicating whether the message wants acknowledgement.
    /// </summary>
    ///
    /// <param name="message">
    /// Message to check.
    /// </param>
    ///
    /// <returns>True if wants acknowledgement</returns>
    ///
    /* --------------------------------------------------------------------- */
    public static bool WantsAck(this IMessage message) {
      if (message is IMessageToAcknowledge) {
        return true;
      }
      // Always-acknowledged messages are matched first; a conditional message defers to its
      // WantAck flag, and any other message wants none.
      var macond = message as IMessageToAcknowledgeConditionally;
      if (macond != null) {
        return macond.WantAck;
      }
      return false;
    }
  }
}
