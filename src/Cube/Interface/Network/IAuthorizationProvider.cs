namespace Cube.Interface.Network { public interface IAuthorizationProvider { bool InvalidateRecipient(Address recipient); void SetAuthorization(IMessageWithAuthorization message); } }
