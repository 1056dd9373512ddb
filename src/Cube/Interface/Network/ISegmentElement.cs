namespace Cube.Interface.Network { public interface ISegmentElement { } }
