/*
 * Passenger ethnicity tags, numbered from zero in declaration order, so african is the default.
 */
namespace NC.Passengers
{
    public enum ePassengerEthnicity
    {
        african,
        asian,
        animal,
        arabic,
        caucasian,
        creole,
        indian,
        latino,
        mix,
        native_american
    }
}
