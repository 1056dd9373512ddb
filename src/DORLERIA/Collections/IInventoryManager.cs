/*
 * Contract for the inventory manager. It exposes its collection entry, its availability and
 * mounting flags, and the contact, mount, repository preference, posting, publication, dashboard
 * and notification services. Its operations include an asynchronous Mount returning an int,
 * registration of a security context, reporting of an entry, an asynchronous Close, and separate
 * UnMounting and UnMounted calls.
 */
using System;
using System.Threading.Tasks;

using DORLERIA.Interfaces;
using Security.Context;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Notifications;

namespace DORLERIA.Collections
{
    public interface IInventoryManager : IDisposable
    {
        IContactManager ContactManager { get; }
        ICollectionManagerEntry Entry { get; }
        bool IsMounting { get; }
        bool IsAvailable { get; }
        IMountManager MountManager { get; }
        IRepositoryPreferences RepositoryPreferences { get; }
        IPostingManager Postings { get; }
        IPublicationManager Publications { get; }
        IDashboardManager Dashboard { get; }
        INotificationStore Notifications { get; }

        Task<int> Mount();
        void Register(ISecurityContext security);
        void Report(ICollectionManagerEntry centry);
        Task Close();
        void UnMounting();
        void UnMounted();
    }
}
