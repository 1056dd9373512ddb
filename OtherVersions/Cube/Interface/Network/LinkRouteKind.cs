namespace Cube.Interface.Network { public enum LinkRouteKind : int { Adapter = 0, Node = 1, Local = 16, Logical = 32, LocalAdapter = 16, LocalNode = 17 } }
