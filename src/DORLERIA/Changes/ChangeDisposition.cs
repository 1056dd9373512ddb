namespace DORLERIA.Changes
{
    /// <summary>
    /// What a write did to a change. Values from modified up mark the ancestors modified.
    /// </summary>
    public enum ChangeDisposition
    {
        unchanged = 0,
        modified,
        Replace,
        Removed,
    }
}
