/*
 * Stores a per-principal copy of a key as attachments under one anchor key in a Cube provider, one
 * attachment per principal key ID for each content type. Update first rebuilds an in-memory map
 * from the stored attachments. It then either creates a new key for all principals or reuses the
 * owner's stored copy for principals who lack one, and merges the resulting cryptograms into the
 * map. CommitUpdate then detaches entries no longer wanted and attaches new ones. The map and
 * content type are instance state that only Update sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using QUASADEX;
using QUASADEX.Extensions;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Exceptions;
using QUASADEX.Security;
using QUASADEX.Commands.Security;
using Security;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.StereoTypes;

namespace QUASADEX.Security
{
	internal class CubeKeyDistributionManager
	{
		Cube.Interface.IProvider _provider;

		byte[] _key;

		/// <summary>
		/// Maps principal key ID to its entry. Present means an attachment is stored; Set means the
		/// entry should exist after the current update.
		/// </summary>
		Dictionary<string, KeyDistributionStatus> _dict;

		string _ct;

		ISecurityPrincipal _owner;

		protected IStreamConverter StreamConverter { get { return Common.ObjectFactory.GetService<IStreamConverter>(); } }

		public bool FoundEncryptionKey { get; private set; }

		public bool FoundSignatureKey { get; private set; }

		/// <summary>
		/// The owner defaults to null, but Update reads its KeyID, so updates need an owner.
		/// </summary>
		public CubeKeyDistributionManager(Cube.Interface.IProvider provider, byte[] anchorkey, ISecurityPrincipal owner = null)
		{
			_provider = provider;
			_key = anchorkey;
			_owner = owner;
		}

		void Trace(string format, params object[] args)
		{
			Common.Log.Debug("[CubeKDM] " + format, args);
		}

		/// <summary>
		/// This is a lazy iterator, so records are read and the Found flags set only as the result
		/// is enumerated; those flags are never reset. Records without an index, or of another
		/// content type, are skipped.
		/// </summary>
		public IEnumerable<KeyDistributionStatus> QueryStatus(string ct)
		{
			Cube.Interface.AttachmentQuery q = new Cube.Interface.AttachmentQuery() { ContentTypes = new[] { ct } };

			foreach (Cube.Interface.AttachmentRecord record in _provider.Query(_key, q))
			{
				if (record.Index != null)
				{
					if (ct == record.ContentType)
					{
						KeyDistributionStatus kds = new KeyDistributionStatus();

						kds.ContentKey = record.ContentKey;
						kds.KeyID = record.Index;
						kds.Present = true;
						kds.ContentType = record.ContentType;

						if (ct == "x-quasadex/key-icyve43t")
						{
							FoundEncryptionKey = true;
						}
						else
						if (ct == "x-quasadex/key-ipgtchui")
						{
							FoundSignatureKey = true;
						}

						yield return kds;
					}
				}
			}
		}

		public KeyDistributionStatusCollection QueryCollection(string ct)
		{
			var r = new KeyDistributionStatusCollection()
			{
				ContentType = ct,
				Items = QueryStatus(ct).ToArray()
			};

			return r;
		}

		/// <summary>
		/// Example: stored entries A (owner), B and C, with principals B and D. A is found, so its
		/// copy is reused and marked Set. B is marked Set by the filter, and only D is encrypted.
		/// Commit keeps A and B, detaches C and attaches D: 1 attached, 1 detached.
		/// </summary>
		public KeyDistributionStatusCollection Update(IExecutionContext ec, string ct, IEnumerable<ISecurityPrincipal> principals)
		{
			InitializeUpdate(ct);

			PopulateExisting();

                        EncryptionResult er;

                        EncryptionCryptogram agram;
                        // The owner's stored copy is reused when present. Otherwise a new key is
                        // made for every given principal, and AddCryptograms replaces their
                        // existing entries.
                        bool reencrypt; reencrypt = !TryGetCryptogram(_owner.KeyID, out agram);

                        if (reencrypt)
                        {
                            Common.Log.Debug("creating a new '{0}' key for owner {1} ...", ct, _owner);

                            var cr = new EncryptionCreateCommand()
                            {
                                Sender = _owner,
                                Recipients = principals.OfType<object>().ToList()
                            };

                            er = (EncryptionResult)ec.Target.Execute(cr);
                        }
                        else
                        {
                            AddCryptograms(ec, new[] { agram });

                            // only principals with no cryptogram..
                            //
                            var x = principals.Where(r => !IsCryptogramPresent(r));

                            var ce = new EncryptionCreateCommand()
                            {
                                Sender = _owner,
                                Recipients = x.OfType<object>().ToList()
                            };

                            er = (EncryptionResult)ec.Target.Execute(ce);
                        }

                        AddCryptograms(ec, er.Cryptograms);

			return CommitUpdate();
		}

		private void InitializeUpdate(string ct)
		{
			_dict = new Dictionary<string, KeyDistributionStatus>();
			_ct = ct;
		}

		private void PopulateExisting()
		{
			// Only the first record for each key ID is kept; later duplicates are ignored.
			foreach (KeyDistributionStatus d in QueryStatus(_ct))
			{
				if (!_dict.ContainsKey(d.KeyID))
				{
					_dict.Add(d.KeyID, d);
				}
			}
		}

		private bool TryGetStatus(string keyid, out KeyDistributionStatus status)
		{
			bool b = _dict.TryGetValue(keyid, out status);
			return b;
		}

		private bool TryGetCryptogram(string keyid, out EncryptionCryptogram cryptogram)
		{
			cryptogram = null;
			KeyDistributionStatus status;

			if (!TryGetStatus(keyid, out status) || status.Present == false)
			{
				return false;
			}

			// The stored attachment stream itself becomes the cryptogram's data, addressed to the
			// owner.
			Stream s = _provider.Get(status.ContentKey);

			var sourcefactory = Common.ObjectFactory.GetService<ISecurityKeySourceFactory>();

			var source = sourcefactory.CreateStaticEncryptionKeySource(_owner, s);

			cryptogram = new EncryptionCryptogram();
			cryptogram.Recipient = _owner;
			cryptogram.Data = s;

			return true;
		}

		private bool IsCryptogramPresent(object recipient)
		{
			ISecurityPrincipal p = (ISecurityPrincipal)recipient;
			string keyid = p.KeyID;

			KeyDistributionStatus status;

			if (!TryGetStatus(keyid, out status) || status.Present == false)
			{
				return false;
			}

			status.Set = true;
			status.Principal = p;

			return true;
		}

		private void AddCryptograms(IExecutionContext ec, IEnumerable<EncryptionCryptogram> eclist)
		{
			foreach (var ecr in eclist)
			{
				if (ecr.Recipient is ISecurityPrincipal)
				{
					ISecurityPrincipal recipient = (ISecurityPrincipal)ecr.Recipient;
					string keyid = recipient.KeyID;

					KeyDistributionStatus status;

					if (_dict.TryGetValue(keyid, out status))
					{
						// a stored entry of another principal met here carries a newly created key: replace it.
						if (status.Present && keyid != _owner.KeyID)
						{
							Cube.Interface.AttachmentIdentifier i = new Cube.Interface.AttachmentIdentifier();

							i.AnchorKey = _key;
							i.ContentKey = status.ContentKey;
							i.ContentType = status.ContentType;
							i.Index = status.KeyID;

							Trace("DETACH keyid {0}", status.KeyID);

							// The old attachment is detached immediately, not at commit. Clearing
							// Present while Set is true makes CommitUpdate attach the new content
							// under the same key ID.
							_provider.Detach(i);

							status.Present = false;
							status.Principal = recipient;
							status.ContentKey = _provider.Put(StreamConverter.ConvertToStream(ec, ecr.Data, false));
						}

						status.Set = true;
					}
					else
					{
						// A new key ID's content is stored now and attached at commit, because the
						// entry has Set but not Present.
						status = new KeyDistributionStatus();

						status.Principal = recipient;

						status.KeyID = recipient.KeyID;
						status.Set = true;
						status.ContentType = _ct;

						Stream reopen = StreamConverter.ConvertToStream(ec, ecr.Data, false);

						status.ContentKey = _provider.Put(reopen);

						_dict.Add(recipient.KeyID, status);
					}
				}
				else
				{
					// Cryptograms processed before a failing one keep their changes, including
					// stored and detached attachments.
					throw new ControllerArgumentException(this, "unable to derive key identifier from [" + ecr + "].", 232);
				}
			}
		}

		/// <summary>
		/// Must follow Update on the same instance, because it reads the map and content type that
		/// Update set.
		/// </summary>
		public KeyDistributionStatusCollection CommitUpdate()
		{
			KeyDistributionStatusCollection collection = new KeyDistributionStatusCollection();

			collection.ContentType = _ct;

			foreach (KeyDistributionStatus status in _dict.Values)
			{
				// Stored but not wanted: detached. Wanted but not stored: attached, readable by
				// the recipient's name only. Stored and wanted: kept.
				if (status.Present && status.Set == false)
				{
					Cube.Interface.AttachmentIdentifier i = new Cube.Interface.AttachmentIdentifier();

					i.AnchorKey = _key;
					i.ContentKey = status.ContentKey;
					i.ContentType = status.ContentType;
					i.Index = status.KeyID;

					Trace("DETACH keyid {0}", status.KeyID);

					_provider.Detach(i);

					collection.DetachCount++;
				}
				else
				if (status.Present == false && status.Set)
				{
					Cube.Interface.AttachmentParameters p = new Cube.Interface.AttachmentParameters();

					p.ContentKey = status.ContentKey;
					p.ContentType = _ct;
					p.Index = status.KeyID;

					ISecurityPrincipal recipient = (ISecurityPrincipal)status.Principal;

					Cube.Interface.AccessControl anyac = new Cube.Interface.AccessControl()
					{
						Readers = new[] { recipient.Name }
					};

					p.Access = anyac;

					Trace("ATTACH keyid {0}", status.KeyID);

					_provider.Attach(_key, p);

					collection.AttachCount++;
				}
				else
				{
					Trace("keep keyid {0} unmodified.", status.KeyID);
				}
			}

			// Items lists every entry, including detached ones, with the flags as they stood
			// before the commit.
			collection.Items = _dict.Values.ToArray();

			Trace("key distribution update commited type '{0}': {1} attached, {2} detached.", collection.ContentType, collection.AttachCount, collection.DetachCount);

			return collection;
		}
	}
}
