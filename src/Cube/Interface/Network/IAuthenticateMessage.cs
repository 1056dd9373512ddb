namespace Cube.Interface.Network { public interface IAuthenticateMessage { } }
