/*
 * Keeps per-path lock entries in a tree and a token-keyed map of acquired lock handles, and drives
 * the entries with a one-second timer. Entry lookup, creation, deletion and removal take the
 * tree's monitor, while the handle map has its own. Each tick copies the entries and calls their
 * OnTick outside the tree lock, logging a warning for any entry that throws.
 */
using System;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Collections.Generic;

using DORLERIA.Collections.Locking;

using Common;
using Common.Stateful;
using Common.Collections;

namespace DORLERIA.Collections
{
	internal class LockManager:StatefulObject,IDisposable
	{
		readonly Tree<LockEntry> _tree;
		readonly Timer _timer;
		/// <summary>
		/// Keyed by handle token: ReportLock adds a handle on acquire and removes it on release,
		/// and IsLockAcquired only checks membership.
		/// </summary>
		readonly Dictionary<string,LockHandle> _activehandles;

		public ICollectionManager Collections { get; }

		public LockManager(ICollectionManager collections)
		{
			Collections=collections??throw new ArgumentNullException(nameof(collections));
			_tree=new Tree<LockEntry>();
			_timer=new Timer(1000.0);
			_activehandles=new Dictionary<string,LockHandle>();
			_timer.Elapsed+=OnTick;
			_timer.AutoReset=true;
			_timer.Start();
			}

		protected override bool ShowEvents => true;

		protected override void Dispose(bool disposing) { _timer.Stop(); _timer.Dispose(); base.Dispose(disposing); }

		public ILockEntry GetEntry(IEnumerable<string> path,bool createif)
		{
			LockEntry result;
			lock (_tree)
				{
				if ((result=_tree.Get(path)) is null && createif) { result=new LockEntry(this,path); _tree.Set(path,result); }
				}
			return result;
			}

		public void SetDeleted(IEnumerable<string> path)
		{
			lock (_tree)
				{
				// GetEntry takes the monitor already held here again, which a C# lock allows on
				// the same thread.
				if (GetEntry(path,false) is LockEntry entry)
					{
					foreach (var handle in entry.QueryActive(null)) { handle.Release(); }
					_tree.Set(path,null);
					}
				}
			}

		public IEnumerable<ILockEntry> GetAllEntries() { lock (_tree) { return _tree.All(null).ToList(); } }

		public bool IsLockAcquired(string token) { lock (_activehandles) return _activehandles.ContainsKey(token); }

		/// <summary>
		/// Clears the node only while it still holds this entry (compared with ==), so a different
		/// entry stored at the same path is left in place.
		/// </summary>
		internal void Remove(LockEntry entry) { lock (_tree) { if (_tree.Get(entry.Segments)==entry) { _tree.Set(entry.Segments,null); } } }

		internal void ReportLock(LockHandle lh,bool acquired)
		{
			lock (_activehandles) { if (acquired) { _activehandles[lh.Token]=lh; } else { _activehandles.Remove(lh.Token); } }
			}

		void OnTick(object sender,ElapsedEventArgs e)
		{
			List<LockEntry> list;
			// Copying first lets entry ticks change the tree without breaking the enumeration, and
			// the lock is not held while they run.
			lock (_tree) { list=_tree.All(null).ToList(); }
			foreach (var lname in list)
				{
				try { lname.OnTick(); } catch (Exception x) { this.Warning(true,"W4333-01: LM tick error: "+x.Message,x); }
				}
			}
		}
	}
