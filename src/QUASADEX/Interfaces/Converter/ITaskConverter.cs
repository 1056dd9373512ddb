/*
 * Declares resolving an argument to an ITaskSchedulerObject and turning such an object into a
 * TaskStatusResult; only the first needs an IExecutionContext.
 */
using System;

using Common;
using Common.Collections;

using QUASADEX.Commands.Task;
using QUASADEX.Commands.Task.Results;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface ITaskConverter
    {
        ITaskSchedulerObject ConvertToTaskSchedulerObject(IExecutionContext ec, object argument);

        TaskStatusResult ConvertToTaskStatusResult(ITaskSchedulerObject argument);
    }
}
