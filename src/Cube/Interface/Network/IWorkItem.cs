namespace Cube.Interface.Network { public interface IWorkItem { WorkItemPriority Priority { get; } void Process(); } }
