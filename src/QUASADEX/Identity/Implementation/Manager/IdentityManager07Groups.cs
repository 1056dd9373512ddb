/*
 * Caches one group handle per key. The handle is created lazily by the first factory supplied for
 * that key. A lock guards only the lookup and the insert into the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using QUASADEX.Commands;
using QUASADEX.Commands.Session;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Groups;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using Communication.Interfaces;
using Common;
using Security;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract class IdentityManager07Groups : IdentityManager06Keys
    {
        protected IdentityManager07Groups(IExecutionTarget et) : base(et)
        {
            _groups = new Dictionary<String,GroupEntry>();
        }
        private class GroupEntry
        {
            /// <summary>
            /// Lazy in its default mode runs the factory at most once, even when several threads
            /// read Handle together.
            /// </summary>
            private readonly Lazy<IGroupHandle> _factory;
            public IGroupHandle                  Handle => _factory.Value;

            public GroupEntry(Func<IGroupHandle> factory)
            {
                _factory = new Lazy<IGroupHandle>(factory);
            }
        }
        private readonly Dictionary<String,GroupEntry> _groups;
        public override IGroupHandle OpenGroup(String key,Func<IGroupHandle> factory)
        {
            GroupEntry gentry;

            // The lock covers only the lookup and the insert; a second call with an existing key
            // reuses the stored entry and ignores its own factory.
            lock(_groups)
            {
                if(!_groups.TryGetValue(key,out gentry))
                {
                    gentry = new GroupEntry(factory);

                    _groups.Add(key,gentry);
                }
            }
            // Handle is read after the lock is released, so a slow factory does not block callers
            // for other keys.
            return gentry.Handle;
        }
    }
}
