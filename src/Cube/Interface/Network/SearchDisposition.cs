namespace Cube.Interface.Network { public enum SearchDisposition : int { Forward = 0, NotFound = 1 } }
