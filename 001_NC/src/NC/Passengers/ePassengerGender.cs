/*
 * Gender makeups of a passenger party, including pairs and groups; female is zero and so is the
 * default.
 */
namespace NC.Passengers
{
    public enum ePassengerGender
    {
        female,
        female_female,
        group,
        male,
        male_female,
        male_male,
    }
}
