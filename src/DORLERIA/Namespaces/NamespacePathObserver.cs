/*
 * Buffers changes for one path in a private RootNamespace and delivers them to the subscribed
 * handlers as one NotifyChange event. Queue collects, and Trigger reads the buffered change set,
 * calls the handlers and resets the buffer.
 */
using System.Collections.Generic;
using Common;
using DORLERIA.Changes;
using DORLERIA.Extensions;

namespace DORLERIA.Namespaces {
	internal class NamespacePathObserver {

		RootNamespace _changes;

		public string[] Path { get; private set; }
		public bool IsEmpty {get{ return Handler == null; }}

		public event NamespaceEventHandler Handler;
		private object _lockobj = new object();

		public NamespacePathObserver(string[] path) {
			Path = path; }

		/// <summary>
		/// Returns true only for the first change since the last Trigger, when the buffer is
		/// created, so a caller adds the observer to its trigger list once; each change is written
		/// as a one-element change set.
		/// </summary>
		public bool Queue(Change c) {
			bool result;
			lock (_lockobj) {
				result = _changes == null;
				if(result)
					_changes = new RootNamespace();
				_changes.Write(ChangeSetFactory.CreateChangeSet().WithElement(c), null);
				}
			return result; }

		/// <summary>
		/// Does nothing without handlers or buffered changes; handlers run while the lock is held,
		/// so a concurrent Queue waits until delivery ends and the buffer is cleared.
		/// </summary>
		public void Trigger() {
			if(Handler != null && _changes != null) {
				lock(_lockobj) {
					var cset = _changes.Read();
					Handler(this, new NamespaceEventArgs(NamespaceEventCode.NotifyChange,cset));
					_changes = null;
				}}}}}
