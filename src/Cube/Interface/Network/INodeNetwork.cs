namespace Cube.Interface.Network { public interface INodeNetwork { int JournalReplicationMetric { get; } double RouteTTL { get; } } }
