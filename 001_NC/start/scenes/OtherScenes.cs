// The start: the ending, the Stories episode and the character test scenes.
using System.Collections.Generic;
using NC.Dialogs.Display;
using NC.Passengers;
using NC.Stories;
using NC.Stories.Dialog.UI;
using NC.Test;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void Ending(GameObject[] roots, SceneWiring wiring)
        {
            // The roller's scroll view with its vertical bar, the credits animator (a canvas group)
            // that shows the roller, and the dialog box's (empty) choice list.
            var roller = roots[1].GetComponent<NC.UI.CreditRoller>();
            var scroll = new GameObject("Scroll", typeof(RectTransform)).AddComponent<UnityEngine.UI.ScrollRect>();
            scroll.transform.SetParent(roller.transform, false);
            scroll.verticalScrollbar = new GameObject("Scrollbar", typeof(RectTransform)).AddComponent<UnityEngine.UI.Scrollbar>();
            scroll.verticalScrollbar.transform.SetParent(scroll.transform, false);
            GameScenes.Set(roller, "_scroll_rect", scroll);
            var animator = new GameObject("Credits", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<NC.UI.MainMenu.MainMenuCreditsAnimator>();
            animator.transform.SetParent(roots[2].transform, false);
            GameScenes.Set(animator, "canvas_group", animator.GetComponent<CanvasGroup>());
            GameScenes.Set(roots[2].GetComponent<CreditSceneLogic>(), "_animator", wiring.Use(animator));
            var choices = new GameObject("Choices", typeof(RectTransform)).AddComponent<NC.Dialogs.Display.DialogChoiceAnimator>();
            choices.transform.SetParent(roots[0].transform, false);
            GameScenes.Set(choices, "_dialog_choices", new System.Collections.Generic.List<NC.Dialogs.Display.DialogChoiceButton>());
            GameScenes.Set(roots[0].GetComponent<NC.Dialogs.Display.DialogDisplay>(), "_choice_animator", wiring.Use(choices));
        }

        /// <summary>
        /// What the scene holds beyond its root components and the wiring: the skeleton prefabs the
        /// passengers and the driver load (a skeleton with its camtrack bone, an Animator whose
        /// controller holds the character's clips, the animation logic that plays them), the
        /// animation button prefab (its Button calls CharacterAnimButton.OnButtonClick), the test
        /// panel (the three dropdowns, the Play button, first selected, that calls
        /// CharacterTester.PlayEncounter, the two button lists), the car's lights and the scenery
        /// behind its windows (on the map the map settings give), the dialog box's choices and an
        /// input module that moves the selection with the arrows and clicks with validate.
        /// </summary>
        private static void CharacterIntegration(GameObject[] roots, SceneWiring wiring)
        {
            var tester = roots[5].GetComponent<CharacterTester>();
            var driver_tester = roots[6].GetComponent<DriverTester>();

            void Skeleton(string path, params string[] clips)
            {
                // The car scene may have given the same prefab its skeleton already.
                var prefab = Resources.Load<GameObject>(path);
                if (prefab == null || prefab.GetComponent<Animator>() != null)
                    return;
                if (prefab.GetComponent<MM.SkeletalSystem.UnitySkeleton>() == null)
                    prefab.AddComponent<MM.SkeletalSystem.UnitySkeleton>();
                if (prefab.GetComponent<MM.Animation.AnimationLogic>() == null)
                    prefab.AddComponent<MM.Animation.AnimationLogic>();
                new GameObject("camtrack").transform.SetParent(prefab.transform, false);
                var controller = new RuntimeAnimatorController { name = prefab.name };
                controller.animationClips = System.Array.ConvertAll(clips, c => new AnimationClip { name = c });
                prefab.AddComponent<Animator>().runtimeAnimatorController = controller;
            }
            foreach (PassengerObject passenger in PersistentContent.instance.GetAllPassengers())
                foreach (string path in passenger.skeletons ?? new string[0])
                    Skeleton(path, "idle", "talk", "laugh", "look_window", "look_window_rev");
            var driver = (PassengerObjectScript)AssetStore.Load(typeof(PassengerObjectScript), nameof(PassengerObjectScript));
            foreach (string path in driver.skeletons)
                Skeleton(path, "idle_car_rd_00_12", "idle_fix_rd_00_24", "thinking", "thinking_rev", "looking_mirror", "looking_mirror_rev");

            GameObject AnimButton(string name)
            {
                var prefab = (GameObject)AssetStore.Load(typeof(GameObject), name);
                if (prefab.GetComponent<CharacterAnimButton>() != null)
                    return prefab;
                prefab.AddComponent<RectTransform>();
                prefab.AddComponent<Image>();
                var anim_button = prefab.AddComponent<CharacterAnimButton>();
                Set(anim_button, "_button_text", UI("Text", prefab.transform, typeof(Text)).GetComponent<Text>());
                Set(anim_button, "_state_img", UI("State", prefab.transform, typeof(Image)).GetComponent<Image>());
                prefab.AddComponent<Button>().onClick.AddPersistentListener(anim_button, nameof(CharacterAnimButton.OnButtonClick));
                return prefab;
            }
            Set(tester, "_character_anim_button_prefab", AnimButton("character_anim_button_prefab"));
            Set(driver_tester, "_driver_anim_button_prefab", AnimButton("driver_anim_button_prefab"));

            var panel = UI("Panel", roots[5].transform, typeof(Canvas)).transform;
            foreach (string field in new[] { "_passenger_drop_down", "_encounter_drop_down", "_camera_focus_drop_down" })
                Set(tester, field, UI(field.Trim('_'), panel, typeof(Dropdown)).GetComponent<Dropdown>());
            var play = UI("Play", panel, typeof(Image), typeof(Button));
            play.GetComponent<Button>().onClick.AddPersistentListener(tester, nameof(CharacterTester.PlayEncounter));
            Set(tester, "_animbuttons_parent", UI("Passenger animations", panel, typeof(VerticalLayoutGroup)).transform);
            Set(driver_tester, "_animbuttons_parent", UI("Driver animations", panel, typeof(VerticalLayoutGroup)).transform);

            // The car's lights (with the interior and god rays they light) and the scenery behind
            // the windows, whose house generator starts with nothing queued.
            var lights = wiring.Use(new GameObject("CarLights").AddComponent<CarLightsController>());
            foreach (string field in new[] { "CarInternals", "GodRayLeft", "GodRayRight" })
            {
                var renderer = UI(field, lights.transform).AddComponent<MeshRenderer>();
                renderer.sharedMaterial = (Material)AssetStore.Load(typeof(Material), field);
                Set(lights, field, renderer);
            }
            var houses = wiring.Use(new GameObject("Outside").AddComponent<HouseGenerator>());
            Set(houses, "housesToGenerate", new List<House>());
            Set(houses, "wallPixels", new List<Vector2>());
            Set(houses, "roofPixels", new List<Vector2>());
            wiring.Use(houses.gameObject.AddComponent<NC.Car.OutsideLandscape>());

            var event_system = SceneRoot("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>();
            event_system.gameObject.AddComponent<CustomInputModule>();
            event_system.firstSelectedGameObject = play;

            var dialog = roots[4].GetComponent<DialogDisplay>();
            DialogBox(dialog, dialog.transform, wiring);
        }

        /// <summary>
        /// The Stories episode's first scene (its build opens it on its own, and OutroLogic loads it
        /// alone again: it needs none of boot's managers): the disclaimer, whose button (first
        /// selected, clicked with validate) calls DisclaimerLogic.OnDisclaimerOver; the logic loads
        /// the episode's scene beside it at its start.
        /// </summary>
        private static void StoriesIntro(GameObject[] roots, SceneWiring wiring)
        {
            var disclaimer = roots[0].GetComponent<DisclaimerLogic>();
            Set(disclaimer, "scene_to_load", new ELLEDEX.Utils.SceneField("stories_volume1"));
            var canvas = UI("Disclaimer", roots[0].transform, typeof(Canvas)).transform;
            UI("Text", canvas, typeof(Text)).GetComponent<Text>().text = "This story is a work of fiction.";
            var button = UI("Continue", canvas, typeof(Image), typeof(Button));
            button.GetComponent<Button>().onClick.AddPersistentListener(disclaimer, nameof(DisclaimerLogic.OnDisclaimerOver));
            var event_system = SceneRoot("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>();
            event_system.gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            event_system.firstSelectedGameObject = button;
        }

        /// <summary>
        /// The episode, loaded beside the disclaimer, which then unloads itself: the scene holds the
        /// managers its dialog uses (configurator, time, music, input); the intro's two video
        /// screens (the loop, the intro) and the background they fade on; the car's outside, shown
        /// once the intro is over (IntroductionLogic's lists), where the dialog plays; the two
        /// characters the player points at and clicks to pick (pointer enter, exit and click call
        /// the pickers); the outro video the dialog's end enables (playing on enable) and the
        /// thanks message it then shows, which holds the OutroLogic that fades, plays the closing
        /// video and goes back to the disclaimer; the dialog box's choice list; the Stories choice
        /// list (nothing in the code fills it).
        /// </summary>
        private static void Stories(GameObject[] roots, SceneWiring wiring)
        {
            var movie = roots[4].GetComponent<IntroductionMoviePlayer>();
            var intro = roots[5].GetComponent<NC.stories.IntroductionLogic>();
            var characters = roots[6].GetComponent<CharacterChoiceDisplay>();
            var dialog = roots[7].GetComponent<StoriesDialogDisplay>();
            var choice_list = roots[8].GetComponent<UIChoiceController>();

            UnityEngine.Video.VideoPlayer Screen(string name, Transform parent)
            {
                var go = UI(name, parent, typeof(RawImage), typeof(AudioSource), typeof(UnityEngine.Video.VideoPlayer));
                var player = go.GetComponent<UnityEngine.Video.VideoPlayer>();
                player.clip = (UnityEngine.Video.VideoClip)AssetStore.Load(typeof(UnityEngine.Video.VideoClip), name);
                // A blank clip of a few seconds, as a video lasts: the intro can be skipped while it plays.
                player.clip.length = 3;
                return player;
            }
            var screens = UI("Intro screens", roots[4].transform, typeof(Canvas));
            Set(movie, "_loop_player", Screen("stories_loop", screens.transform));
            Set(movie, "_intro_player", Screen("stories_intro", screens.transform));
            var background = wiring.Use(UI("Background", roots[5].transform, typeof(Image)).AddComponent<IntroOutroBackground>());
            Set(movie, "_loop_music_ref", "event:/Stories/Music/intro_loop");
            Set(movie, "_loop_ambiant_ref", "event:/Stories/Ambiance/intro_loop");
            Set(movie, "_intro_music_ref", "event:/Stories/Music/intro");
            Set(roots[9].GetComponent<NC.Stories.Sounds.MusicPlayer>(), "event_ref", "event:/Stories/Music/episode");

            var outside = new GameObject("Outside");
            outside.SetActive(false);
            // The episode's dialog box comes with the outside view, once the intro is over, and plays the episode.
            var episode = new GameObject("Episode");
            episode.SetActive(false);
            roots[7].transform.SetParent(episode.transform, false);
            Set(intro, "_go_to_activate", new List<GameObject> { outside, episode });
            Set(dialog, "_start_dialog", AssetStore.Load(typeof(TextAsset), "stories_volume1"));
            Set(intro, "_go_to_deactivate", new List<GameObject> { screens });
            Set(intro, "_go_to_destroy", new List<GameObject>());
            Set(intro, "_mb_to_disable", new List<MonoBehaviour>());

            roots[6].AddComponent<Animator>();
            var canvas = UI("Characters", roots[6].transform, typeof(Canvas)).transform;
            foreach (string side in new[] { "a", "b" })
            {
                var go = UI("Character " + side, canvas, typeof(Image), typeof(UnityEngine.EventSystems.EventTrigger));
                var rect = (RectTransform)go.transform;
                rect.sizeDelta = new Vector2(300, 600);
                rect.position = new Vector3(side == "a" ? 480 : 1440, 540, 0);
                var choice = go.AddComponent<CharacterChoice>();
                Set(characters, "_char_choice_" + side, choice);
                var trigger = go.GetComponent<UnityEngine.EventSystems.EventTrigger>();
                void On(UnityEngine.EventSystems.EventTriggerType type, UnityEngine.Events.UnityAction call)
                {
                    var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
                    entry.callback.AddListener(e => call());
                    trigger.triggers.Add(entry);
                }
                On(UnityEngine.EventSystems.EventTriggerType.PointerEnter, side == "a" ? (UnityEngine.Events.UnityAction)characters.HoverChoiceA : characters.HoverChoiceB);
                On(UnityEngine.EventSystems.EventTriggerType.PointerExit, characters.OutChoice);
                On(UnityEngine.EventSystems.EventTriggerType.PointerClick, choice.OnPointerClick);
            }

            var outro = Screen("stories_outro", roots[7].transform);
            outro.playOnAwake = true;
            outro.enabled = false;
            Set(dialog, "_outro_videoplayer", outro);
            var thanks = UI("Thanks", roots[7].transform);
            thanks.SetActive(false);
            UI("Text", thanks.transform, typeof(Text)).GetComponent<Text>().text = "Thank you for playing.";
            Set(dialog, "_thanks_message", thanks);
            var outro_logic = thanks.AddComponent<NC.stories.OutroLogic>();
            Set(outro_logic, "_video_player", Screen("stories_credits", thanks.transform));
            Set(outro_logic, "_music_handler", roots[9]);
            Set(outro_logic, "_outside", outside);
            Set(outro_logic, "_background", background);
            wiring.Use(outro_logic);

            DialogBox(dialog, roots[7].transform, wiring);

            roots[8].AddComponent<Animator>();
            var stories_choices = new List<StoriesChoiceDisplay>();
            var background_type = typeof(StoriesChoiceDisplay).GetNestedType("ChoiceBackground", System.Reflection.BindingFlags.NonPublic);
            for (int i = 0; i < 2; i++)
            {
                var go = UI("Stories choice" + i, roots[8].transform, typeof(Animator));
                var display = go.AddComponent<StoriesChoiceDisplay>();
                var backgrounds = System.Array.CreateInstance(background_type, 1);
                backgrounds.SetValue(System.Activator.CreateInstance(background_type, true), 0);
                Set(display, "_backgrounds", backgrounds);
                Set(display, "_text_choice", UI("Text", go.transform, typeof(Text)).GetComponent<Text>());
                stories_choices.Add(wiring.Use(display));
            }
            Set(choice_list, "_choices", stories_choices);

            var event_system = SceneRoot("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>();
            event_system.gameObject.AddComponent<CustomInputModule>();
        }

    }
}
