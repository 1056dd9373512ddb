/*
 * Runs a list of child read tasks one after another, starting each only when the previous one has
 * finished, and adds their byte counts into its own result. Children are added with WithTask
 * before the start. OnStart copies them into a queue, and each completion continuation dequeues
 * the next child. The first child that faults stops the chain and completes the composite with
 * that exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DORLERIA.Streams.IO.Read;
using DORLERIA.Streams.Segments;

namespace DORLERIA.Streams.IO.Read
{
    /// <summary>
    /// A read task which orchestrates read subtasks.
    /// </summary>
    class RepositoryReadCompositeTask : Abstract.RepositoryReadTask
    {
        #region Properties
        
        protected List<Abstract.RepositoryReadTask> Tasks { get; }

        #endregion Properties

        #region Construction

        public RepositoryReadCompositeTask()
        {
            Tasks = new List<Abstract.RepositoryReadTask>();
        }

        #endregion Construction

        public override string ToDebugString(int depth = 0)
        {
            var sb = new StringBuilder();
            sb.Append(new String(' ', depth) + GetType().Name);
            foreach (var task in Tasks)
            {
                sb.AppendLine();
                sb.Append(task.ToDebugString(depth + 1));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fluent builder; the Check rejects additions once OnStart has created the queue, so the
        /// child list cannot change after the run begins.
        /// </summary>
        public RepositoryReadCompositeTask WithTask(Abstract.RepositoryReadTask task)
        {
            Check(_queue == null);
            Tasks.Add(task);
            return this;
        }

        #region Serial Composite

        Queue<Abstract.RepositoryReadTask> _queue;

        protected override void OnStart()
        {
            Check(_queue == null);
            _queue = new Queue<Abstract.RepositoryReadTask>(Tasks);
            TaskTriggerNext();
        }

        private void TaskTriggerNext()
        {
            // Each child's Start task is chained to TaskCompleted, so children never overlap; an
            // empty queue completes the composite with no error.
            if (0 < _queue.Count)
                _queue.Dequeue().Start().ContinueWith(TaskCompleted);
            else
                SetComplete(null);
        }

        private void TaskCompleted(Task<RepositoryReadResult> task)
        {
            // task.Exception is an AggregateException; once a child faults, no remaining queued
            // child is started.
            if (task.Exception == null)
            {
                Result.Bytes += task.Result.Bytes;
                TaskTriggerNext();
            }
            else SetComplete(task.Exception);
        }

        #endregion Serial Composite

        #region Parallel Composite

        /// <summary>
        /// Completes the composite once all subtasks have completed.
        /// </summary>
        private void TasksCompleted(Task<RepositoryReadResult[]> t)
        {
            Trace(Verbose, "M4300-11: tasks completed ...");
            if (t.Exception == null)
            {
                Result.Bytes = t.Result.Sum(r => r.Bytes);
            }
            Trace(Verbose, "M4300-06: RepositoryReadCompositeTask => " + Result.Bytes + " bytes.");
            SetComplete(t.Exception);
        }

        #endregion Parallel Composite

    }

}
