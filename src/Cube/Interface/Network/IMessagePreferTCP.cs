namespace Cube.Interface.Network { public interface IMessagePreferTCP { } }
