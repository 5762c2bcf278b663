/*
 * Scene component that owns the loaded SaveSlot and passes load, save and delete requests to
 * SaveSlot's static methods, which report back through callbacks. The first instance becomes the
 * static instance, and any later one removes itself. Play time builds up each frame and is added
 * to the slot at each save. Each load, save and delete shows the save widget for 3 seconds.
 */
using System;
using NC.Accessibility;
using UnityEngine;

namespace NC.Save
{
	public class SaveManager : MonoBehaviour
	{
		static public SaveManager instance { get; private set; }
		public SaveSlot current_save {get; private set; }

		public bool save_ready { get { return current_save != null; }}
		public const int MAX_SLOTS = 5;
		public const int TEMP_SLOT = 99;
		public const int FREEROAM_SLOT = 142;

		public static event Action<SaveSlot> OnSaveSlotLoaded;

		private float _time_since_last_save;

		void Awake()
		{
			// Destroy(this) removes only this component, not its GameObject.
			if (instance == null)
				instance = this;
			else
				Destroy(this);
		}

		void Update()
		{
			_time_since_last_save += Time.deltaTime;
		}

		/// <summary>
		/// The current save is cleared before loading starts, so IsLoaded is false until the
		/// callback runs. A returned slot becomes current, its index is remembered as the last used
		/// slot unless it is free-roaming, and OnSaveSlotLoaded fires. The callback gets
		/// current_save whatever the success flag, which is null if no slot came back.
		/// </summary>
		public void Load(int slot_index, Action<SaveSlot> callback)
		{
			SaveLoadWidget.Show(3.0f);
			UnloadSave();
			_time_since_last_save = 0.0f;
			SaveSlot.Load(slot_index, true, new Action<bool, SaveSlot>((bool success, SaveSlot slot) => {
				if (slot != null && current_save != slot)
				{
					current_save = slot;
					Debug.LogFormat("Save information - Slot={0} Night={1} Killer={2} Difficulty={3} Money={4} Gas={5} Scene={6} Seed={7}", current_save.slot_index, current_save.current_night.night_id, current_save.investigation.investigation_id, current_save.investigation.difficulty, current_save.money, current_save.gas, current_save.current_night.scene, current_save.seed);
					if (!current_save.is_freeroaming)
						PlayerPrefs.SetInt("LastSlotIndex", slot_index);
					if (OnSaveSlotLoaded != null)
						OnSaveSlotLoaded(current_save);
				}
				if (callback != null)
					callback(current_save);
			}));
		}

		/// <summary>
		/// Loads a slot without making it current, passing false to SaveLoad instead of true.
		/// </summary>
		public void LoadPreview(int slot_index, Action<SaveSlot> callback)
		{
			SaveSlot.Load(slot_index, false, new Action<bool, SaveSlot>((bool success, SaveSlot slot) => {
				if (callback != null)
					callback(slot);
			}));
		}

		public void Save(Action callback = null)
		{
			if (current_save == null)
			{
				Debug.LogError("No current save loaded... nothing to save.");
				if (callback != null)
					callback();
				return;
			}
			SaveLoadWidget.Show(3.0f);
			// Adds the whole seconds since the last load or save, and the cast drops the fraction;
			// for example, 12.7 adds 12. The timer resets right after, so no time is counted
			// twice.
			current_save.total_play_time += (long)_time_since_last_save;
			_time_since_last_save = 0.0f;
			SaveSlot.Save(current_save, new Action<bool>((bool success) => {
				if (callback != null)
					callback();
			}));
		}

		public void ResetData()
		{
			if (current_save == null)
			{
				Debug.LogError("No current save loaded... nothing to reset.");
				return;
			}
			current_save.Reset();
		}

		public void DeleteSlot(SaveSlot slot, Action callback)
		{
			SaveLoadWidget.Show(3.0f);
			SaveSlot.Delete(slot, new Action<bool>((bool success) => {
				if (callback != null)
					callback();
			}));
		}

		public void DeleteSlot(int index, Action callback)
		{
			SaveLoadWidget.Show(3.0f);
			SaveSlot.Delete(index, new Action<bool>((bool success) => {
				if (callback != null)
					callback();
			}));
		}

		public void LoadLastUsedSlot(Action<SaveSlot> callback)
		{
			if (HasLastUsedSlot())
			{
				int index = PlayerPrefs.GetInt("LastSlotIndex");
				Load(index, callback);
			}
		}

		public bool HasLastUsedSlot()
		{
			if (PlayerPrefs.HasKey("LastSlotIndex"))
			{
				int index = PlayerPrefs.GetInt("LastSlotIndex");
				return SaveSlot.Exists(index);
			}
			return false;
		}

		public bool HasUsedSlots()
		{
			// Checks only slots 0 to 4; the temporary and free-roam slots are not counted.
			for (int i = 0; i < MAX_SLOTS; i++)
			{
				if (SaveSlot.Exists(i))
					return true;
			}
			return false;
		}

		public static bool IsLoaded { get { return instance != null && instance.current_save != null; }}

		private void UnloadSave()
		{
			if (current_save != null)
			{
				current_save = null;
			}
		}

		/// <summary>
		/// Points the current save at slot 99, deletes whatever is stored there, then saves into
		/// it; every later save also goes to slot 99.
		/// </summary>
		public void SwitchToTempSave()
		{
			Debug.LogWarning("SAVE - Switched to temp slot. Any further operation on savefile will be lost on reload.");
			current_save.slot_index = TEMP_SLOT;
			DeleteSlot(TEMP_SLOT, () => Save(null));
		}
	}
}
