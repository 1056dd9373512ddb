/*
 * Lists the task command family as a flat type set of nine types: a specifier, the list and status
 * results, TaskCommand, and the trigger, schedule, list, manager-get and cancel commands.
 */
namespace QUASADEX.Configuration.CommandTypeSets {
    using System;
    using Common;
    using QUASADEX.Commands;

    public class TaskCommandTypeSet: ITypeSet {
        public System.Collections.Generic.IEnumerable<Type> GetTypes() => _types;
        /// <summary>
        /// Built once as a static array; GetTypes hands out this same array on every call.
        /// </summary>
        private static readonly Type[] _types = new Type[] {
            typeof(QUASADEX.Commands.Task.Parameters.TaskSpecifier),
            typeof(QUASADEX.Commands.Task.Results.TaskListResult),
            typeof(QUASADEX.Commands.Task.Results.TaskStatusResult),
            typeof(QUASADEX.Commands.Task.TaskCommand),
            typeof(QUASADEX.Commands.Task.TaskTriggerCommand),
            typeof(QUASADEX.Commands.Task.TaskScheduleCommand),
            typeof(QUASADEX.Commands.Task.TaskListCommand),
            typeof(QUASADEX.Commands.Task.TaskManagerGetCommand),
            typeof(QUASADEX.Commands.Task.TaskCancelCommand),
        };
    }
}
