/*
 * How a passenger calls for a ride, with explicit values; any is zero and so is the default.
 */
namespace NC.Passengers
{
    public enum ePassengerCallType
    {
        any = 0,
        phone = 1,
        pedestrian = 2,
    }
}
