namespace Cube.Interface.Network { public interface IAnnotationContainer { IMessageAnnotation[] Annotations { get; } } }
