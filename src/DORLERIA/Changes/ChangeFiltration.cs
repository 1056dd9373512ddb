/*
 * Copies a change set by walking its change tree depth-first with an explicit stack, so handlers
 * can drop, replace or prune each change. Each stack entry pairs an enumerator over one level's
 * children with the container that collects their copies. The before step decides whether a change
 * is descended into at all. Once a change's children are exhausted, the after step decides whether
 * its rebuilt copy is added to its parent.
 */
namespace DORLERIA.Changes
{
    using DORLERIA.Extensions;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ChangeFiltration
    {
        public event ChangeSetFilterHandler OnFilterBefore;
        public event ChangeSetFilterHandler OnFilterAfter;

        public ChangeSet Copy(ChangeSet input)
        {
            ChangeSetFilterArgs e;

            var cs = new ChangeStack();
            var retset = input.CloneHeader();

            cs.Push(new StackEntry(input.Elements, retset));

            e = new ChangeSetFilterArgs();
            e.ChangeSet = input;

            // One ChangeSetFilterArgs object is reused for every callback, so a handler must copy
            // anything it wants to keep.
            do
            {
                var se = cs.Peek();

                if (se.It.MoveNext())
                {
                    var c = se.It.Current;

                    e.Change = c;
                    // Path is a deferred query over the live stack and ends with the current
                    // change's name. Ancestors is materialized nearest parent first: for change c
                    // under a/b it is [b, a].
                    e.Path = cs.Path;
                    e.Ancestors = cs.Skip(1).Select(s => s.It.Current).ToList();
                    e.DisableRecurse = false;

                    if (TriggerFilterBefore(e))
                    {
                        if (!e.DisableRecurse)
                        {
                            // Children are taken from the original c even if a handler replaced
                            // e.Change. Only changes pushed here later reach OnFilterAfter and can
                            // be added to the copy.
                            cs.Push(new StackEntry(c.Elements, e.Change.Clone(null)));
                        }
                    }
                }
                else
                {
                    cs.Pop();

                    if (cs.Any())
                    {
                        e.Path = cs.Path;
                        e.Ancestors = cs.Skip(1).Select(s => s.It.Current).ToList();
                        // The popped entry's Result is the rebuilt copy of the change whose
                        // children just ran out; the root entry holds the ChangeSet and is never
                        // cast, because popping it empties the stack.
                        e.Change = (Change)se.Result;
                        e.DisableRecurse = false;

                        if (TriggerFilterAfter(e))
                        {
                            cs.Peek().Result.AddElement(e.Change);
                        }
                    }
                }
            }
            while (cs.Any());

            return retset;
        }

        protected virtual Boolean TriggerFilterBefore(ChangeSetFilterArgs e)
        {
            OnFilterBefore?.Invoke(this, e);
            // A handler drops the change by setting e.Change to null.
            return e.Change != null;
        }

        protected virtual Boolean TriggerFilterAfter(ChangeSetFilterArgs e)
        {
            OnFilterAfter?.Invoke(this, e);
            return e.Change != null;
        }

        private class ChangeStack : Stack<StackEntry>
        {
            public IEnumerable<String> Path => this.Reverse().Select(e => e.Name);
        }

        private class StackEntry
        {
            public readonly IEnumerator<Change> It;
            public IChangeContainer Result;

            public StackEntry(IEnumerable<Change> input, IChangeContainer result)
            {
                It = input.GetEnumerator();
                Result = result;
            }

            public String Name => It.Current?.Name;
        }
    }
}
