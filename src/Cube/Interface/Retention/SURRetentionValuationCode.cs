namespace Cube.Interface.Retention { [Common.PersistedEnumValuesAttribute] public enum SURRetentionValuationCode : int { NotValuated = 0, Retain = 1, Discard = 2 } }
