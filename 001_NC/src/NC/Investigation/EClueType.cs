/*
 * Clue kinds; Missing is zero and so is the default, and FAKE_POI and FAKE are ordinary members.
 */
namespace NC.Investigation
{
    public enum EClueType
    {
        Missing,
        Guess,
        Document,
        Clue,
        POI,
        RadioNews,
        RadioShow,
        NewsArticle,
        Rumor,
        CustomerFact,
        CustomerVision,
        FAKE_POI,
        FAKE
    }
}
