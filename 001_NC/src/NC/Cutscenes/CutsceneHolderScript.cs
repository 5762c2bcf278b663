/*
 * Asset holding two lists of cutscene scripts, one for in-game use and one for car teleports,
 * chosen by the filter enum. GetCutscene looks one up by key, and GetRandomCutscene picks among
 * entries marked can_be_random. Both log an error and return null when nothing is found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NC.Cutscenes
{
    [CreateAssetMenu(fileName = "NewCutsceneHolder", menuName = ("Night Call/Custcene Holder"))]
    public class CutsceneHolderScript : ScriptableObject
    {
        public enum CutsceneFilter
        {
            in_game,
            car_teleport
        }

        public List<CutsceneScript> ingame_cutscenes;
        public List<CutsceneScript> car_teleport_cutscenes;

        /// <summary>
        /// Returns the asset's own list, not a copy, so a caller that changes it changes the asset.
        /// </summary>
        public List<CutsceneScript> GetFilteredCutscenes(CutsceneFilter filter)
        {
            List<CutsceneScript> list_to_return = null;

            switch(filter)
            {
                case CutsceneFilter.car_teleport:
                    list_to_return = car_teleport_cutscenes; 
                    break;
                case CutsceneFilter.in_game:
                    list_to_return = ingame_cutscenes;  
                    break;  
                default:
                    list_to_return = null;
                    Debug.LogError("Couldn't find cutscene list.");
                    break;
            }

            return list_to_return;
        }

        public CutsceneScript GetCutscene(string key, CutsceneFilter filter = CutsceneFilter.in_game)
        {
            List<CutsceneScript> list = GetFilteredCutscenes(filter);

            if(list == null || list.Count == 0)
            {
                Debug.LogError("Cutscene asked on empty cutscene holder.");
                return null;
            }

            // Both sides are lowercased, so the match ignores case, and with duplicate keys the
            // first entry in list order wins.
            key = key.ToLower();

            for(int ii = 0; ii < list.Count; ++ii)
            {
                if(list[ii].key.ToLower() == key)
                {
                    return list[ii];
                }
            }

            Debug.LogError("Couldn't find cutscene [" + key + "] with filter [" + filter.ToString() + "]");
            return null;
        }

        public CutsceneScript GetRandomCutscene(CutsceneFilter filter = CutsceneFilter.in_game)
        {
            // Copied so the removals below leave the asset's list untouched.
            List<CutsceneScript> l_filtered_cutscenes = new List<CutsceneScript>(GetFilteredCutscenes(filter));

            if (l_filtered_cutscenes != null && l_filtered_cutscenes.Count != 0)
            {
                // Walking backwards keeps RemoveAt from shifting entries that have not been
                // checked yet.
                for (int i = l_filtered_cutscenes.Count - 1; i >= 0; i--)
                {
                    if (!l_filtered_cutscenes[i].can_be_random)
                    {
                        l_filtered_cutscenes.RemoveAt(i);
                    }
                }

                if (l_filtered_cutscenes.Count == 0)
                    return null;

                // Scales Random.value by the count and truncates: with three candidates, a value
                // of 0.5 gives index 1.
                return l_filtered_cutscenes[(int)(Random.value * l_filtered_cutscenes.Count)];
            }

            return null;
        }
    }
}
