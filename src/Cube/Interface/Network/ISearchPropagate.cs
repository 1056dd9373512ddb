namespace Cube.Interface.Network { public interface ISearchPropagate : ISearchRequest, ISearchMessage, IMessage, IAnnotationContainer { SearchDisposition Disposition { get; } } }
