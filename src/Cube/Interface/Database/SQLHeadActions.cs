namespace Cube.Interface.Database { public enum SQLHeadActions : int { None = 0, WantRetentions = 1, WantStorageBindings = 2, AllocateKey = 4 } }
