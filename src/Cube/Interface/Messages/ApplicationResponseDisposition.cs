namespace Cube.Interface.Messages { [Common.PersistedEnumValuesAttribute] public enum ApplicationResponseDisposition : int { noeffect = 0, successful = 1, authenticate = 2, witherrors = 3 } }
