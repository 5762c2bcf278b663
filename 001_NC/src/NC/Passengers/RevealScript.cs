using System.Collections.Generic;
using UnityEngine;

namespace NC.Passengers
{
    [System.Serializable]
    public class Reveal
    {
        public string passenger_name;
        public int passenger_id;

        public string reveal_id;

        public int grdk_reveal_id;
        public int xbox_reveal_id;
        public int ps4_reveal_id;

        // The text of the reveal
        public List<string> text;
        public List<string> title;

        public bool auto = false;               // whether this reveal should be taken from the PILOT's text file
        public bool var = false;                // whether this reveal depends on a variable-count game event (e.g. "You missed X calls!")        
        public bool choice = false;             // whether this reveal depends on the 2 choices (e.g. Both were saved / only passenger was saved)
        public bool random = false;             // whether this reveal should be taken at random from the text file
        public bool or = false;                 // whether this reveal could replace another if requirements are filled

        // The platforms on which this reveal is accessible
        public bool ps4;
        public bool xbox;
        public bool grdk;
        public bool steam;
        public bool gog;
    }

    [CreateAssetMenu(fileName = "Reveals", menuName = "Night Call/Reveals")]
    [System.Serializable]
    public class RevealScript : ScriptableObject
    {
        public List<Reveal> reveals;

        /// <summary>
        /// Linear scan with an exact, case-sensitive match on reveal_id. Null entries are skipped,
        /// the first match wins, and null means none was found.
        /// </summary>
        public Reveal GetRevealByName(string reveal_str)
        {
            foreach (Reveal reveal in this.reveals)
            {
                if (reveal != null && reveal.reveal_id == reveal_str) { return reveal; }
            }

            return null;
        }
    }
}
