namespace Cube.Interface.Database { public enum SQLContentDataFormat : int { unspecified = 0 } }
