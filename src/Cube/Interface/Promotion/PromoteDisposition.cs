namespace Cube.Interface.Promotion { public enum PromoteDisposition : int { unmodified = 0, accepted = 1, rejected = 2, failed = 3, updated = 4 } }
