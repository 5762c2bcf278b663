/*
 * Story tones a passenger can carry; dramatic is zero and so is the default.
 */
namespace NC.Passengers
{
    public enum ePassengerTone
    {
        dramatic,
        funny,
        loser,
        poetic,
        realistic,
        serious,
        touching,
        weird,
    }
}
