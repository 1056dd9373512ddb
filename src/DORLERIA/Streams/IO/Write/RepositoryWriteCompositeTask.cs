/*
 * Runs a list of write tasks one after another and merges their results into one. Tasks are added
 * with WithTask before the start, and OnStart copies them into a queue. Each finished task's
 * continuation appends that task's segments in order, takes its digest if it has one, and then
 * starts the next task. The first failure completes the composite with that error, and no further
 * task is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using Common;

namespace DORLERIA.Streams.IO.Write
{
    internal class RepositoryWriteCompositeTask : RepositoryWriteTask
    {
        private Queue<RepositoryWriteTask> _queue;

        protected List<RepositoryWriteTask> Tasks { get; }

        public RepositoryWriteCompositeTask()
        {
            Tasks = new List<RepositoryWriteTask>();
        }

        public override string ToDebugString(int depth = 0) 
        {
            StringBuilder strb = new StringBuilder();
            strb.Append(new string(' ',depth)+GetType().Name);
            foreach (RepositoryWriteTask rwt in Tasks) {
                strb.AppendLine();
                strb.Append(rwt.ToDebugString(depth+1));
            }

            return strb.ToString();
        }

        /// <summary>
        /// Only allowed before OnStart has created the queue; returns this so calls can be chained.
        /// </summary>
        public RepositoryWriteCompositeTask WithTask(RepositoryWriteTask argument)
        {
            Check(_queue == null);

            Tasks.Add(argument);

            return this;
        }

        protected override void OnStart()
        {
            Check(_queue == null);

            _queue = new Queue<RepositoryWriteTask>(Tasks);
            TaskTriggerNext();
        }

        /// <summary>
        /// With an empty queue the composite completes with no error, which also happens at once
        /// when no task was added.
        /// </summary>
        private void TaskTriggerNext()
        {
            if (0 < _queue.Count){
                var t = _queue.Dequeue();
                t.Start().ContinueWith(TaskCompleted);
            }
            else {
                SetComplete(null);
            }
        }

        private void TaskCompleted(Task<RepositoryWriteResult> task)
        {
            if (task.Exception == null){
                Result.Segments.AddRange(task.Result.Segments);
                // A later task's digest replaces an earlier one, while a task without a digest
                // leaves the previous value in place.
                if (task.Result.Digest != null) {
                    Result.Digest = task.Result.Digest;
                }

                TaskTriggerNext();
            }
            else {
                SetComplete(task.Exception);
            }
        }

        private void Apply(Task<RepositoryWriteResult[]> tasks)
        {
            if (tasks.Exception == null){
                Result.Segments.AddRange(tasks.Result
                    .SelectMany(e => e.Segments)
                    .ToList());

                Result.Digest = tasks.Result
                    .Where(r => r.Digest != null)
                    .Select(r => r.Digest)
                    .LastOrDefault();
            }

            SetComplete(tasks.Exception);
        }
    }
}
