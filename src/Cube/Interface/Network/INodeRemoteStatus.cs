namespace Cube.Interface.Network { public interface INodeRemoteStatus { NodeQualityCollection GetRemoteQuality(); } }
