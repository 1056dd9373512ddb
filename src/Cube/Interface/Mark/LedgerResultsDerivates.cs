/*
 * Concrete mark result elements for content operations, each fixing its own Code; the bind element
 * keeps the request and retention status, and the consolidate element collects storage bindings
 * toward a redundancy value.
 */
using Cube.Interface.Consensus;
using Cube.Interface.Database;
using Cube.Interface.Media;
using Cube.Interface.Network;
using System.Collections.Generic;
using System.Linq;

namespace Cube.Interface.Mark {
  public class MarkContentBindElement : MarkResultElement {
    public int NumberOfBindingsUpdated;
    public override MarkCode Code => MarkCode.ContentBindings;
    public IMessageRequest                OriginalRequest { get; }
    public RetentionResult                         Status { get; }
    public IDataStorageBinding[]          StorageBindings { get; set; }
    /// <summary>
    /// Wraps the request's single binding in an array and drops nulls, so the result is empty when
    /// the request lacks IMessageWithStorageBindings or carries no binding, and has one element
    /// otherwise; a new array is built on every read.
    /// </summary>
    public IDataStorageBinding[]  OriginalStorageBindings => new IDataStorageBinding[] { (OriginalRequest as IMessageWithStorageBindings)?.StorageBindings }
                                                             .OfType<IDataStorageBinding>().ToArray();

    public MarkContentBindElement(IMessageRequest request, RetentionResult status)
    {
      OriginalRequest = request;
      Status          = status;
    }
  }
}

namespace Cube.Interface.Mark {
  public class MarkContentConsolidateElement : MarkResultElement {
    public override MarkCode                    Code => MarkCode.ContentConsolidate;
    public int                            Redundancy { get; set; }
    public IDataStorageBinding          AvailableStorage { get; set; }
    /// <summary>
    /// The list starts empty, while Redundancy and AvailableStorage stay unset until assigned.
    /// </summary>
    public List<IDataStorageBinding>      StorageBindings = new List<IDataStorageBinding>();
  }
}

namespace Cube.Interface.Mark {
  public class MarkContentRetentionElement : MarkResultElement {
    public override MarkCode Code => MarkCode.ContentRetentionModified;
  }
}

namespace Cube.Interface.Mark {
  public class MarkContentStoredElement : MarkResultElement {
    public override MarkCode Code => MarkCode.ContentApplied;
  }
}
