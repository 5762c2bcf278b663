/*
 * Three newspaper states; the other names are aliases, with COMPLETE equal to Read.
 */
namespace NC.Save
{
    public enum ENewspaperState
    {
        Missing,
        Acquired,
        Read,
        NotPresent = Missing, NotTaken = Missing, DROPPED = Missing, COMPLETE = Read
    }
}
