/*
 * Abstract message base that adds an AccessToken byte array to Message. Every consensus message
 * inherits it, while NotificationMessage and PingRequest derive from Message and lack it.
 */
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Messages.Abstract
{
    public abstract class ContingentMessage : Message
    {
        #region Public properties

        public byte[] AccessToken;

        #endregion

        #region Constructors

        protected ContingentMessage()
        {
        }

        #endregion


    }
}
