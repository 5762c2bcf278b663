/*
 * General options page with language, text size and text speed rows, each writing its choice
 * straight back to the localization manager or the shared config.
 */
using System.Collections.Generic;
using System.Linq;
using NC.Save;
using NC.Accessibility;
using NC.I18N;
using UnityEngine;

namespace NC.UI.MainMenu
{
    public class OptionsGeneral : OptionsSubMenu
    {
        protected override void ConfigureAction(ActionDisplayPanel action_display)
        {
            action_display.ShowSelectBack();
        }

        protected override void CreateComponents()
        {
            var all_languages = LocalizationManager.instance.GetAllLangs();
            // IndexOf returns -1 when the current language is not in the list.
            var current_index = all_languages.IndexOf(LocalizationManager.instance.current_language);
            CreateComponent("UI.OPTIONS.LANGUAGE", all_languages.Select(l => l.ToString()).ToArray(), current_index, (index) =>
            {
                // Indices outside the list are ignored, so no language change happens.
                if (index >= 0 && index < all_languages.Count)
                {
                    var language = all_languages[index];
                    LocalizationManager.instance.ChangeLang(language);
                }
            }, true, true);

            // The array index is cast to and from ETextSize, so the label order must follow the
            // enum's numeric values; index 2 becomes (ETextSize)2 and shows "125%".
            var text_sizes = new string[] { "100%", "115%", "125%", "150%" };
            var current_text_size_index = (int)CommonDataManager.config.text_size;
            CreateComponent("UI.OPTIONS.TEXT_SIZE", text_sizes, current_text_size_index, (index) =>
            {
                CommonDataManager.config.text_size = (ETextSize)index;
                CommonDataManager.config.ApplyFontSize();
            }, false, true);

            // This list sets the display order of speeds and maps each row index back to a speed.
            var speeds = new List<ETextSpeed>() {
                ETextSpeed.VerySlow,
                ETextSpeed.Slow,
                ETextSpeed.Normal,
                ETextSpeed.Fast,
                ETextSpeed.VeryFast };
            var current_speed_index = speeds.IndexOf(CommonDataManager.config.text_speed);
            // Labels are localization keys built from enum names, for example
            // "UI.OPTIONS.TEXT_SPEED.Fast". The callback indexes the list without a range check.
            CreateComponent("UI.OPTIONS.TEXT_SPEED", speeds.Select(s => "UI.OPTIONS.TEXT_SPEED." + s).ToArray(), current_speed_index, (index) =>
            {
                CommonDataManager.config.text_speed = speeds[index];
            }, true, true);

        }
    }
}
