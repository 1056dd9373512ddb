namespace Cube.Interface.Network { public interface IKeyMarkMessage : IMessage, IAnnotationContainer { } }
