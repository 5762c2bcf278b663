/*
 * Builds a video options submenu with three choice rows: display mode, resolution and vertical
 * sync. A vsync change is written to the shared config and applied at once. Mode and resolution
 * changes are only stored in fields and mark a pending restart. When the menu is hidden with a
 * change pending, the stored size and mode are set on the screen, the first loaded scene whose
 * name contains "menu" is unloaded, and NCScenes.scenes[1] is loaded additively. ConfigureAction
 * has to run before any change handler, because PrepareRestartScene shows its prompt through the
 * stored panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using InControl;
using DG.Tweening;
using System.Linq;
using NC.Utils;
using NC.Save;
using NC.I18N;
using NC.Investigation;

namespace NC.UI.MainMenu
{
    public class OptionsVideo : OptionsSubMenu
    {

        /// <summary>
        /// Set by the first mode or resolution change; Hide then applies the settings and reloads
        /// the menu scene instead of only closing.
        /// </summary>
        private bool _restart_scene = false;
        private Resolution _resolution_to_apply;
        private bool _is_fullscreen;
        ActionDisplayPanel _actions;

        protected override void ConfigureAction(ActionDisplayPanel action_display)
        {
            _actions = action_display;
            _actions.ShowSelectBack();
        }

        protected override void CreateComponents()
        {
            string[] screen_options = { "FULLSCREEN", "WINDOWED" };
            _is_fullscreen = Screen.fullScreen;
            CreateComponent("UI.OPTIONS.FULLSCREEN", screen_options, _is_fullscreen ? 0 : 1,
                (index) =>
                {
                    _is_fullscreen = (index == 0);
                    PrepareRestartScene();
                },
                true, true);


            // Starts from the current window size, so if no listed resolution matches the
            // monitor's mode below, applying keeps the present size.
            _resolution_to_apply = new Resolution() { width = Screen.width, height = Screen.height };
            // The copies hold only width and height, so modes that differ only in refresh rate
            // compare equal and Distinct merges them; 1920x1080 at 60 Hz and at 144 Hz give one
            // entry.
            List<Resolution> resolutions = Screen.resolutions.Select(resolution => new Resolution() { width = resolution.width, height = resolution.height }).Distinct().ToList();

            // Stays -1 when the monitor's current resolution is not in the list, and that is
            // passed as the initial selection.
            int select_resolution = -1;
            for (int i = 0; i < resolutions.Count; ++i)
            {
                Resolution slution = resolutions[i];
                if (slution.width == Screen.currentResolution.width)
                    if (slution.height == Screen.currentResolution.height)
                    {
                        select_resolution = i;
                        _resolution_to_apply = slution;
                        break;
                    }
            }
            CreateComponent("UI.OPTIONS.RESOLUTION", resolutions.Select(r => "" + r.width + "x" + r.height).ToArray(), select_resolution,
                (index) =>
                {
                    if (index >= 0 && index < resolutions.Count)
                    {
                        Resolution resolution = resolutions[index];
                        _resolution_to_apply = resolution;
                        PrepareRestartScene();
                    }
                },
                false, true);
            string[] boolean_choices = { "NO", "YES" };
            bool vsync = (QualitySettings.vSyncCount > 0);
            CreateComponent("UI.OPTIONS.VSYNC", boolean_choices,
                vsync ? 1 : 0, (index) =>
                  {
                      CommonDataManager.config.vsync = index == 1;
                      CommonDataManager.config.ApplyVideo();
                  },
                  true, true);
        }

        /// <summary>
        /// Shows the apply prompt on Action2 only on the first change, however many changes follow.
        /// </summary>
        void PrepareRestartScene()
        {
            if (_restart_scene == false)
            {
                _restart_scene = true;
                _actions.Show(InputControlType.Action2, "UI.APPLY");
            }
        }

        public override void Hide()
        {
            if (_restart_scene)
            {
                Debug.Log("Apply new resolution " + _resolution_to_apply.width + "x" + _resolution_to_apply.height);
                Screen.SetResolution(_resolution_to_apply.width, _resolution_to_apply.height, _is_fullscreen);

                string main_menu_scene = NCScenes.scenes[1];

                try
                {
                    // Only the first scene whose lowercased name contains "menu" is unloaded; the
                    // unload is asynchronous and the new copy is loaded additively right after.
                    for (int i = 0; i < SceneManager.sceneCount; i++)
                    {
                        Scene scene = SceneManager.GetSceneAt(i);
                        if (scene.name.ToLower().Contains("menu"))
                        {
                            SceneManager.UnloadSceneAsync(scene);
                            break;
                        }
                    }

                    LoadingTransition.instance.ClearLockers();
                    SceneManager.LoadScene(main_menu_scene, LoadSceneMode.Additive);
                }
                catch (System.Exception e)
                {
                    // If the reload throws, the base class hide runs so the submenu still closes.
                    Debug.LogException(e);
                    base.Hide();
                }

            }
            else
                base.Hide();
        }
    }
}
