namespace Cube.Interface.Network { public interface IOperationHostAuthentication { bool ReportAuthenticationFailed(IMessageAuthenticationError message, IOperation operation); } }
