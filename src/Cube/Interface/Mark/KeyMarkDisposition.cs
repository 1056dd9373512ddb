namespace Cube.Interface.Mark { public enum KeyMarkDisposition : int { CompletedSuccessfully = 0, InProgress = 1, NotHandled = 2, NoEffect = 3, ContentWriteFailed = 4, NotApplicable = 5 } }
