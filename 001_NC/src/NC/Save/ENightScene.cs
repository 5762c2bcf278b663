/*
 * Night scene kinds with explicit values; None is zero and so is the default.
 */
namespace NC.Save
{
    public enum ENightScene
    {
        None    = 0,
        Taxi    = 1,
        Room    = 2
    }
}
