namespace Cube.Interface.Network { public enum RouteOptions : int { None = 0, RequirePersistent = 1, PreferTCP = 2, PreferUDP = 4, AdapterOnly = 8, WantLogical = 16, Silent = 32768 } }
