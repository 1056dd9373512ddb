/*
 * Mark element for a detached attachment, taking content key, type and index from the attachment
 * identifier.
 */
using Cube.Database;
using Cube.Interface.Mark.Abstract;
using Cube.Interface.Network;
using System;
using System.Collections.Generic;

namespace Cube.Interface.Mark
{
  public class MarkDetachElement : MarkAttachmentResultElement
  {
    public override MarkCode Code => MarkCode.AttachmentDetached;

    public AttachmentIdentifier Argument { get; }

    public override byte[] ContentKey => Argument.ContentKey;

    public override string ContentType => Argument.ContentType;

    public override string Index => Argument.Index;

    public MarkDetachElement(IEnumerable<Address> members, AttachmentIdentifier argument, AttachmentResult result)
      : base(members, result)
    {
      Argument = argument ?? throw new ArgumentNullException();
      // RTS returns this timestamp, so a default UpdateTime is rejected; a null result already
      // fails in the base constructor before this read.
      if(result.UpdateTime == default) throw new ArgumentException("E2847-18: updatetime required.");
    }
  }
}
