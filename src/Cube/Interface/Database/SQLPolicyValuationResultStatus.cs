namespace Cube.Interface.Database { public enum SQLPolicyValuationResultStatus : int { ValuationChanged = 1, GenerationChanged = 2 } }
