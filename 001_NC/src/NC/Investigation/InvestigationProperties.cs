/*
 * Editor asset listing the investigations that scenarios can load, the investigation used in
 * freeroam, difficulty scalings and desk item prefabs. The accessors are linear lookups that
 * return the first exact match.
 */
using System.Linq;
using NC.Game;
using UnityEngine;

namespace NC.Investigation
{
    /// <summary>
    /// Investigation properties.
    /// </summary>
    [CreateAssetMenu(fileName = "InvestigationProperties", menuName = "Night Call/Investigation/Properties")]
    public class InvestigationProperties : ScriptableObject
    {
        #region ATTRIBUTES & PROPERTIES


        /// <summary>
        /// Investigations that can be loaded by scenario.
        /// </summary>
        public InvestigationScript[] investigations;

        /// <summary>
        /// Investigation used for freeroaming.
        /// </summary>
        public InvestigationScript freeroam_investigation;


        /// <summary>
        /// Difficulty scaling.
        /// </summary>
        public DifficultyScript[] difficulties;
        

        #endregion

        /// <summary>
        /// Scans desk_items_prefabs in order and returns the first whose art_id equals art, or
        /// default(DeskItemPrefab) when none matches.
        /// </summary>
        public DeskItemPrefab GetPrefabForDeskItem(string art)
        {

            foreach(DeskItemPrefab prefab in desk_items_prefabs)
            {

                if(prefab.art_id == art)
                {

                    return prefab;

                }

            }
            return default(DeskItemPrefab);

        }

        #region ACCESSOR

        public InvestigationScript GetInvestigation(string id)
		{
			// Uses ordinal, case-sensitive string equality, unlike the lowercased keys in
			// InvestigationManager; returns the default value when no id matches.
			return investigations.FirstOrDefault(i => i.id == id);
		}

        public DeskItemPrefab[] desk_items_prefabs;


        #endregion
    }
}
