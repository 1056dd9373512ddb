/*
 * Mark element for an applied attachment, taking content key, type, index and signature from the
 * attachment parameters while the base keeps the result and member addresses.
 */
using Cube.Database;
using Cube.Interface.Mark.Abstract;
using Cube.Interface.Network;
using System;
using System.Collections.Generic;

namespace Cube.Interface.Mark
{
  public class MarkAttachElement : MarkAttachmentResultElement
  {
    public override MarkCode Code => MarkCode.AttachmentApplied;    
    
    public AttachmentParameters AP { get; }

    public override AttachmentSignature Signature => AP.Signature;

    public override byte[] ContentKey => AP.ContentKey;

    public override string ContentType => AP.ContentType;
    
    public override string Index => AP.Index;

    public MarkAttachElement(IEnumerable<Address> members, AttachmentParameters ap, AttachmentResult ar)
      : base(members, ar)
    {
      // The base constructor runs first, so a null members or result throws before ap is checked.
      AP = ap ?? throw new ArgumentNullException();
    }
  }
}
