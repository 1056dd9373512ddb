namespace Cube.Interface.Network { public interface IMessageAnnotation { } }
