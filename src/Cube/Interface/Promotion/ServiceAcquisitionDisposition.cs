namespace Cube.Interface.Promotion { public enum ServiceAcquisitionDisposition : int { ServiceFound = 0, ServiceTypeRequired = 1, ServiceNotFound = 2 } }
