namespace Cube.Interface.Network { public interface ISearchMessage : IMessage, IAnnotationContainer { byte[] Key { get; } } }
