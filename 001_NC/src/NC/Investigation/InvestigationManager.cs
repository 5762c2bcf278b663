/*
 * Singleton that ties the loaded save slot to an investigation definition from the configurator
 * and records progress in that save: unlocked clues and PoIs, analysis, visits, board states and
 * positions, and suspect states. Awake registers for save slot loads and refreshes at once if a
 * slot is already loaded. Keys are lowercased before they are stored and before lookups. Most
 * accessors read SaveManager.instance.current_save directly and expect a loaded slot.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using NC.Save;
using System;
using NC.Game;
using NC.Map;
using NC.Narrative;
using NC.Room;
using NC.UI;

namespace NC.Investigation
{
    /// <summary>
    /// Register investigation stuf.
    /// </summary>
    public class InvestigationManager : MonoBehaviour
    {
        #region ATTRIBUTES & PROPERTIES

        /// <summary>
        /// Current Investigation.
        /// </summary>
		InvestigationScript _investigation;
		/// <summary>
		/// Read-only from outside; only RefreshCurrentInvestigation assigns the backing field.
		/// </summary>
		public InvestigationScript investigation { get { return _investigation; } }

        /// <summary>
        /// Event ref
        /// </summary>
        public Action OnInvestigationLoaded;

		/// <summary>
		/// Singleton.
		/// </summary>
		static InvestigationManager _instance;
		public static InvestigationManager instance
		{
			get
			{
				// Outside play mode the getter logs and returns null rather than the stored
				// instance.
				if(!Application.isPlaying)
				{
					Debug.LogError("Current Investigation is only accessible ingame when save slot is loaded.");
					return null;
				}

				return _instance;
			}
			private set
			{
				_instance = value;
			}
		}
		#endregion
		
		#region UNITY CALLS

		void Awake()
		{
			if (instance != null && instance != this)
			{
				// Only this component is destroyed, not its GameObject; its OnDestroy then removes
				// a handler that was never added, which has no effect on a C# event.
				Destroy(this);
			}
			else
			{
				instance = this;

                SaveManager.OnSaveSlotLoaded += OnSaveSlotLoaded;

                // If the slot was loaded before this Awake ran, the load event has already fired,
                // so the refresh is done here instead.
                if(SaveManager.IsLoaded)
                {
                    RefreshCurrentInvestigation();
                }
            }
		}
        
        void OnDestroy()
        {
            // Unsubscribes from the static event so a destroyed manager is no longer called when
            // later slots load.
            SaveManager.OnSaveSlotLoaded -= OnSaveSlotLoaded;
        }

        #endregion

        #region MAIN

		void OnSaveSlotLoaded(SaveSlot slot)
		{
			RefreshCurrentInvestigation();
		}

		/// <summary>
		/// Starts a new investigation on the current save slot and saves it.
		/// </summary>
		public void InitInvestigation(InvestigationScript investigation, EDifficulty difficulty, Action callback = null)
		{
			SaveSlot save = SaveManager.instance.current_save;

			// With no current save nothing is written, and the callback is never invoked.
			if (save != null)
			{
				save.InitInvestigation(investigation, difficulty);
				save.SanityChecks();
				
				// The refresh and the caller's callback run only once the save has completed.
				SaveManager.instance.Save(() => {
					RefreshCurrentInvestigation();
				
					callback?.Invoke();
				});
			}
		}

		/// <summary>
		/// Refreshes the current investigation based on save.
		/// </summary>
		public void RefreshCurrentInvestigation()
		{
            if (SaveManager.IsLoaded)
            {
                if (SaveManager.instance.current_save.is_freeroaming)
                {
                    // Freeroam always uses the freeroam investigation and raises
                    // OnInvestigationLoaded on every refresh, even when it is unchanged.
                    _investigation = Configurator.instance.game_props.investigation.freeroam_investigation;
                    OnInvestigationLoaded?.Invoke();
                }
                else
                {
                    foreach (InvestigationScript inv in Configurator.instance.game_props.investigation.investigations)
                    {
                        if (inv.id == SaveManager.instance.current_save.investigation.investigation_id)
                        {
                            // In scenario mode the event fires only when the matching id differs
                            // from the one already loaded; if no definition matches,
                            // _investigation is left unchanged.
                            if (_investigation == null || _investigation.id != inv.id)
                            {
                                _investigation = inv;
                                OnInvestigationLoaded?.Invoke();
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks the key up in the current investigation and records the unlock in the save. It has
        /// no effect when no slot is loaded or in freeroam.
        /// </summary>
        public void UnlockClue(string key)
        {
            InvestigationClue clue = investigation.GetClue(key);
            if (clue == null)
            {
                Debug.LogError("Clue [" + key + "] is unknow or invalid for this investigation and cannot be unlocked.");
                return;
            }

            if (SaveManager.IsLoaded && !SaveManager.instance.current_save.is_freeroaming)
            {

                // PoI clues go into the PoI list, unvisited; the toast is shown only on the first
                // unlock of that key.
                if (clue.type == EClueType.POI)
                {
                    Debug.Log("Investigation: unlocking POI " + key);
                    // Unlock this PoI is it doesn't already exists
                    if (!SaveManager.instance.current_save.investigation.pois.Select(p => p.key).Contains(key.ToLower()))
                    {
                        SaveManager.instance.current_save.investigation.pois.Add(new InvestigationPoIKeyData() { key = key.ToLower(), visited = false });
                        NotificationToast nt = FindObjectOfType<NotificationToast>();
                        if (nt != null)
                        {
                            nt.Show(clue.type);
                        }
                    }
                }
                else if (!SaveManager.instance.current_save.investigation.clues.Select(p => p.key).Contains(key.ToLower()))
                {
                    if (clue.is_document)
                    {
                        SaveManager.instance.current_save.SetDialogVariableValue("_Found.Document.Today", 1);
                    }

                    if (clue.can_be_on_board)
                    {
                        SaveManager.instance.current_save.SetDialogVariableValue("_Found.Clue.Today", 1);
                    }

                    if (clue.is_for_gas_station)
                    {

                        // Each new gas station clue lowers this dialog counter by one, while the
                        // two flags above are simply set to 1.
                        SaveManager.instance.current_save.AddToDialogVariable("_GasStation.Clue.Left", -1);
                    }

                    Debug.Log("Investigation: unlocking clue " + key);
                    // A clue with cost 0 is stored as already analyzed; any other cost is left for
                    // MarkClueAsAnalyzed.
                    SaveManager.instance.current_save.investigation.clues.Add(new InvestigationClueData() { key = key.ToLower(), analyzed = clue.cost == 0 });
                    NotificationToast nt = FindObjectOfType<NotificationToast>();
                    if (nt != null)
                    {
                        nt.Show(clue.type);
                    }

                    // The desk is searched for only while a RoomFlow instance exists.
                    if (RoomFlow.instance != null)
                    {
                        RoomInvestigationDesk desk = FindObjectOfType<RoomInvestigationDesk>();
                        if (desk != null)
                        {
                            desk.UseClue(clue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for any stored entry for the key, including one created by SetClueState.
        /// </summary>
        public bool IsClueUnlocked(string key) {
            InvestigationClueData data = SaveManager.instance.current_save.investigation.clues.Where(p => p.key == key.ToLower()).FirstOrDefault();
            return data != null;
        }

        public void MarkClueAsAnalyzed(string key)
        {
            // A key with no stored entry is ignored, so a clue cannot be analyzed before it exists
            // in the save.
            InvestigationClueData data = SaveManager.instance.current_save.investigation.clues.Where(p => p.key == key.ToLower()).FirstOrDefault();
            if (data != null)
            {
                data.analyzed = true;
            }
        }

        public bool IsClueAnalyzed(string key)
		{
            InvestigationClueData data = SaveManager.instance.current_save.investigation.clues.Where(p => p.key == key.ToLower()).FirstOrDefault();
            return data != null && data.analyzed;
        }

        public InvestigationSuspect GetSuspectNonKiller()
        {
            // Ordering by a fresh random key per element picks a random non-killer; returns null
            // if every suspect is the killer or the list is empty.
            return investigation.suspects.Where(c => !c.is_killer).OrderBy(s => UnityEngine.Random.Range(0f, 1f)).FirstOrDefault();
        }

        public InvestigationSuspect GetKiller()
        {
            // First suspect flagged as killer, or null if none is flagged.
            return investigation.suspects.Where(c => c.is_killer == true).FirstOrDefault();
        }



        /// <summary>
        /// Creates the save entry on first use and returns the stored object, so the caller holds
        /// the same instance the save keeps.
        /// </summary>
        public InvestigationSuspectData SetSuspectState(string suspect_id, EBoardItemState state)
        {

            InvestigationSuspectData data = SaveManager.instance.current_save.investigation.suspects.Where(p => p.id == suspect_id.ToLower()).FirstOrDefault();
            if(data == null)
            {

                data = new InvestigationSuspectData() { id = suspect_id?.ToLower(), state = state };
                SaveManager.instance.current_save.investigation.suspects.Add(data);
            }
            data.state = state;

            return data;

        }

        public EBoardItemState GetSuspectState(string suspect_id)
        {

            InvestigationSuspectData data = SaveManager.instance.current_save.investigation.suspects.Where(p => p.id == suspect_id.ToLower()).FirstOrDefault();
            if (data != null)
            {
                return data.state;
            }
            // Suspects never given a state read as Normal.
            return EBoardItemState.Normal;

        }

        public Vector2 GetCluePosition(string key)
        {

            InvestigationBoardItemData data = SaveManager.instance.current_save.investigation.board_items.Where(p => p.key == key.ToLower()).FirstOrDefault();
            if (data != null)
            {
                return data.board_position;
            }
            // Items never placed read as Vector2.zero, the same value as an item placed at the
            // origin.
            return Vector2.zero;

        }


        /// <summary>
        /// Updates the existing entry or adds a new one; keys differing only in case share one
        /// entry.
        /// </summary>
        public void SetCluePosition(string key, Vector2 value)
        {

            InvestigationBoardItemData data = SaveManager.instance.current_save.investigation.board_items.Where(p => p.key == key.ToLower()).FirstOrDefault();
            if (data == null)
            {

                data = new InvestigationBoardItemData{key = key?.ToLower()};
                SaveManager.instance.current_save.investigation.board_items.Add(data);
            }
            data.board_position = value;

        }


        /// <summary>
        /// Adds a clue entry when none exists, which also makes IsClueUnlocked return true for that
        /// key.
        /// </summary>
        public void SetClueState(string clue_id, EBoardItemState state)
        {
            InvestigationClueData data = SaveManager.instance.current_save.investigation.clues.Where(p => p.key == clue_id.ToLower()).FirstOrDefault();
            if (data == null)
            {

                data = new InvestigationClueData() { key = clue_id?.ToLower(), state = state };
                SaveManager.instance.current_save.investigation.clues.Add(data);
            }
            data.state = state;
        }

        public EBoardItemState GetClueState(string clue_id)
        {

            InvestigationClueData data = SaveManager.instance.current_save.investigation.clues.Where(p => p.key == clue_id.ToLower()).FirstOrDefault();
            if (data != null)
            {
                return data.state;
            }
            return EBoardItemState.Normal;

        }

        public void VisitInvestigationPoI(string key)
        {
            // Only PoIs already unlocked through UnlockClue can be marked; unknown keys are
            // ignored.
            InvestigationPoIKeyData data = SaveManager.instance.current_save.investigation.pois.Where(p => p.key == key.ToLower()).FirstOrDefault();
            if (data != null)
            {
                data.visited = true;
            }
        }

        public bool IsPoIVisited(string key)
        {
            InvestigationPoIKeyData data = SaveManager.instance.current_save.investigation.pois.Where(p => p.key == key.ToLower()).FirstOrDefault();
            if (data != null)
            {
                return data.visited;
            }
            return false;
        }

        /// <summary>
        /// Returns the current investigation's PoI definitions whose keys appear in the save, in
        /// definition order; with not_visited_only, only those not yet visited. Empty when no slot
        /// is loaded.
        /// </summary>
        public InvestigationPoI[] GetInvestigationPoIs(bool not_visited_only = false)
        {
            List<InvestigationPoI> result = new List<InvestigationPoI>();

            foreach (InvestigationPoI poi in _investigation.points_of_interests)
            {
                if (SaveManager.IsLoaded)
                {
                    // Example: the definitions hold Bar and Park and the save holds only {bar,
                    // visited}; the default call returns [Bar], and not_visited_only returns an
                    // empty array.
                    if (SaveManager.instance.current_save.investigation.pois.Where(p => not_visited_only ? !p.visited : true).Select(p => p.key).Contains(poi.key.ToLower()))
                    {
                        result.Add(poi);
                    }
                }
            }

            return result.ToArray();
        }

        #endregion
    }
}
