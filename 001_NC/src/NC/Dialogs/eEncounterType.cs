/*
 * Kinds of encounter; none is zero and so is the default value.
 */
namespace NC.Dialogs
{
    public enum eEncounterType
    {
        none,
        met,
        played
    }
}
