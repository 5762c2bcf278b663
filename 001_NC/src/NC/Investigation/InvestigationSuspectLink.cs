/*
 * A serializable pairing of a suspect id with an integer score.
 */
using System;

namespace NC.Investigation
{
    [Serializable]
    public struct InvestigationSuspectLink
    {
        public string suspect_id;
        public int score;
    }
}
