/*
 * Holds a serializable victim record with an id, bio and name, plus a separate struct that pairs a
 * victim id with an integer score.
 */
using System;

namespace NC.Investigation
{
    [Serializable]
    public struct InvestigationVictim
    {
        public string id;                                           // common id
        public string bio;                                          // i18n biography for victim
        public string name;
    }

    [Serializable]
    public struct InvestigationVictimLink
    {
        public string victim_id;
        public int score;
    }
}
