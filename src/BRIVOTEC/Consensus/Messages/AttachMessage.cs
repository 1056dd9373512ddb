/*
 * Declares the attach message, message type 34, which replaces KeyMessage's TypeID constant; it
 * carries a list of AttachParameters in Radicals and a list of AttachResult in Results.
 */
using BRIVOTEC.Consensus.Messages.Abstract;
using DRATAVEL.Data;
using System;
using System.Collections.Generic;

namespace BRIVOTEC.Consensus.Messages
{
    public class AttachMessage
        :
        KeyMessage
    {
        #region Snippet Constants ..

        public new const UInt16 TypeID = 34;
        #endregion 

        public List<AttachParameters> Radicals;
        public List<AttachResult> Results;

    }
}
