using Common;
using Cube.Attributes;
using Cube.Diagnostics;
using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using Cube.Interface.Mark;
using Cube.Interface.Media;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System;
using System.Linq;

namespace Cube.Interface.Events {
  public class NodeImportEventArgs: EventArgs { 
    public IMessageWithBulkContainer OriginalMessage { get; }
    public bool Handled; 
    public AttachmentBulkResult Result;
    public Address       Sender    => OriginalMessage.Sender;
    public AttachmentBulkContainer
                         Container => OriginalMessage.Container;
    public byte[]               Key => OriginalMessage.Key;

    /// <summary>
    /// Returns the UpdateTime of the last record in the container. Gives DateTime default when
    /// there are no records or the last one is null. Throws if Container itself is null.
    /// </summary>
    public DateTime LastAttachment
    {
      get {
        var bulk = Container.Records;
        return bulk?.LastOrDefault()?.UpdateTime ?? default;
      }
    }

    public NodeImportEventArgs(IMessageWithBulkContainer message)
    {
      // The message is required, because Sender, Container and Key all read through it.
      OriginalMessage = message ?? throw new ArgumentNullException();
    }
  }
}


namespace Cube.Interface.Events {
  public class NodeIncidentEventArgs : EventArgs { 
    public IncidentReport Report;

    public NodeIncidentEventArgs(IncidentReport report)
    {
      Report = report;
    }
  }
}

namespace Cube.Interface.Events {
  /// <summary>
  ///   Describes the parameters to be passed for a local node inquiry event.
  /// </summary>
  /// <remarks>
  ///   Used by <see cref="IConsensusNode"/>.
  /// </remarks>
  public class NodeInquiryEventArgs : EventArgs {
    /// <summary>
    ///   Gets or sets a value indicating whether the event has been handled.
    /// </summary>
    public bool Handled;

    /// <summary>
    ///   Gets or sets a value indicating whether specified logical network
    ///     address is active.
    /// </summary>
    public bool IsActive;

    /// <summary>
    ///   Gets the logical network address.
    /// </summary>
    public Address LNA { get; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="NodeInquiryEventArgs"/>
    ///     with the specified logical network address.
    /// </summary>
    ///
    /// <param name="lna">logical network address.</param>
    public NodeInquiryEventArgs(Address lna) => LNA = lna;
  }
}

namespace Cube.Interface.Events {
  /// <summary>
  ///   Describes the event handler parameters for a "provider messages" event.
  /// </summary>
  public class NodeProviderEventArgs : EventArgs {
    /// <summary>
    ///   Gets a value indicating whether the event has been handled.
    /// </summary>
    public bool Handled;

    /// <summary>
    ///   Gets the source node.
    /// </summary>
    public IConsensusNode Node { get; }

    /// <summary>
    ///   Gets the original request.
    /// </summary>
    public ProviderRequest Request { get; }

    /// <summary>
    ///   Gets the response the request was completed with.
    /// </summary>
    public ProviderResponse Response { get; private set; }

    /// <summary>
    ///   Gets the completion method for the event.
    /// </summary>
    public Action<NodeProviderEventArgs> Completion { get; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="NodeProviderEventArgs"/>
    ///     class with the specified parameters.
    /// </summary>
    public NodeProviderEventArgs(
      IConsensusNode node, ProviderRequest request, Action<NodeProviderEventArgs> completion)
    {
      // All three arguments are required; Complete relies on Completion not being null.
      Node       = node       ?? throw new ArgumentNullException();
      Request    = request    ?? throw new ArgumentNullException();
      Completion = completion ?? throw new ArgumentNullException();
    }

    /// <summary>   
    ///   Completes the request with the specified response.
    /// </summary>
    ///
    /// <param name="response">response to be completed.</param>
    ///
    /// <exception cref="ArgumentNullException">
    ///   response is null.
    /// </exception>
    public void Complete(ProviderResponse response)
    {
      Response = response ?? throw new ArgumentNullException();
      Completion(this); 
    }
  }
}

namespace Cube.Interface.Events {
  public class NodeTransferEventArgs : EventArgs { 
    public byte[]    Key;
    public readonly object  Message;

    public bool Handled;

    public NodeTransferEventArgs(byte[] key, object message)
    {
      Key          = key;
      Message      = message;
    }
  }
}

namespace Cube.Interface.Events {
  public class StorageBindingEventArgs : EventArgs
  {
    public byte[]             Key            { get; }
    public StorageBindingAction
                              Action         { get; }
    public IDataStorageBinding[]
                              StorageBindings{ get; }
    public bool    Handled                   { get; set; }

    /// <summary>
    /// Stores the arguments as given, with no null checks.
    /// </summary>
    public StorageBindingEventArgs(byte[] key, StorageBindingAction action, IDataStorageBinding[] bindings)
    {
      Key            = key;
      Action         = action;
      StorageBindings= bindings; 
    }
  }
}
