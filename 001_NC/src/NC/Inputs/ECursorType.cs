namespace NC.Inputs
{
    /// <summary>
    /// Cursor look a handler asks for.
    /// </summary>
    public enum ECursorType
    {
        regular,
        focused,
        hidden,
    }
}
