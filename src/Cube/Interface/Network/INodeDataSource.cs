namespace Cube.Interface.Network { public interface INodeDataSource { object GetReportData(object identifier); } }
