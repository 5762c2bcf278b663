/*
 * Tracks night time as blocks spent in two scenes, taxi and room, read from the current save's
 * night data, and shows it on a TimelinePanel as an HH:mm clock and a fraction of free time.
 * Callers check CanConsume, may show PreviewConsume or DisplayNotEnoughTime, and then call Consume
 * to write to the save, or CancelPreview to restore the real values. The static instance is set in
 * Awake. Without a loaded save, used blocks count as zero and the scene reads as Taxi.
 */
using UnityEngine;
using NC.UI;
using NC.Save;
using System;
using NC.Passengers;

namespace NC.Timeline
{
    public class TimelineManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recent Awake; other code reaches the manager through this field.
        /// </summary>
        public static TimelineManager instance;

        [SerializeField] private TimelinePanel _display;
        [SerializeField] private WalletPanel _wallet_panel;

        private void Awake()
        {
            instance = this;

            if (_display == null)
            {
                Debug.LogError("Missing Timeline Display! Bad things will happen!");
            }
        }

        private void OnEnable()
        {
            if (SaveManager.IsLoaded)
            {
                UpdateDisplay();
            }
        }

        private void Update()
        {
        }

        public bool CanConsume(float blocks_preview, ENightScene scene)
        {
            // Equality is allowed: with 4 used, a preview of 2 and a total of 6, this returns
            // true.
            return GetUsedBlocks(scene) + blocks_preview <= GetTotalBlocks(scene);
        }

        public void PreviewConsume(float blocks_preview, ENightScene scene)
        {
            // The preview shows the clock and the free fraction as if the blocks were spent,
            // without writing to the save.
            float percent = GetFreeBlocksPercent(scene, blocks_preview);
            _display.SetPreview(GetClock(blocks_preview), percent);
        }

        public void DisplayNotEnoughTime()
        {
            _display.SetNotEnoughTime();
        }

        public void CancelPreview()
        {
            // The panel's preview is dropped, and UpdateDisplay then redraws the saved values.
            _display.CancelPreview();
            UpdateDisplay();
        }

        public void Consume(float blocks, ENightScene scene)
        { 
            SaveSlot save = SaveManager.instance.current_save;
            NightSave night_save = save.current_night;

            // The save records the blocks; the redraw animates the bar toward the new fraction.
            night_save.Consume(scene, blocks);

            UpdateDisplay(true);
        }

        public ePassengerTime GetCurrentPassengerTime()
        {
            ENightScene scene = GetCurrentScene();

            if(scene == ENightScene.Taxi)
            {
                // The fraction is free time, so the result moves from evening to night to morning
                // as time runs out. Example: taxi maximum 9 with 7 used leaves 0.22, which gives
                // morning.
                float percent = GetFreeBlocksPercent(scene, 0);
                if(percent < 0.33333334f)
                {
                    return ePassengerTime.morning;
                }
                else if(percent < 0.6666667f)
                {
                    return ePassengerTime.night;
                }
                else
                {
                    return ePassengerTime.evening;
                }
            }
            else
            {
                // Every scene other than Taxi reports morning.
                return ePassengerTime.morning;
            }            
        }

        public void UpdateDisplay(bool animate_bar = false)
        {
            if (_display != null)
            {
                ENightScene current_scene = GetCurrentScene();
                float percent = GetFreeBlocksPercent(current_scene);
                _display.SetData(GetClock(), percent, animate_bar);
            }

            // The wallet panel is refreshed only when a save is loaded.
            if (SaveManager.IsLoaded)
            {
                _wallet_panel.SetSaveValue(false);
            }
        }

        public string GetClock(float preview = 0)
        {
            return GetClockDate(preview).ToString(GetClockFormat());
        }

        public string GetClockFormat()
        {
            return "HH:mm";
        }

        public DateTime GetClockDate(float preview = 0)
        {
            // The clock counts blocks from both scenes, while the free fraction is per scene.
            float blocks = GetUsedBlocks(ENightScene.Taxi) + GetUsedBlocks(ENightScene.Room);
            // The product is passed to AddHours, so it is applied in hours: 0.5 per block with 3
            // blocks adds 1.5 hours, which shows 23:30.
            float total_mins = Configurator.instance.game_props.hours_per_block * (blocks + preview);
            DateTime date = new DateTime(2019, 4, 29, 22, 0, 0);

            date = date.AddHours(total_mins);
            return date;
        }

        public ENightScene GetCurrentScene()
        {
            if (SaveManager.IsLoaded)
            {
                return SaveManager.instance.current_save.current_night.scene; 
            }
            return ENightScene.Taxi;
        }

        private float GetUsedBlocks(ENightScene scene)
        {
            // Returned only when no save is loaded; otherwise the counter for the scene is
            // returned.
            float blocks = 0;
            if(SaveManager.IsLoaded)
            {
                NightSave night_save = SaveManager.instance.current_save.current_night;

                if (scene == ENightScene.Taxi)
                {
                    return night_save.taxi_block_count;
                }
                else
                {
                    return night_save.room_block_count;
                }
            }

            return blocks;
        }

        private float GetExtraTaxiTime()
        {
            if (SaveManager.IsLoaded)
            {
                NightSave night_save = SaveManager.instance.current_save.current_night;
                // The night's room_extra_time, added to the room's block total in GetTotalBlocks.
                return night_save.room_extra_time;
            }

            return 0;
        }

        private float GetTotalBlocks(ENightScene scene)
        {
            if(scene == ENightScene.Room)
            {
                // The room's total is its configured maximum plus the extra time; the taxi uses
                // its configured maximum alone.
                return GetExtraTaxiTime() + Configurator.instance.game_props.room_max_blocks;
            }
            else
            {
                return Configurator.instance.game_props.taxi_max_blocks;
            }
        }

        public float GetFreeBlocksPercent(ENightScene scene, float preview = 0)
        {
            float used = GetUsedBlocks(scene) + preview;
            float total = GetTotalBlocks(scene);

            // Example: 3 used of 4 gives 0.25; use beyond the total is clamped to 0.
            return Mathf.Clamp(1 - used / total, 0, 1);
        }

        public void Show()
        {
            // The panel is shown only with a loaded save that is not in free-roaming mode.
            if (SaveManager.IsLoaded && SaveManager.instance.current_save.is_freeroaming == false)
            {
                _display.Show();
                UpdateDisplay(false);
            }
        }

        public void Hide()
        {
            _display.Hide();
        }
    }
}
