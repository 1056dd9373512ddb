namespace Cube.Interface.Network { public interface ISearchResult : ISearchMessage, IMessage, IAnnotationContainer { } }
