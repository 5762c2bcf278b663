/*
 * Switches scenes behind a fade screen, using a name table and a persistent singleton. A request
 * stores the target scene; Update then waits each frame until every registered ILoadingLocker
 * reports ready, fades the screen in, and only then starts an additive asynchronous load. When the
 * load reaches its activation point the new scene is activated, the screen fades out, request
 * state and lockers are reset, and the scenes open before the load, except "boot", are unloaded.
 * LoadSceneDirect skips the lockers and fades and loads in single mode.
 */
using DG.Tweening;
using ELLEDEX.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NC.Utils
{
    public static class NCScenes
    {
        public static string GetSceneName(eScenes s)
        {
            return scenes[(int)s];
        }

        /// <summary>
        /// Indexed by the numeric value of eScenes, so entries must stay in the same order as the
        /// enum members.
        /// </summary>
        public static string[] scenes = { "boot", "ingame-main-menu",
                            "ingame-story-select", "ingame-car", "ingame-room", "ingame-ending", "character-integration", "dev-main-menu" };

        public enum eScenes
        {
            boot,
            mainmenu,
            story_select,
            car,
            room,
            ending_scene,
            utils_character_integration,
            utils_dev_mainmenu,
        }
    }

    public class LoadingTransition : MonoBehaviour
    {
        public static LoadingTransition instance { get; private set; }

        [SerializeField] private GameObject _loading_screen;
        [SerializeField] private Image _loading_bar;

        [SerializeField] private Image _background;
        [SerializeField] private Image _light_animation;

        private SceneField _next_scene;
        private bool _direct_loading;
        private List<ILoadingLocker> _loading_lockers;

        /// <summary>
        /// True from the moment a scene is requested until the load reaches activation.
        /// </summary>
        public bool is_loading { get { return _next_scene != null; } }

        public Action OnLoadingAsked;

        public Action OnLoadingStarted;

        private void Awake()
        {
            // singleton code

            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                instance = this;
            }

            // Kept across loads so the loading screen and its running coroutine survive the
            // unloading of the previous scenes.
            DontDestroyOnLoad(this);

            _loading_lockers = new List<ILoadingLocker>();
            _loading_screen.SetActive(false);

            // Both overlays start fully transparent so the first FadeIn tweens up from alpha 0.
            Color c;
            c = _background.color;
            c.a = 0;
            _background.color = c;

            c = _light_animation.color;
            c.a = 0;
            _light_animation.color = c;
        }

        public void ClearLockers()
        {
            _loading_lockers.Clear();
        }

        private void Update()
        {
            if (_next_scene != null && !_direct_loading)
            {
                // With no lockers registered the fade starts on the next frame; otherwise a single
                // unready locker holds the whole load back.
                if (_loading_lockers != null && _loading_lockers.Count > 0)
                {
                    bool ready_for_loading = true;

                    foreach (ILoadingLocker lock_detected in _loading_lockers)
                    {
                        if (!lock_detected.IsReadyForLoading())
                        {
                            ready_for_loading = false;
                            break;
                        }
                    }
                    if (ready_for_loading)
                    {
                        FadeIn();
                    }
                }
                else
                {
                    FadeIn();
                }
            }
        }

        private void FadeIn()
        {
            // Update calls this every frame while waiting, so the active check makes the sequence
            // start only once: 1 s background, 0.5 s light, a 1 s hold, then the load.
            if (!_loading_screen.activeInHierarchy)
            {
                _loading_screen.SetActive(true);

                Sequence seq = DOTween.Sequence();
                seq.Append(_background.DOFade(1, 1));
                seq.Append(_light_animation.DOFade(1, 0.5f));
                seq.AppendInterval(1);
                seq.AppendCallback(() => { FadeInOver(); });
            }
        }

        private void FadeOut()
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(_light_animation.DOFade(0, 1));
            seq.Append(_background.DOFade(0, 0.3f));
            seq.AppendInterval(1);
            seq.AppendCallback(() => { FadeOutOver(); });
            seq.AppendCallback(() => { _loading_screen.SetActive(false); });
        }

        public void RegisterLocker(ILoadingLocker new_locker)
        {
            _loading_lockers.Add(new_locker);
        }

        /// <summary>
        /// Sets the pending scene; an empty name passed to the string overload never reaches here.
        /// </summary>
        public void LoadScene(SceneField scene)
        {
            if (OnLoadingAsked != null)
            {
                OnLoadingAsked();
            }
            _next_scene = scene;
        }

        public void LoadScene(NCScenes.eScenes scene)
        {
            LoadScene(NCScenes.GetSceneName(scene));
        }

        public void LoadScene(string scene_name)
        {
            if (!string.IsNullOrEmpty(scene_name))
            {
                LoadScene(new SceneField(scene_name));
            }
        }

        public void LoadSceneDirect(SceneField scene)
        {
            _next_scene = scene;
            _direct_loading = true;
            if (OnLoadingStarted != null)
            {
                OnLoadingStarted();
            }
            // _direct_loading stops Update from also starting the fade path for the same request.
            StartCoroutine(AsynchronousLoad(_next_scene, LoadSceneMode.Single));
        }

        private void FadeInOver()
        {
            if (OnLoadingStarted != null)
            {
                OnLoadingStarted();
            }
            // The SceneField is passed to the string parameter through its implicit conversion to
            // the scene name.
            StartCoroutine(AsynchronousLoad(_next_scene, LoadSceneMode.Additive));
        }

        private void FadeOutOver()
        {
        }

        IEnumerator AsynchronousLoad(string scene, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            // The scenes open now are remembered before loading so they can be unloaded once the
            // new one is in; "boot" is left loaded.
            int scene_count = SceneManager.sceneCount;
            List<Scene> loaded_scenes = new List<Scene>();

            for (int i = 0; i < scene_count; i++)
            {
                Scene current = SceneManager.GetSceneAt(i);
                if (current.name != "boot")
                {
                    loaded_scenes.Add(current);
                }
            }

            AsyncOperation ao = SceneManager.LoadSceneAsync(scene, mode);
            ao.allowSceneActivation = false;

            while (!ao.isDone)
            {
                // Unity reports 0 to 0.9 while activation is held, so dividing by 0.9 fills the
                // bar completely at that point, e.g. progress 0.45 gives a half bar.
                float progress = Mathf.Clamp01(ao.progress / .9f);
                _loading_bar.rectTransform.anchorMax = new Vector2(progress, 0.5f);
                _loading_bar.rectTransform.offsetMin = new Vector2(0, _loading_bar.rectTransform.offsetMin.y);
                _loading_bar.rectTransform.offsetMax = new Vector2(0, _loading_bar.rectTransform.offsetMax.y);

                // Runs once, on the first frame loading is ready, and clears request state so
                // is_loading turns false and lockers must register again for the next load.
                if (ao.progress >= 0.9f && !ao.allowSceneActivation)
                {
                    ao.allowSceneActivation = true;
                    FadeOut();
                    _next_scene = null;
                    _direct_loading = false;
                    _loading_lockers.Clear();
                }
                yield return null;
            }

            foreach (Scene s in loaded_scenes)
            {
                SceneManager.UnloadSceneAsync(s);
            }
        }
    }
}
