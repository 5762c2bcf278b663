namespace NC.Save
{
    /// <summary>
    /// Newspaper progress from missing to read.
    /// </summary>
    public enum ENewspaperState
    {
        Missing,
        Acquired,
        Read
    }
}
