namespace BRIVOTEC.Storage.Data
{
    /// <summary>
    /// Values of <see cref="Abstract.StorageActionResult.Status"/>: zero is success, 1 a PUT
    /// failure and 5 a GET failure.
    /// </summary>
    public static class StorageDisposition
    {
        public const int Successful = 0;
    }
}
