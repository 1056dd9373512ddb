/*
 * Keeps one DataSet loaded from an IFileAccessor and drives its life through an event-queued state
 * machine. The first user request moves Initial to Loading, the loaded set is checked through
 * OnDataSetLoaded, and Ready then runs requests directly while the other busy states park them.
 * Edits reported through SetDataSetModified arm a three-second auto-save that moves Ready to
 * Saving. External file changes move Ready to Synchronizing to merge the file's content, and both
 * paths return to Ready. Three queues hold completion tokens for pending user requests, save
 * waiters and dispose waiters. Dispose saves outstanding edits first, then passes through
 * Disposing to Final.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;

using Common;
using Common.Stateful;

using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using SDC = System.Diagnostics.CodeAnalysis;

namespace DORLERIA.Serialization;




/// <summary>
/// Asynchronously loading, shared and locally-cached
/// representation of a published data-set document.
/// </summary>
/// <typeparam name="D">Type of the mapped data-set.</typeparam>
/// <remarks>
/// <para>
/// The state-machine implemented here aims to provide mapper client's transparent
/// read/write access to its retained dataset, while also ensuring eventual
/// persistency of all applied modifications, and in-time registration of
/// remitted updates.
/// </para>
/// <para>
/// The owning class derived from the dataset mapper will make available
/// the dataset instance retained within the current operational
/// <see cref="State"/> (if any) in its <see cref="DS"/> property:
/// </para>
/// <code>
/// var role = DS.Roles.FindBy(...);
/// role.LastSeen = DateTime.UtcNow;
/// </code>
/// <para>
/// The dataset mapper framework will ensure that any modification reported
/// for the 'live' data-set resources will trigger, a configurable amount of
/// time following the modification, its serialization to the
/// configured <see cref="Accessor"/>.
/// </para>
/// </remarks>
public abstract class DataSetMapper<D> :StatefulObject where D :DataSet
{
   /// <summary>
   /// Entered from Initial on the first user request; entry starts LoadWork, and requests arriving
   /// meanwhile wait in the pending queue.
   /// </summary>
   protected class Loading :StateBase
   {
   }


   /// <summary>
   /// Holds the freshly loaded set while OnDataSetLoaded runs; the file-change subscription is
   /// added only after this state succeeds.
   /// </summary>
   protected class Validating :StateBase, IStateWithDataSet
   {
      public D DataSet { get; }

      public Validating(D ds)
      {
         DataSet = ds;
      }
   }


   /// <summary>
   /// The only state in which user handlers run directly; WasModified stays set until a Saving
   /// state replaces this instance, since a new Ready starts clear unless edits arrived during the save.
   /// </summary>
   protected class Ready :StateBase, IStateWithDataSet
   {
      public bool WasModified { get; set; }
      public D    DataSet     { get; }

      public Ready(D ds)
      {
         DataSet = ds;
      }
   }


   /// <summary>
   /// WasModified records edits made while the write runs and is copied into the following Ready,
   /// so they trigger another auto-save.
   /// </summary>
   protected class Saving :StateBase, IStateWithDataSet
   {
      public bool IsDisposing { get; }
      public bool WasModified { get; set; }
      public D    DataSet     { get; }

      public Saving(Ready previous, bool disposing)
      {
         DataSet = previous.DataSet;
         IsDisposing = disposing;
      }
   }


   /// <summary>
   /// Wraps the Ready it replaced, so that after the merge the same instance, with its WasModified
   /// flag, is restored.
   /// </summary>
   protected class Synchronizing :StateBase, IStateWithDataSet
   {
      public Ready Previous { get; }
      public D DataSet => Previous.DataSet;


      public Synchronizing(Ready ready)
      {
         Previous = ready;
      }
   }


   /// <summary>
   /// Once entered, user requests are rejected and further ErrorEvents are only reported as
   /// unhandled.
   /// </summary>
   protected class Failed :StateBase
   {
      public Exception Error { get; }


      public Failed(Exception error)
      {
         Error = error;
      }
   }


   protected class Disposing :StateBase
   {
   }


   protected class LoadCompleteEvent :EventBase
   {
      public D DS { get; }


      public LoadCompleteEvent(D ds)
      {
         this.DS = ds;
      }
   }


   protected class ValidatedEvent : EventBase
   {
   }


   protected class DataSetModifiedEvent :EventBase
   {
   }


   protected class FileModifiedEvent :EventBase
   {
   }


   protected class ErrorEvent :EventBase
   {
      public Exception Error { get; }


      public ErrorEvent(Exception error)
      {
         Error = error;
      }
   }


   /// <summary>
   /// Waitable so a caller can await the save; completed when the Saving state is left, or at once
   /// if saving is refused.
   /// </summary>
   protected class SaveEvent :WaitableEventTaskBase<int>
   {
   }


   protected class SaveCompletedEvent :EventBase
   {
   }


   protected class SynchronizeCompleteEvent :EventBase
   {
   }


   /// <summary>
   /// Its waiters are completed without error by CancelPending when Failed, Disposing or Final is
   /// entered.
   /// </summary>
   protected class DisposeEvent :WaitableEventTaskBase<int>
   {
   }


   protected class DisposedEvent :EventBase
   {
   }


   protected interface IStateWithDataSet
   {
      D DataSet { get; }
   }


   protected const double AutoSaveTimeout = 3.0; //[s].
   /// <summary>
   /// Set by Dispose before the DisposeEvent is queued. A save completion checks it to go to
   /// Disposing, and a synchronize completion checks it to save remaining edits before disposal.
   /// </summary>
   protected bool WasDisposed;


   public abstract IFileAccessor Accessor { get; }

   protected abstract D CreateDataSet();
   /// <summary>
   /// Null whenever the current state does not implement IStateWithDataSet, such as Loading, Failed
   /// or Disposing, so callers must check it.
   /// </summary>
   public D DS => (State as IStateWithDataSet)?.DataSet;

   protected TimerScheduler Scheduler { get; }
   /// <summary>
   /// When true, every modification in Ready re-arms the auto-save timer instead of only the first
   /// one.
   /// </summary>
   protected virtual bool AutoExtendTimeout => false;




   public DataSetMapper() : base()
   {
      // Timers are keyed by name; only the "auto-save" key is used, and leaving Ready cancels it.
      Scheduler = new TimerScheduler();

      /* Handlers for internal events delivered to the mapper state machine: */

      AddHandler<LoadCompleteEvent>(ProcessLoadComplete);
      AddHandler<DataSetModifiedEvent>(ProcessDataSetModified);
      AddHandler<SaveCompletedEvent>(ProcessSaveComplete);
      AddHandler<FileModifiedEvent>(ProcessFileModified);
      AddHandler<SynchronizeCompleteEvent>(ProcessSynchronizeComplete);
      AddHandler<ValidatedEvent>(ProcessValidated);
      AddHandler<DisposedEvent>(ProcessDisposed);

      /* Handlers for system events delivered by forward-procssors: */

      AddHandler<DisposeEvent>(ProcessDispose);
      AddHandler<ErrorEvent>(ProcessError);

      /* Handlers for user-requests queued by forward-procssors: */

      AddHandler<SaveEvent>(ProcessSave);

      /* Queues holding asynchronous completion token of pending operations: */

      this._pending = new WaitableEventQueue<WaitableEvent>();
      this._disposers = new WaitableEventQueue<DisposeEvent>();
      this._savewaiters = new WaitableEventQueue<SaveEvent>();
   }


   protected virtual bool ShowSummary
   {
      get { return ClassTrace.IsTraceEnabled(typeof(DataSetMapperSummaryTraceFlag)); }
   }


   protected override bool ShowEvents
   {
      get { return ClassTrace.IsTraceEnabled(typeof(DataSetMapperEventsTraceFlag)); }
   }


   protected virtual bool ShowModifications
   {
      get { return ClassTrace.IsTraceEnabled(typeof(DataSetMapperModificationsTraceFlag)); }
   }


   protected virtual bool ShowMergeChanges
   {
      get { return true; }
   }


   protected /*virtual*/ void TraceSummary(string tag, string label, D ds)
   {
      if (ShowSummary)
         Trace
         (true, LogSeverity.Warning, $"{tag}: dataset {ds.DataSetName.Quote()} {label} {ds.Tables.Count} table(s):", ds.Tables.OfType<DataTable>().Select(t => $"- {t.TableName,-30} {t.Rows.Count}").ToSeparatorList("\n"));
   }


   /// <summary>
   /// Unsubscribes from file notifications so no FileModifiedEvent is queued during shutdown, then
   /// waits on the queued DisposeEvent, which may first include a save of outstanding edits.
   /// </summary>
   protected override void Dispose(bool disposing)
   {
      this.WasDisposed = true;

      IFileAccessor accessor = Accessor;
      if (accessor != null)
      {
         accessor.FileModified -= OnAccessorFileModified;
      }

      QueueEvent(new DisposeEvent()).Wait();
   }


   protected virtual void OnDataSetLoaded()
   {
   }




   /// <summary>
   /// Accepts only a boxed int, and DBNull counts as absent. Example: DBNull with optional true
   /// returns defaultvalue, DBNull with optional false throws E4842-09, and a boxed long throws the
   /// E4842-08 type error.
   /// </summary>
   protected int ReadFieldInt32(DataRow row, string key, bool optional = false, int defaultvalue = 0)
   {
   object e = row[key];

      switch (e) {
      case int value:
         return value;
      case DBNull _:
         e = null;
         break;
      }

      if (e != null) {
         throw new ArgumentException($"E4842-08: field {key.Quote()} has type [{e.GetType().Name}], int expected.");
      } else if (!optional){
         throw new ArgumentException($"E4842-09: field {key.Quote()} required.");
      } else {
         return defaultvalue;
      }
   }


   /// <summary>
   /// Assigns only when the stored value is DBNull or differs, so rewriting an equal value leaves
   /// the row untouched. The trace reads the value back after assignment, and the return value
   /// reports whether a write happened.
   /// </summary>
   protected bool WriteField<T>(DataRow row, string colname, T value)
   {
   object colval;
   bool modified = false;

      colval = row[colname];
      if
         (colval is DBNull || !AreFieldValuesEqual(colval, value))
      {
         row[colname] = value;
         Trace
         (ShowModifications, LogSeverity.Information, $"M4934-07: write ({colname}) := {row[colname]}");
         modified = true;
      }

      return modified;
   }


   /// <summary>
   /// Byte arrays compare by content through ByteArrayComparer.CompareS, where 0 means equal; the
   /// argument is cast to byte[], which throws InvalidCastException for any other non-null type.
   /// Other values use the stored value's Equals.
   /// </summary>
   protected bool AreFieldValuesEqual(object colval, object argument)
   {
   bool result = false;

      switch (colval)
      {
      case byte[] arrayOfBytes:   result = ByteArrayComparer.CompareS(arrayOfBytes, (byte[]) argument) == 0;  break;
      default:                    result = colval.Equals(argument);  break;
      }

      return result;
   }




   /// <summary>
   /// Only queues the event; the modified flag and the timer are updated when the machine processes
   /// it, in whatever state it is in then.
   /// </summary>
   protected void SetDataSetModified()
   {
      QueueEvent(new DataSetModifiedEvent());
   }




   [SDC::SuppressMessage("Usage", "SDPS1431: state-parameter shadow declaration", Justification = "Upwards-only overriden declaration for reduced syntactic noise.")]
   protected override void OnEnterState(StateBase snew)
   {
      base.OnEnterState(snew);                  /* may raise events */

      if (snew is Loading)
      {
         LoadWork();                            /* may suspend on file-IO */
      }
      else if (State is Validating)
      {
         ValidateWork();                        /* may raise events */
      }
      else if (State is Ready ready)
      {
         if (ready.WasModified)
         {
            // Re-entering a Ready that still has unsaved edits, carried over from a save or a
            // synchronize, re-arms the auto-save.
            Scheduler.SetTimeout("auto-save", AutoSaveTimeout, () => QueueEvent(new SaveEvent()));
         }

         // Requests parked during Loading, Validating, Saving or Synchronizing are passed back to
         // QueueEvent, so ProcessUserRequest now sees Ready and runs them.
         _pending.Requeue(e => QueueEvent(e));  /* may suspend on handling */
      }
      else if (snew is Saving save)
      {
         SaveWork(save.DataSet);                /* may suspend * file-IO */
      }
      else if (snew is Synchronizing sync)
      {
         SynchronizeWork(sync.DataSet);         /* may suspend * file-IO */
      }
      else if (State is Failed failed)
      {
      Exception error = failed.Error;

         // The warning shows the pruned error, while pending requests are completed with the
         // original exception.
         error = error.PruneToSignificant();
         Warning(true, "W4836-07: dataset mapper failed: " + error.Message, error);

         CancelPending(failed.Error);
      }
      else if (State is Disposing)
      {
         // Pending requests fail with ObjectDisposedException and dispose waiters are released;
         // DisposedEvent then leads to Final.
         CancelPending();
         QueueEvent(new DisposedEvent());       /* may raise events */
      }
      else if (State is Final)
      {
         CancelPending();
      }
   }


   protected override void OnExitState(StateBase sold)
   {
      base.OnExitState(sold);
    
      // Save waiters learn the outcome when Saving is left. A Ready successor means success, a
      // Failed successor passes on its error, and any other successor, including Disposing after a
      // save during disposal, gives E4842-13.
      if (sold is Saving)
      {
      Exception error = null;

         if (State is Failed failed)
         {
            error = failed.Error;
         }
         else if (!(State is Ready))
         {
            error = new ApplicationException("E4842-13: save operation unsuccessful.");
         }

         _savewaiters.Complete(error);
      }
      else if (sold is Ready)
      {
         // Leaving Ready for any reason drops the pending auto-save; re-entering a modified Ready
         // restarts it.
         Scheduler.CancelTimeout("auto-save");
      }
   }


   protected virtual void CancelPending(Exception error = null)
   {
      // The default error means disposal. Pending requests are failed with the given or default
      // error, while dispose waiters always complete without error.
      error = error ?? new ObjectDisposedException("E4836-06: dataset mapper disposed.", innerException: null);

      _pending.Complete(error);
      _disposers.Complete((Exception) null);
   }


   private void ProcessLoadComplete(LoadCompleteEvent e)
   {
      if (State is Loading)
      {
         SetState(new Validating(e.DS));        /* may raise events */
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   private void ProcessValidated(ValidatedEvent e)
   {
      if (State is Validating validating)
      {
         // External changes are watched only after a successful load and validation, so a file
         // change during loading cannot start a synchronize.
         Accessor.FileModified += OnAccessorFileModified;
         SetState(new Ready(validating.DataSet));        /* may raise events */
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   private void ProcessDataSetModified(DataSetModifiedEvent e)
   {
      if (State is Ready ready)
      {
         // The first edit marks Ready modified and arms the timer; later edits keep that deadline
         // unless AutoExtendTimeout is true. Example with the default: edits at 0 s and 2 s
         // produce one save at about 3 s.
         if (!ready.WasModified || AutoExtendTimeout)
         {
            ready.WasModified = true;
            Scheduler.SetTimeout("auto-save", AutoSaveTimeout, () => QueueEvent(new SaveEvent()));
         }
      }
      else if (State is Synchronizing sync)
      {
         // Recorded on the wrapped Ready, so restoring it after the merge re-arms the auto-save.
         sync.Previous.WasModified = true;
      }
      else if (State is Saving saving)
      {
         // Carried into the Ready created when the save completes.
         saving.WasModified = true;
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   private void ProcessFileModified(FileModifiedEvent e)
   {
      if (State is Ready ready)
      {
         SetState(new Synchronizing(ready));    /* may raise events */
      }
      else if (State is Saving)
      {
         /* file modifications during a save operation are ignored */
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   private void ProcessSynchronizeComplete(SynchronizeCompleteEvent e)
   {
      if (State is Synchronizing sync)
      {
         // A disposal requested during a synchronize with unsaved edits was parked; the restored
         // set is now saved in disposing mode.
         if (WasDisposed && sync.Previous.WasModified)
         {
            SetState(new Saving(sync.Previous, disposing: true));      /* may raise events */
         }
         else
         {
            SetState(sync.Previous);               /* may raise events */
         }
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   private void ProcessSave(SaveEvent e)
   {
   bool enqueued = false;
   Exception error = null;

      try
      {
         // A save is accepted only from a modified Ready, which starts it, or while a save runs,
         // which joins it. An unmodified Ready or any other state completes the request with
         // E4842-11.
         if (State is Ready ready && ready.WasModified)
         {
            enqueued = _savewaiters.Enqueue(e);
            SetState(new Saving(ready, disposing: false));      /* may raise events */
         }
         else if (State is Saving)
         {
            enqueued = _savewaiters.Enqueue(e);
         }
         else
         {
            throw new InvalidOperationException($"E4842-11: can not save in state [{State}].");
         }
      }
      catch (Exception e2)
      {
         error = e2;
      }

      // Accepted requests are completed later, when the Saving state is left.
      if (!enqueued)
      {
         e.Complete(error);
      }
   }


   private void ProcessSaveComplete(SaveCompletedEvent e)
   {
      if (State is Saving saving)
      {
         // Edits made during the save go into the new Ready, whose entry re-arms the auto-save;
         // after Dispose the machine moves to Disposing instead.
         if (!WasDisposed)
         {
            SetState(new Ready(saving.DataSet) { WasModified = saving.WasModified });      /* may raise events */
         }
         else
         {
            SetState(new Disposing());    /* may raise events */
         }
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   private void ProcessDispose(DisposeEvent e)
   {
   bool enqueued = false;

      // A running disposal or save is joined, and a modified Ready is saved first. A modified
      // synchronize finishes and then saves through ProcessSynchronizeComplete, and any other
      // non-final state goes straight to Disposing. In Final the request completes at once.
      if (State is Disposing)
      {
         enqueued = _disposers.Enqueue(e);
      }
      else if (State is Saving)
      {
         enqueued = _disposers.Enqueue(e);
      }
      else if (State is Ready ready && ready.WasModified)
      {
         enqueued = _disposers.Enqueue(e);
         SetState(new Saving(ready, disposing: true));      /* may raise events */
      }
      else if (State is Synchronizing sync && sync.Previous.WasModified)
      {
         enqueued = _disposers.Enqueue(e);
      }
      else if (!(State is Final))
      {
         enqueued = _disposers.Enqueue(e);
         SetState(new Disposing());    /* may raise events */
      }

      if (!enqueued)
      {
         e.Complete((Exception) null);
      }
   }


   private void ProcessDisposed(DisposedEvent e)
   {
      if (State is Disposing)
      {
         // Final is set before base.Dispose(true), so the base cleanup runs with the machine
         // already terminal.
         SetState(new Final());
         base.Dispose(true);
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }


   protected void ProcessUserRequest<E>(E e, Func<E, bool> handler) where E :WaitableEvent
   {
   bool enqueued = false;
   Exception error = null;

      try
      {
         // Loading is deferred until the first user request, which then waits in the pending queue
         // like any request made while busy.
         if (State is Initial)
         {
            SetState(new Loading());
         }

         if (State is Loading || State is Saving || State is Validating || State is Synchronizing)
         {
            enqueued = _pending.Enqueue(e);
         }
         else if (State is Ready)
         {
            // The handler returns true when it has finished with the request, which is then
            // completed here; false means the handler keeps it and completes it itself.
            enqueued = InvokeHandler(e, handler);
         }
         else
         {
            // Failed, Disposing and Final reject requests; the error reaches the caller by
            // completing the event.
            throw new InvalidOperationException($"E4836-03: cannot [{e}] in state [{State}].");
         }
      }
      catch (Exception e2)
      {
         error = e2;
      }

      if (!enqueued)
      {
         e.Complete(error);
      }
   }


   private void ProcessError(ErrorEvent e)
   {
      // Only the first error takes effect; an ErrorEvent in Failed or Final is reported as
      // unhandled.
      if (!(State is Failed) && !(State is Final))
      {
         SetState(new Failed(e.Error));
      }
      else
      {
         ReportUnhandledEvent(e);
      }
   }




   private bool InvokeHandler<E>(E e, Func<E, bool> handler) where E :WaitableEvent
   {
   bool enqueued = false;

      try
      {
         enqueued = !handler(e);
      }
      catch (Exception error)
      {
         Warning(true, $"E4836-05: handler for [{e}] failed: {error.Message}", error);
         // Rethrown so ProcessUserRequest completes the request with this error.
         throw error.PreserveStackTrace();
      }

      return enqueued;
   }


   private async Task<D> LoadDataSetFromAccessor()
   {
   D result = CreateDataSet();

      await Accessor.Open(exclusive: false);

      try {
         // An empty file yields the freshly created, empty data set rather than a read error.
         if (0L < Accessor.Content.Length) {
         Stream file = Accessor.Content;

            file.Position = 0;
            result.ReadXml(file);
            // Loaded rows become Unchanged, so GetChanges later reports only edits and merged
            // differences.
            result.AcceptChanges();
            TraceSummary("M4935-19", "loaded", result);
         }
      } finally {
         await Accessor.Close();
      }

      return result;
   }


   private async Task LoadWork()
   {
   D dataset;

      try {
         dataset = await LoadDataSetFromAccessor();
         QueueEvent(new LoadCompleteEvent(dataset));      /* may raise events */
      } catch (Exception error) {
         // A load failure moves the machine to Failed, which fails every pending request.
         QueueEvent(new ErrorEvent(error));               /* may raise events */
      } finally {
         await Accessor.Close();
      }
   }


   private void ValidateWork()
   {
      try {
         OnDataSetLoaded();
         QueueEvent(new ValidatedEvent());                /* may raise events */
      } catch (Exception error) {
         QueueEvent(new ErrorEvent(error));               /* may raise events */
      }
   }


   private async Task SaveWork(D dataset)
   {
   MemoryStream buffer = new MemoryStream();

      try {
         await Accessor.Open(exclusive: false);
         // Serializing to memory before truncating means a WriteXml error leaves the file's
         // previous content in place.
         dataset.WriteXml(buffer);
         buffer.Position = 0;
         Accessor.Content.SetLength(0);
         await buffer.CopyToAsync(Accessor.Content);
         TraceSummary("M4935-19", "saved", dataset);
      } catch (Exception error) {
         error = error.PruneToSignificant();
         Warning(true, "E4842-12: dataset saving error: " + error.Message, error);
         // On failure the ErrorEvent is queued ahead of SaveCompletedEvent, so the machine enters
         // Failed first and the completion then arrives unhandled.
         QueueEvent(new ErrorEvent(error));
      } finally {
         await Accessor.Close();
         buffer.Dispose();
      }

      QueueEvent(new SaveCompletedEvent());
   }


   private async Task SynchronizeWork(D currentdataset)
   {
   D mergedataset;
   Exception error;

      try
      {
         mergedataset = await LoadDataSetFromAccessor();
         // Merge brings in the rows from the file copy; GetChanges then returns every row not
         // Unchanged, local edits included, and only the Mount table is counted and traced.
         currentdataset.Merge(mergedataset);
         {{
         DataTable modified = currentdataset.GetChanges().Tables["Mount"];
         int numberofmodifiedrows = modified.Rows.Count;

         Trace
         (true, LogSeverity.Information, "M5118-03: synchronize found " + numberofmodifiedrows.ToString() + " modification(s) ...");
   
         if (ShowSummary)
         {
            TraceTableDiff(modified);
         }
         }}
         // Clears row states so the next synchronize counts only newer differences.
         currentdataset.AcceptChanges();
      }
      catch (Exception error2)
      {
         // Synchronization errors are only logged, and the machine still returns to its previous
         // Ready.
         error = error2.PruneToSignificant();
         Warning(true, "W5118-02: synchronization error: " + error.Message, error);
      }

      QueueEvent(new SynchronizeCompleteEvent());
   }


   private void TraceTableDiff(DataTable modified)
   {
      foreach (DataRow union in modified.Rows)
      {
      string diff = null;

         foreach (DataColumn column in union.Table.Columns)
         {
            // Added rows have no Original version and deleted rows no Current version, so that
            // side falls back to null. Example: a column X changed from a to b adds the line "X: a
            // → b".
            object original = union.HasVersion(DataRowVersion.Original) ? union[column, DataRowVersion.Original] : null;
            object current = union.HasVersion(DataRowVersion.Current) ? union[column, DataRowVersion.Current] : null;
         
            if (!object.Equals(original, current))
            {
               diff += $"{column.ColumnName}: {original} → {current}\n";
            }
         }

         if (diff != null)
         {
            Trace(ShowMergeChanges, $"M5118-04: mount entry {union["CollectionURI"]} modified:", diff);
         }
      }
   }


   /// <summary>
   /// Raised by the accessor outside the state machine; it only queues an event, which is ignored
   /// while Saving.
   /// </summary>
   private void OnAccessorFileModified(object sender, EventArgs e)
   {
      QueueEvent(new FileModifiedEvent());
   }




   /// <summary>
   /// User requests parked while the mapper is busy; they are re-queued on entering Ready and
   /// failed by CancelPending.
   /// </summary>
   private WaitableEventQueue<WaitableEvent> _pending;
   /// <summary>
   /// Callers awaiting the running save, completed when Saving is left.
   /// </summary>
   private WaitableEventQueue<SaveEvent> _savewaiters;
   /// <summary>
   /// Callers of Dispose, released by CancelPending.
   /// </summary>
   private WaitableEventQueue<DisposeEvent> _disposers;
}
