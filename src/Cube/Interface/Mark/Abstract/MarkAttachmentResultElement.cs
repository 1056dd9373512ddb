/*
 * Base for mark result elements about one attachment, holding its result and the affected member
 * addresses; derived types supply content key, type and index from their own argument.
 */
using Cube.Database;
using Cube.Interface.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cube.Interface.Mark.Abstract 
{
  public abstract class MarkAttachmentResultElement : MarkResultElement
  {
    public AttachmentResult AR { get;  }    

    /// <summary>
    /// ATID and RTS are read through AR on each access, so they always follow the stored result.
    /// </summary>
    public int ATID => AR.ATID;

    public abstract byte[] ContentKey { get; }

    public abstract string ContentType { get; }

    public abstract string Index { get; }

    public virtual AttachmentSignature Signature => null;

    public DateTime RTS => AR.UpdateTime;

    public MarkAttachmentResultElement(IEnumerable<Address> members, AttachmentResult ar)
    {
      // members is copied before AR is checked, so a null members throws first.
      Addresses  = members.ToArray();
      AR         = ar ?? throw new ArgumentNullException();
    }
  }
}
