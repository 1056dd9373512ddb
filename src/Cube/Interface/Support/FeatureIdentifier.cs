namespace Cube.Interface.Support { public enum FeatureIdentifier : int { GetRange = 1, DoNotHEADBeforePUT = 2 } }
