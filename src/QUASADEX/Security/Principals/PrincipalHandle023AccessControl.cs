/*
 * Records which device key identifiers have been granted to this principal and answers membership
 * checks, with both operations serialised by a lock on the set.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using static Common.ExceptionExtensions;
using QUASADEX.Catalog;
using QUASADEX.Trust;

namespace QUASADEX.Security.Principals
{
   // Outward visible principal with Authorisation and Grants. etc.

   public abstract class PrincipalHandle023AccessControl : PrincipalHandle022Trust, IPrincipalAccessControl
   {
      #region State

      /// <summary>
      /// Keys match without regard to case, so "ab12" and "AB12" count as the same grant; adding a
      /// key twice changes nothing.
      /// </summary>
      private readonly HashSet<String> _devicekeyidentifiers;

      #endregion

      #region Construct

      public PrincipalHandle023AccessControl(IExecutionTarget target) : base(target)
      {
         _devicekeyidentifiers = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
      }

      #endregion

      #region IGrant

      public void GrantDeviceKey(String keyid)
      {
         lock (_devicekeyidentifiers)
         {
            _devicekeyidentifiers.Add(keyid);
         }
      }

      /// <summary>
      /// A key is granted only if GrantDeviceKey has been called with it; there is no way to revoke
      /// it.
      /// </summary>
      public Boolean IsDeviceKeyGranted(String keyid)
      {
         lock (_devicekeyidentifiers)
         {
            return _devicekeyidentifiers.Contains(keyid);
         }
      }

      #endregion
   }
}
