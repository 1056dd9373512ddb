using System;

namespace DORLERIA.Content
{
    /// <summary>
    /// Content that knows the times of its file; change sets built from it take them over.
    /// </summary>
    public interface IProvideChangeTime
    {
        DateTime ChangeTime { get; }

        DateTime Incarnation { get; }
    }
}
