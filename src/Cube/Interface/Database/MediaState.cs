namespace Cube.Interface.Database { public enum MediaState : int { Undefined = 0, Frozen = 1, Writable = 2, Failed = 9, Unknown = 13 } }
