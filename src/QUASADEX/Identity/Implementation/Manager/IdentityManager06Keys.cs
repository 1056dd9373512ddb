/*
 * Keeps the manager's identity key entries in one dictionary that is built with the manager as its
 * owner. It exposes their handles as Keys and asks the dictionary to requery either every entry
 * or, when a domain changes, only the entries of principals in that domain.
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
using QUASADEX.Identity.Manager;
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
    abstract class IdentityManager06Keys : IdentityManager05Remoting
    {
        private readonly IdentityKeyDictionary          _keys;
        public override IEnumerable<IPrincipalHandle>   Keys => _keys.Handles;
        
        protected IdentityManager06Keys(IExecutionTarget et) : base(et)
        {
                   _keys = new IdentityKeyDictionary(this);
        }
        public void DomainChanged(IDomainHandle h)
        {
            if(!Target.IsTerminated)
            {            
                // For a domain named "corp.test", only principals whose names end in "@corp.test"
                // are requeried; nothing is requeried once the target has terminated.
                _keys.RequeryAll((p)=>((ISecurityPrincipal)p).Name.EndsWith("@"+h.Name));
            }
        }
        public void RequeryAll()
        {
            _keys.RequeryAll();
        }
        protected IdentityKeyEntry GetKeyEntry(String keyid,Boolean create)
        {
            // The return value is ignored; create asks the dictionary to add a missing entry, and
            // the caller gets whatever is written to kentry.
            _keys.TryGetEntry(keyid,create,out IdentityKeyEntry kentry);

            return kentry;
        }
    }
}
