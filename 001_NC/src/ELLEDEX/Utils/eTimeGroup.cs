/*
 * Names three time groups; common is zero and so is the default value.
 */
namespace ELLEDEX.Utils
{
    public enum eTimeGroup
    {
        common,
        map,
        map_ui
    }
}
