namespace Cube.Interface.Security { public interface IAuthenticatedSession { string UPN { get; } } }
