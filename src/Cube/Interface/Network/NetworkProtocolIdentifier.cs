namespace Cube.Interface.Network { public enum NetworkProtocolIdentifier : int { Unspecified = 0, UDP = 1, TCP = 2, Both = 3, All = 7 } }
