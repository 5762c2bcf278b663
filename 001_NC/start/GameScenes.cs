// The start: the game's scenes, built in code with the root components each scene holds.
using System;
using System.Collections.Generic;
using ELLEDEX.Utils;
using NC.Cameras;
using NC.Car;
using NC.Cutscenes;
using NC.Dialogs.Display;
using NC.GasStation.UI;
using NC.Game.Flow;
using NC.I18N;
using NC.Inputs;
using NC.Investigation;
using NC.Map;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.Music;
using NC.Notebook;
using NC.Passengers;
using NC.Roaming.UI;
using NC.Room;
using NC.Save;
using NC.Stories;
using NC.Stories.Dialog.UI;
using NC.Test;
using NC.Timeline;
using NC.UI;
using NC.UI.MainMenu;
using NC.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>
        /// The splash scene: its name is not in NCScenes, it is only ever the boot's first scene.
        /// </summary>
        public const string SPLASH = "splashscreen";

        /// <summary>The first scene of the Stories episode: its disclaimer.</summary>
        public const string STORIES = "stories_volume1_intro";

        /// <summary>
        /// Registers one builder per scene the code loads. first_scene is what the boot scene's
        /// BootBehaviour loads.
        /// </summary>
        public static void Register(string first_scene)
        {
            Register(NCScenes.GetSceneName(NCScenes.eScenes.boot), (objects, wiring) =>
                {
                    Set(objects[objects.Length - 1].GetComponent<BootBehaviour>(), "_first_scene", new SceneField(first_scene));
                    // The cursor is a UI element, placed on the canvas.
                    objects[7].AddComponent<RectTransform>();
                    CutsceneMedia(objects[8].GetComponent<CutscenePlayer>());
                    // The album: one for every scene (the menu and the pause menus open the one
                    // instance, which keeps the first copy that wakes), on its own canvas.
                    var album = UI("Passidex canvas", null, typeof(Canvas));
                    var prefabs = UI("Prefabs", album.transform);
                    prefabs.SetActive(false);
                    MenuPassidex(album.transform, prefabs.transform, wiring);
                },
                typeof(Configurator), typeof(TimeManager), typeof(PersistentContent), typeof(SaveManager), typeof(LocalizationManager),
                typeof(MusicManager), typeof(InputManager), typeof(CursorBehaviour), typeof(CutscenePlayer), typeof(SaveLoadWidget), typeof(LoadingTransition), typeof(BootBehaviour));
            Register(SPLASH, Splash, typeof(Splashscreen));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.mainmenu), MainMenu, typeof(MainMenuPanel), typeof(MenuTesterAccess));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.story_select), StorySelect, typeof(InvestigationManager), typeof(NC.StorySelect.StorySelect));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.car), Car,
                typeof(InvestigationManager), typeof(TimelineManager), typeof(MapSettings), typeof(MapNavigator), typeof(MapVisualizer),
                typeof(MapCameraController), typeof(PointsOfInterestManager), typeof(CarManager), typeof(CarPassenger), typeof(CameraHolder),
                typeof(ViewportResizer), typeof(DialogDisplay), typeof(DialogModalWindows), typeof(WalletPanel), typeof(GasTankPanel),
                typeof(RoamingPanel), typeof(GasStationPanel), typeof(InvestigationLocationPanel), typeof(EndShiftPanel), typeof(IntroDayPanel),
                typeof(IntroGamePanel), typeof(TutorialCluesPanel), typeof(NotificationToast), typeof(PausePanel), typeof(GameFlow));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.room), Room,
                typeof(InvestigationManager), typeof(TimelineManager), typeof(DialogDisplay), typeof(RoomCameraBehaviour), typeof(RoomInvestigationBoard),
                typeof(RoomInvestigationDesk), typeof(DeskUI), typeof(NotificationToast), typeof(PausePanel), typeof(RoomFlow));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.ending_scene), Ending, typeof(DialogDisplay), typeof(CreditRoller), typeof(CreditSceneLogic));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.utils_character_integration), CharacterIntegration,
                typeof(MapSettings), typeof(CameraHolder), typeof(CarManager), typeof(CarPassenger), typeof(DialogDisplay), typeof(CharacterTester), typeof(DriverTester));
            Register(NCScenes.GetSceneName(NCScenes.eScenes.utils_dev_mainmenu), DevMainMenu, typeof(MainMenuPanel), typeof(InvestigationManager), typeof(MenuTester));
            Register(STORIES, StoriesIntro, typeof(DisclaimerLogic));
            Register("stories_volume1", Stories, typeof(Configurator), typeof(TimeManager), typeof(MusicManager), typeof(InputManager), typeof(IntroductionMoviePlayer), typeof(NC.stories.IntroductionLogic), typeof(CharacterChoiceDisplay),
                typeof(StoriesDialogDisplay), typeof(UIChoiceController), typeof(NC.Stories.Sounds.MusicPlayer), typeof(NC.Stories.Sounds.SoundParameterManager));
        }

        /// <summary>
        /// The cutscene player (kept from boot on, whichever scene comes next) plays on its own
        /// video player, drawing into the cutscene render texture; the video player prefab draws
        /// into it too, and the raw image prefab shows it.
        /// </summary>
        private static void CutsceneMedia(CutscenePlayer cutscenes)
        {
            var texture = (RenderTexture)AssetStore.Load(typeof(RenderTexture), "cutscene_texture");
            var player = new GameObject("video_player").AddComponent<UnityEngine.Video.VideoPlayer>();
            player.transform.SetParent(cutscenes.transform, false);
            player.targetTexture = texture;
            cutscenes._video_player = player;
            var video = (GameObject)AssetStore.Load(typeof(GameObject), "video_player_prefab");
            (video.GetComponent<UnityEngine.Video.VideoPlayer>() ?? video.AddComponent<UnityEngine.Video.VideoPlayer>()).targetTexture = texture;
            var raw = (GameObject)AssetStore.Load(typeof(GameObject), "raw_image_prefab");
            if (raw.GetComponent<RectTransform>() == null)
                raw.AddComponent<RectTransform>();
            (raw.GetComponent<UnityEngine.UI.RawImage>() ?? raw.AddComponent<UnityEngine.UI.RawImage>()).texture = texture;
        }

        /// <summary>
        /// Each root component stands on a root object of its own, inactive until every field of the
        /// scene is filled; the objects are then activated in the listed order, which wakes them.
        /// </summary>
        private static void Register(string scene_name, Action<GameObject[], SceneWiring> setup, params Type[] roots)
        {
            SceneManager.RegisterScene(scene_name, scene =>
            {
                var wiring = new SceneWiring();
                var objects = new GameObject[roots.Length];
                for (int i = 0; i < roots.Length; i++)
                {
                    objects[i] = new GameObject(roots[i].Name);
                    objects[i].SetActive(false);
                    wiring.Use(objects[i].AddComponent(roots[i]));
                }
                if (scene_name != "boot")
                {
                    // Every scene has its own main camera and event system.
                    new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
                    new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
                }
                setup?.Invoke(objects, wiring);
                wiring.WireAll();
                foreach (var go in objects)
                    go.SetActive(true);
            });
        }

        /// <summary>The root object of that name in the scene being built (its main camera, its event system...).</summary>
        internal static GameObject SceneRoot(string name)
        {
            return Array.Find(SceneManager.sceneBeingBuilt.GetRootGameObjects(), go => go.name == name);
        }

        /// <summary>Sets a serialized field, declared on the target's class or one of its bases.</summary>
        internal static void Set(object target, string field, object value)
        {
            Type type = target.GetType();
            System.Reflection.FieldInfo info;
            while ((info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)) == null)
                type = type.BaseType;
            info.SetValue(target, value);
        }
    }
}
