namespace Cube.Interface.Network { public enum AdapterChannelOptions : int { none = 0, persistent = 1, usetcp = 2 } }
