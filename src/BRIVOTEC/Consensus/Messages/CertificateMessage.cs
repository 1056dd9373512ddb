/*
 * Declares a consensus message, type 82, that carries an array of certificates. Its ToString
 * prints the runtime type name, both network names and the certificate count, for example
 * CertificateMessage(a,b,3). When Certificates is null the count is left empty, giving
 * CertificateMessage(a,b,).
 */
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Security.Data;
using System;

namespace BRIVOTEC.Consensus.Messages
{
    class CertificateMessage
        :
        ConsensusMessage
    {
        #region Snippet Constants ..

        public new const UInt16 TypeID = 82;

        #endregion

        public CubeNetCertificate[] Certificates;

        public override string ToString() =>
            base.GetType().Name + "(" +
            Sender.NetworkName + "," +
            Recipient.NetworkName + "," +
            this.Certificates?.Length +
            ")";
    }
}
