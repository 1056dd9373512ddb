namespace DORLERIA.Changes
{
    /// <summary>
    /// Kinds a user sees as files and folders, and kinds that hold elements.
    /// </summary>
    public static class TemplateExtensions
    {
        public static bool IsContainer(this Template kind) => kind == Template.directory || kind == Template.Root || kind == Template.Reference;

        public static bool IsUserVisible(this Template kind) => kind == Template.file || kind.IsContainer();

        public static bool IsUserVisible(this Change change) => change != null && change.Kind.IsUserVisible();

        public static bool CanHaveContent(this Template kind) => kind == Template.file || kind == Template.attribute || kind == Template.AttributeFile;

        public static bool IsFile(this Change change) => change.Kind == Template.file;
    }
}
