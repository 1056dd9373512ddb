namespace Cube.Interface.Network { public enum NetworkAdapterCharacteristic : int { None = 0, WantBroadcast = 1, PublicEndPoint = 2, UsingNAT = 4, UsingART = 8 } }
