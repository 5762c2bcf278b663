/*
 * Three cursor looks; all the other names are aliases that share those same three values.
 */
namespace NC.Inputs
{
    public enum ECursorType
    {
        regular,
        focused,
        hidden,
        pointer = focused, action = focused, clickable = focused, Hand = focused,
        idle = regular, unclickable = regular, Default = regular,
    }
}
