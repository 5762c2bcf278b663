/*
 * Audio options page with three volume rows that share eleven percent labels; each row maps a
 * label index to a volume in tenths, applies the audio settings on every change, and passes false
 * for both trailing flags.
 */
using NC.Save;
using UnityEngine;

namespace NC.UI.MainMenu
{
    public class OptionsAudio : OptionsSubMenu
    {
        protected override void ConfigureAction(ActionDisplayPanel action_display)
        {
            action_display.ShowSelectBack();
        }

        protected override void CreateComponents()
        {
            var percent_values = new string[]{ "0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%"};
            // The index is the stored volume times ten, rounded: 0.74 gives 7.4, which rounds to 7
            // and shows "70%"; choosing index 7 stores 7 / 10 = 0.7.
            CreateComponent("UI.OPTIONS.MASTER_VOLUME", percent_values, Mathf.RoundToInt(CommonDataManager.config.master_volume * 10f), (index) =>
            {
                CommonDataManager.config.master_volume = index / 10f;
                CommonDataManager.config.ApplyAudio();
            }, false, false);

            CreateComponent("UI.OPTIONS.SFX_VOLUME", percent_values, Mathf.RoundToInt(CommonDataManager.config.sfx_volume * 10f), (index) =>
            {
                CommonDataManager.config.sfx_volume = index / 10f;
                CommonDataManager.config.ApplyAudio();
            }, false, false);

            CreateComponent("UI.OPTIONS.MUSIC_VOLUME", percent_values, Mathf.RoundToInt(CommonDataManager.config.music_volume * 10f), (index) =>
            {
                CommonDataManager.config.music_volume = index / 10f;
                CommonDataManager.config.ApplyAudio();
            }, false, false);
        }
    }
}
