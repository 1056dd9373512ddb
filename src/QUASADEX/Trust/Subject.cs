/*
 * Holds a subject's permissions keyed by intent; a key is built from the intent's full type name
 * plus, for domain intents, the domain or '*'. Permissions are created through the parent's modify
 * interface and replaced per key under a lock, and each replaced permission goes to the parent for
 * invalidation. Lookups either match one intent by exact key, falling back to the all-domain key,
 * or gather every permission whose intent is assignable to a given type. Subclasses can add
 * statements after a lookup and react before qualification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using QUASADEX.Attributes;
using QUASADEX.StereoTypes;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Trust.Statements;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a core model for the trust of this instance. This model
    /// maintains a parent and a replacement (null - default) reference.
    /// </summary>
    [HtmlConverter("TrustStatementToHtmlConverter")]
    public abstract class Subject
    {
        private readonly object _syncroot = new object();

        /// <summary>
        /// When set, each SetPermission logs the key, the intent, the new permission and the
        /// sequence it replaces.
        /// </summary>
        protected bool ShowInsert = false;

        /// <summary>
        /// Provides a model where trust statements are applied to a security model. Not all
        /// security require unique identifier and those do not typically provide an internal type
        /// material. 
        /// </summary>
        protected Subject(ITrustCollection parent, Subject previous = null)
        {
            this.Parent = parent ?? throw new ArgumentNullException();
            this.ID = HandleNumberGenerator.AllocateID();
            this._permissions = new Dictionary<string, SubjectPermission>();

            if (previous != null)
            {
                // Copies the previous subject's permissions, rebuilding each key from its intent;
                // Add throws if two intents produce the same key.
                foreach (var ei in previous.Permissions)
                {
                    this._permissions.Add(this.GetIntentKey(ei.Intent), ei);
                }
            }
        }

        public abstract string Name { get; }

        public abstract string KeyID { get; }

        public long ID { get; }

        public ITrustCollection Parent { get; }

        private readonly Dictionary<string, SubjectPermission> _permissions;

        public IEnumerable<SubjectPermission> Permissions => this.GetPermissions();

        /// <summary>
        /// The cast throws when the parent does not implement ITrustCollectionModify, so
        /// SetPermission and invalidation need such a parent.
        /// </summary>
        protected ITrustCollectionModify Modify => (ITrustCollectionModify)this.Parent;

        public override string ToString() => GetType().Name + "(" + ID + ", " + Name + ")";

        /// <summary>
        /// Compiled in only when VERBOSE is defined; otherwise the calls, including evaluation of
        /// their arguments, are removed.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(string message) => Log.Debug("[{0,-90}] {1}", this, message);

        /// <summary>
        /// Inserts new statement
        /// </summary>
        public int SetPermission(object intent, TrustStatement resolution)
        {
            intent = intent ?? throw new ArgumentNullException();

            SubjectPermission statement;

            var key = this.GetIntentKey(intent);
            var updated = this.Modify.CreatePermission(this, intent, resolution);

            lock (this._syncroot)
            {
                var has = this._permissions.TryGetValue(key, out statement);

                // Overwrites any existing entry for the key; the old entry is kept in statement
                // for invalidation.
                this._permissions[key] = updated;

                if (this.ShowInsert)
                {
                    Log.Debug("{0}", "M2580-15: subject [" + this + "]\n" +
                        "- key:        " + key + "\n" +
                        "- intent:     [" + intent + "]\n" +
                        "- permission: [" + updated + "]\n" +
                        "- sequence:   " + updated.Sequence + (statement == null ? "" : " replaces " + statement.Sequence));
                }
            }

            // Called after the lock is released; statement is null when the key was new.
            this.OnInvalidatePermission(intent, statement, updated);

            return updated.Sequence;
        }

        /// <summary>
        /// Attempts to get an intent statement.
        /// </summary>
        public bool TryGetPermission(object argument, out TrustStatement statement)
        {
            argument = argument ?? throw new ArgumentNullException();

            statement = null;

            Type typeintent;
            bool bypolymorphism;

            // A Type argument matches by polymorphism: every stored intent assignable to it is
            // combined. For example, two matches give a collection statement and none gives an
            // empty statement.
            if (argument is Type type)
            {
                typeintent = type;
                bypolymorphism = true;
            }
            else
            {
                typeintent = argument.GetType();
                bypolymorphism = false;
            }

            lock (this._syncroot)
            {
                if (bypolymorphism)
                {
                    var list = this._permissions.Where(e => typeintent.IsAssignableFrom(e.Value.Intent.GetType())).Select(e => e.Value.Statement);
                    statement = TrustCollectionStatement.Combine(list);
                }
                else
                {
                    // An instance intent is looked up by its exact key and then by the all-domain
                    // key, so a domain intent falls back to the '*' entry; for other intents both
                    // keys are the same.
                    if (this._permissions.TryGetValue(this.GetIntentKey(argument, false), out var sub) 
                        || this._permissions.TryGetValue(this.GetIntentKey(argument, true), out sub))
                    {
                        statement = sub.Statement;
                    }
                }
            }

            // Subclasses may add to or replace the statement even when nothing was stored.
            statement = this.OnGetAdditionalPermissions(typeintent, statement);

            // With a Type argument Combine never yields null, so the result is true unless the
            // hook returns null. A missing statement is handed out as an indifferent statement,
            // not as null.
            var existing = statement != null;

            statement = statement ?? new IndifferentStatement();

            return existing;
        }

        public IEnumerable<SubjectPermission> GetPermissions()
        {
            IEnumerable<SubjectPermission> result;
            lock (this._syncroot)
            {
                // Copies the values under the lock, so callers can enumerate the result without
                // seeing later changes.
                result = this._permissions.Values.ToList();
            }
            return result;
        }

        protected virtual void OnInvalidatePermission(object intent, SubjectPermission removed, SubjectPermission inserted)
        {
            this.Modify.InvalidatePermission(removed);
        }

        protected virtual TrustStatement OnGetAdditionalPermissions(Type typeintent, TrustStatement statement)
        {
            return statement;
        }

        public virtual void OnBeforeQualify(Type typeintent)
        {
            return;
        }

        /// <summary>
        /// Builds keys such as 'tsp:&lt;full type name&gt;' plus ':&lt;domain&gt;' for domain
        /// intents; a null domain or alldomains gives ':*'. Intents that are not stereotypes are
        /// refused.
        /// </summary>
        private string GetIntentKey(object intent, bool alldomains = false)
        {
            System.Collections.Generic.List<string> accumulate = new List<string>();
            accumulate.Add("tsp");

            if (intent is StereoType)
            {
                accumulate.Add(intent.GetType().FullName);

                if (intent is DomainIntent rm)
                {
                    accumulate.Add(alldomains ? "*" : rm.DomainName ?? "*");
                }
            }
            else
            {
                throw new ArgumentException("E2580-10: subject intent argument [" + intent + "] was not accepted.");
            }

            return accumulate.ToSeparatorList(":");
        }
    }

    /// <summary>
    /// Defines a trust permission for a subject.
    /// </summary>
    public class SubjectPermission
    {
        /// <summary>
        /// Assigned by the parent's CreatePermission and returned from SetPermission.
        /// </summary>
        public readonly int Sequence;
        public readonly object Intent;
        public readonly TrustStatement Statement;

        public SubjectPermission(int sequence, object intent, TrustStatement resolution)
        {
            this.Sequence = sequence;
            this.Intent = intent;
            this.Statement = resolution;
        }

        public override string ToString()
        {
            return GetType().Name + "(" + this.Sequence + ", " + this.Statement + ")";
        }
    }
}
