/*
 * Serializable data for one investigation clue, with derived flags for showing it as a document
 * and for pinning it to the board.
 */
using System;
using UnityEngine;

namespace NC.Investigation
{
    [Serializable]
    public class InvestigationClue
    {
        public string id = default;
        public string order = default;
        public EClueType type = default;        
        public EClueSource source = default;
        public float cost = default;
        public string source_name = default;
        public string title = default;        
        public string art = default;
        /// <summary>
        /// A document needs art plus either the Document or NewsArticle type or at least one unlock
        /// id.
        /// </summary>
        public bool is_document => string.IsNullOrEmpty(art)==false && (type == EClueType.Document || type == EClueType.NewsArticle || (unlock!=null && unlock.Length>0));
        public bool is_for_gas_station = default;
        public string[] unlock = default;
        public InvestigationSuspectLink[] suspects_links = default;
        public InvestigationVictimLink[] victims_links = default;
        /// <summary>
        /// Any clue that is neither a document nor a point of interest can go on the board.
        /// </summary>
        public bool can_be_on_board => is_document == false && type!=EClueType.POI;

        /// <summary>
        /// Clues stack when their titles match exactly; ids and types are not compared.
        /// </summary>
        public bool CanStackWith(InvestigationClue clue2)
        {
            if (title == clue2.title)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return id + " " + type + " " + source;
        }
    }
}
