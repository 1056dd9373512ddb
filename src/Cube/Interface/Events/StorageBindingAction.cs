namespace Cube.Interface.Events { public enum StorageBindingAction : int { Write = 0 } }
