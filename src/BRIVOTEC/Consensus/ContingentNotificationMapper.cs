/*
 * Connects registrations of an address under a consensus key to a notification manager, which is
 * created by reflection. Register asks the manager for a receiver keyed by the ticket's user name
 * and the address text, and supplies a factory that builds a Receiver. UnRegister looks up the
 * same pair and closes the receiver if one is returned. When a Receiver is notified, it has the
 * parent's node send a notification for the key and address captured at registration.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using DRATAVEL.Network;
using System;
using System.Collections.Generic;
using Common;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Consensus
{
    public class ContingentNotificationMapper
    {
        private Dictionary<ConsensusKey, HashSet<NetworkAddress>> _map = new Dictionary<ConsensusKey, HashSet<NetworkAddress>>();
        private readonly Lazy<INotificationManager> _notifications;

        private ConsensusNode Node { get; }

        public INotificationManager NotifySink => _notifications.Value;

        public ContingentNotificationMapper(ConsensusNode node)
        {
            Node = node;

            // Lazy defers loading the manager type until NotifySink is first read. In the default
            // thread-safe mode it runs ValidateNotifySink once, and if that throws, the same
            // exception is rethrown on every later read.
            _notifications = new Lazy<INotificationManager>(ValidateNotifySink);
        }

        public void Register(ConsensusKey anchor, NetworkAddress lna, IContingentAccessTicket ticket)
        {
            NotifySink.AcquireReceiver(ticket.UserName, lna.SAddress, () => new Receiver(this, anchor, ticket, lna));
        }

        public void UnRegister(ConsensusKey anchor, NetworkAddress lna, IContingentAccessTicket ticket)
        {
            // This overload supplies no factory; a null result is treated as nothing to close.
            var receiver = NotifySink.AcquireReceiver(ticket.UserName, lna.SAddress);

            if (receiver != null)
            {
                NotifySink.CloseReceiver(receiver);
            }
        }

        private INotificationManager ValidateNotifySink()
        {
            // If the resolved type is null, CreateInstance throws, and a type not implementing the
            // interface fails at the cast.
            Type type = PartialTypeResolver.Resolve("DRATAVEL.Network.NotificationManager", null);

            var nm = (INotificationManager)Activator.CreateInstance(type);

            return nm;
        }

        private class Receiver : INotificationReceiver
        {
            public NetworkAddress Address { get; }
            public string Instance => Address.SAddress;
            public ConsensusKey Key { get; }
            public ContingentNotificationMapper Parent { get; }
            public IContingentAccessTicket Ticket { get; }
            public string UserName => Ticket.UserName;

            public Receiver(ContingentNotificationMapper parent, ConsensusKey anchor, IContingentAccessTicket ticket, NetworkAddress lna)
            {
                Parent = parent;
                Key = anchor;
                Ticket = ticket;
                Address = lna;
            }

            public void ForwardNotification(byte[] anchorkey)
            {
                Parent.Node.SendNotification(Address, Key);
            }
        }
    }
}
