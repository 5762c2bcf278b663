/*
 * Map point-of-interest kinds; MAX follows the last real kind, so it equals their count, which is
 * four.
 */
using NC.Passengers;

namespace NC.Map
{
    public enum EPoIType
    {
        Passenger,
        Room,
        GasStation,
        Investigation,
        MAX,
    }
}
