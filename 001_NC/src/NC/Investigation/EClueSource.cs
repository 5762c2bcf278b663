/*
 * Where a clue came from; Missing is zero and so is the default.
 */
namespace NC.Investigation
{
    public enum EClueSource
    {
        Missing,
        Customer,
        Cop,
        Radio,
        Location,
        Newspaper,
        Driver,
        GasStation
    }
}
