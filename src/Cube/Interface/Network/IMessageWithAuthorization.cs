namespace Cube.Interface.Network { public interface IMessageWithAuthorization : IMessage, IAnnotationContainer { AuthorizationTicket Ticket { get; set; } } }
