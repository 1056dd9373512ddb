namespace Cube.Interface.Retention { public enum RetentionContentCategory : int { stream = 0, attachment = 1 } }
