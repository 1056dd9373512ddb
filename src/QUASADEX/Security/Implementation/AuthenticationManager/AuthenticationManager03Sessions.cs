/*
 * Keeps a registry of authentication sessions by session key. A lock on the map guards it, so
 * callers on different threads can share it apart from the event machine.
 */
using System;
using Common;
using System.Collections.Generic;
using Security.Interfaces;
using Security.Interfaces.Authentication;


namespace QUASADEX.Security.Implementation.AuthenticationManager
{
	internal abstract class AuthenticationManager03Sessions : AuthenticationManager02Entries
	// =================================================
	{
		private readonly Dictionary<string,IAuthenticationSession> _sessionmap;

		protected AuthenticationManager03Sessions(IExecutionTarget et)
			: base(et)
		{
			_sessionmap					= new Dictionary<string,IAuthenticationSession>();
		}

		protected bool TryLookupSessionKey(string argument, out IAuthenticationSession result)
		{
			lock (_sessionmap)
				return _sessionmap.TryGetValue(argument, out result);
		}

		protected void RegisterSession(IAuthenticationSession session)
		{
			string identity;
			// A session without a key is rejected. With a duplicate key the first registered
			// session is kept and the new one is dropped without notice.
			if ((identity = session.SessionKey) == null)
				throw new ArgumentException("E2473-22: authentication manager session [" + session + "] was missing a session-key.");
			lock (_sessionmap)
			{
				if (!_sessionmap.ContainsKey(session.SessionKey))
					_sessionmap.Add(session.SessionKey, session);
			}
		}
	}
}
