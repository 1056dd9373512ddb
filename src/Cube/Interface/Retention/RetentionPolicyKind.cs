namespace Cube.Interface.Retention { [Common.PersistedEnumValuesAttribute] public enum RetentionPolicyKind : int { Unspecified = 0, Anonymous = 1, Individual = 100, Organization = 200 } }
