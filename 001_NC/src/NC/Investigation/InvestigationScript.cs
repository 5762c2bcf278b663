/*
 * Asset holding one investigation's setup: suspects, victims, clues, points of interest, the
 * killer and dialog variables. GetClue finds a clue by id.
 */
using NC.Dialogs;
using NC.Passengers;
using Prompter.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Investigation
{
    [CreateAssetMenu(fileName = "Investigation", menuName = "Night Call/Investigation/Investigation")]
    public class InvestigationScript : ScriptableObject
    {
        public string id = default;
        public string title = default;
        public string description = default;
        public Sprite thumbnail = default;

        public InvestigationSuspect[] suspects = default;
        public InvestigationVictim[] victims = default;
        public InvestigationClue[] clues = default;
        public InvestigationPoI[] points_of_interests = default;
        public EKillerName killer_identity = default;
        public DialogObjectScript cop_ending_dialog = default;

        public List<DialogVariable> dialog_variables = default;

        public InvestigationClue GetClue(string key)
        {
            // The key is lowercased and trimmed but stored ids are compared as they are, so only
            // ids kept lowercase without outer spaces can match. Returns the first match, or null
            // if none.
            key = key.ToLower().Trim();
            foreach (InvestigationClue clue in clues)
            {
                if(clue.id==key)
                {
                    return clue;
                }
            }
            return null;
        }
    }

    [Serializable]
    public struct InvestigationSuspect
    {
        public string id;
        public string bio;
        public string name;
        public PassengerObjectScript passenger;
        public bool is_killer;
        /// <summary>
        /// A suspect entry counts as set once a passenger asset is assigned.
        /// </summary>
        public bool is_set => passenger != null;

        public override string ToString()
        {
            return id + " - " + name + (is_killer? " (KILLER)" : string.Empty);
        }
    }
}
