namespace Cube.Interface.Rest { public enum WaiterReason : int { unspecified = 0, superseeded = 1, timeout = 2, satisfied = 3, error = 4, terminated = 5 } }
