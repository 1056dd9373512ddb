namespace Cube.Interface.Network { public interface ISearchRequest : ISearchMessage, IMessage, IAnnotationContainer { } }
