namespace Cube.Interface.Support { public interface IProviderSupport { bool IsSupported(FeatureIdentifier feature); } }
