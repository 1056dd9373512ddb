namespace Cube.Interface.Messages { [Common.PersistedEnumValuesAttribute] public enum ApplicationIndicationCode : int { unspecified = 0, sessionClosing = 1 } }
