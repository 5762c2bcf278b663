/*
 * Spots in the room; none is zero and so is the default value.
 */
namespace NC.Room
{
    public enum ERoomSpot
    {
        none,
        bed,
        desk,
        board,
    }
}
