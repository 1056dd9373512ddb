using System;
using System.Linq;
using System.Collections.Generic;
using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using Security;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// <para>Lists content of a key-store, addressing the content by the kinds that are
	/// requested.</para></summary>
	/// <seealso cref="QUASADEX.Security.Abstract.KeyStoreOperation" />
	internal class KeyStoreListOperation : KeyStoreOperation
	{
		private readonly List<Object> _results = new List<Object>();
		private Lazy<IKeyStoreHandle[]> _stores;
		private Lazy<ActionDescriptor[]> _actions;

		/// <summary>
		/// When overridden in a derived class, gets a flag that indicates whether the default identity
		/// should be used for identification; otherwise, <b>false</b>. This property applies when no
		/// identity has been performed or attempted, and otherwise is ignored.</summary>
		public override bool UseDefaultIdentity { get { return true; } }
		protected IEnumerable<IKeyStoreHandle> Stores { get { return _stores.Value; }}
		protected ActionDescriptor[] Actions { get { return _actions.Value; }}
		protected IKeyStoreHandle Current { get; private set; }
		protected KeyStoreListCommand Node { get; private set; }


		/// <summary>
		/// Initializes a new instance of the <see cref="KeyStoreListOperation"/> class with the specified
		/// execution context and operation journal writer.</summary>
		public KeyStoreListOperation(IExecutionContext ec, OperationJournalWriter journal = null)
		: base(ec, journal)
		{
			// Stores and actions are resolved lazily so that Node and Actor, set after
			// construction by WithNode, are available when they are first read.
			_stores = new Lazy<IKeyStoreHandle[]>(() => ValidateStores().ToArray());
			_actions = new Lazy<ActionDescriptor[]>(() => ValidateActions().ToArray());
			return;
		}

		/// <summary>
		/// Associates the specified value with the <see cref="Node"/> operation.</summary>
		/// <returns>
		/// Returns a reference to this <see cref="KeyStoreListOperation"/> instance.</returns>
		public KeyStoreListOperation WithNode(KeyStoreListCommand node)
		{
			Node = node;
			SetActor(node.Actor);
			return this;
		}

		/// <summary>
		/// Executes the command represented by the <see cref="KeyStoreListCommand"/> object.</summary>
		/// <returns>
		/// The return value is the list of results collected from the key-stores. </returns>
		/// <exception cref="ArgumentException">
		/// A requested list kind was not accepted.</exception>
		/// <exception cref="InvalidOperationException">
		/// No key-store was specified and no default key-store is available.</exception>
		public Object Execute()
		{
			// Every requested action runs once per store, so results come grouped by store in
			// action order.
			foreach (IKeyStoreHandle store in Stores)
			{
				try
				{
					// Current passes the store to the parameterless actions; it is cleared in
					// finally so no action can see a stale store after the loop.
					Current = store;

					foreach (ActionDescriptor action in Actions)
						action.Action.Invoke();
				}
				finally { Current = null; }
			}

			return _results;
		}

		private IEnumerable<ActionDescriptor> ValidateActions()
		{
			int count = 0;

			// Kinds are matched without regard to case, but the original text is kept for the
			// descriptor.
			foreach (Object obj in Node.KindsRequested)
			{
				string text = ExpressionConverter.ConvertToString(EC, obj);
				string lower = text.ToLower();

				switch (lower)
				{
				case "keys":
					yield return new ActionDescriptor(() => InquireKeys(false), text);
					break;

				case "certificates":
					yield return new ActionDescriptor(InquireCertificates, text);
					break;

				case "pscm-memory":
					yield return new ActionDescriptor(InquirePscmMemory, text);
					break;

				default:
					throw new ArgumentException("E2456-11: key store " +
							"list kind " + text.Quote() + " was not accepted.");
				}

				++count;
			}

			// With no kinds requested, keys are listed in summary form, unlike an explicit "keys"
			// request.
			if (count == 0)
				yield return new ActionDescriptor(() => InquireKeys(true), "default");
		}

		private List<IKeyStoreHandle> ValidateStores()
		{
			IEnumerable<IKeyStoreHandle> result;

			// Explicit sources take priority; only without them does the actor's own key store
			// serve as the default.
			if (Node.Sources != null && Node.Sources.Any())
				result = Node.Sources.Select(s => SecurityConverter.ConvertToKeyStoreHandle(EC, s));
			else if (Actor != null)
				result = new IKeyStoreHandle[] { Actor.KeyStore };
			else throw new InvalidOperationException(
						"E2356-10: default key-store unavailable, set identity.");

			// Materialized so each source is converted once and conversion errors appear on first
			// access to Stores.
			return result.ToList();
		}


		private void AddResult(Object result)
		{
			_results.Add(result);
		}

		private KeyStoreKeyInfo ConvertToKeyStoreKeyInfo(KeyInfo info)
		{   
			KeyStoreKeyInfo result = new KeyStoreKeyInfo();
			result.KeyID = new SessionIdentifier(info.Key.ID, false);
			result.IsTrusted = info.IsTrusted;
			result.HasPrivate = info.Key.HasPrivate;
			result.Labels = info.Labels.ToSeparatorList(";");
			result.IsShared = info.IsShared;
			result.AllowExport = info.AllowExport;
			result.IsPersisted = info.IsPersisted;
			return result; }

		private KeyStoreCertificateInfo ConvertToKeyStoreCertficateInfo(ICertificate c)
		{   
			KeyStoreCertificateInfo result = new KeyStoreCertificateInfo();
			// Validation against the actor decides whether the key ID is filled; an invalid
			// certificate is still listed, with no key ID.
			c.Validate(Actor);

			if (c.IsValid)
				result.KeyID = c.GetPublicKey().ID.ToBase32();

			result.PrimaryName = c.UPN;
			result.CertificateType = c.GetType().FullName;
			return result; }

		protected delegate void KeyStoreAction(IKeyStoreHandle ks);

		private void InquireKeys(bool showsummary)
		{
			KeyStoreKeyInfoCollection result;
			IKeyStoreHandle store = Current;
			IKeyStoreInfo info = store.GetService<IKeyStoreInfo>();

			result = new KeyStoreKeyInfoCollection();
			result.ID = store.ID;
			result.Implementation = store.Implementation;
			result.Locator = store.Locator;
			result.SummaryOnly = showsummary;
			result.URI = store.URI;
			result.Infos = info.GetKeyInfos().Select(ConvertToKeyStoreKeyInfo).ToArray();
			AddResult(result);
		}

		private void InquireCertificates()
		{
			KeyStoreCertificateInfoCollection result;
			IKeyStoreHandle store = Current;

			result = new KeyStoreCertificateInfoCollection();
			result.Locator = store.Locator;

			result.Certificates = store.GetService<ICertificateCollection>()
					.GetCertificates().Select(
			(c => ConvertToKeyStoreCertficateInfo(c))).ToArray();

			AddResult(result);
		}

		private void InquirePscmMemory()
		{
			// Assembly.Load throws when the adapter is missing, so this kind fails rather than
			// yielding nothing.
			System.Reflection.Assembly pscm = System.Reflection.Assembly.Load("pscm.adapter");
			Type type;

			if (pscm != null && (type = pscm.GetType("PSCM.Adapter.PscmExecutiveProperties")) != null)
				AddResult(new QUASADEX.Commands.StaticPropertyContainer() { StaticType = type });
		}
	}
}
