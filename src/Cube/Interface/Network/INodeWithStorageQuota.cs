namespace Cube.Interface.Network { public interface INodeWithStorageQuota { Cube.Interface.Quotas.NodeStorageQuota Quota { get; } } }
