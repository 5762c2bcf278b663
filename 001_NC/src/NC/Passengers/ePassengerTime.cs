/*
 * Times of day for a passenger; evening is zero and so is the default, not morning.
 */
namespace NC.Passengers
{
    public enum ePassengerTime
    {
        evening,
        night,
        morning,
    }
}
