/*
 * Price levels starting at one, so zero, the default value, matches no member.
 */
namespace NC.GasStation
{
    public enum EGasStationPrices
    {
        Low = 1,
        Regular = 2,
        High = 3,
    }
}
