namespace Cube.Interface.Network { public interface INodeContingent { string Contingent { get; } long ConfigurationVersion { get; } bool IsSingular { get; } } }
