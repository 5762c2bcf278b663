using System;
using System.Linq;
using NC.Dialogs.Display;
using NC.Game;
using NC.Game.Flow;
using NC.Map.UI;
using NC.Map.Visualizer;
using NC.Roaming.UI;
using NC.Save;
using NC.Start;
using NC.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NC.Tests.Game
{
    /// <summary>
    /// The player's hands in the car scene: the mouse pointed at the map's icons and the screen's
    /// buttons, validate, the arrows; and waits on the night's flow.
    /// </summary>
    internal static class NightPlay
    {
        /// <summary>Where the offer's accept and refuse buttons and the roaming actions stand on the screen (as the car scene lays them out).</summary>
        internal static readonly Vector2 ACCEPT = new Vector2(Screen.width * 0.65f, Screen.height * 0.15f);
        internal static readonly Vector2 REFUSE = new Vector2(Screen.width * 0.35f, Screen.height * 0.15f);
        internal static readonly Vector2 RADIO = new Vector2(Screen.width * 0.93f, Screen.height * 0.3f);
        internal static readonly Vector2 NEWSPAPER = new Vector2(Screen.width * 0.93f, Screen.height * 0.45f);

        internal static GameFlow Flow { get { return GameHarness.Find<GameFlow>(); } }

        internal static EGameFlowState State()
        {
            GameFlow flow = Flow;
            return flow != null && flow.current_state != null ? flow.current_state.GetStateType() : EGameFlowState.none;
        }

        /// <summary>A new game (docks) picked on the story board, its intro read, up to roaming with the map's icons shown.</summary>
        internal static void StartNight(EDifficulty difficulty = EDifficulty.Normal, int seed = 1)
        {
            StorySelectTests.BootNewSlot();
            // The draws of the night (which passengers, where they wait) follow the seed.
            UnityEngine.Random.InitState(seed);
            StorySelectTests.PickStory(difficulty);
            PlayIntro();
        }

        /// <summary>
        /// Boots into the car scene with slot 0 made beforehand as a game continued on the given
        /// night (the investigation, the earlier nights); extra sets what the earlier nights left
        /// (money, gas, an accusation). Then up to roaming.
        /// </summary>
        internal static SaveSlot BootCar(int night, Action<SaveSlot> extra = null, int seed = 1)
        {
            EngineLoop.Reset();
            GameHarness.FreshSaves();
            GameScenes.Register(NCScenes.GetSceneName(NCScenes.eScenes.car));
            SceneManager.LoadScene("boot");
            GameHarness.Until(() => SaveManager.instance != null, 1, "the boot scene");
            bool saved = false;
            SaveManager.instance.Load(0, s =>
            {
                s.InitInvestigation(Configurator.instance.game_props.investigation.investigations[0], EDifficulty.Normal);
                s.intro_watched = true;
                for (int i = 1; i < night; ++i)
                    s.passed_nights.Insert(0, new NightSave(s.money, s.gas) { night_id = i });
                s.current_night.night_id = night;
                extra?.Invoke(s);
                SaveManager.instance.Save(() => saved = true);
            });
            GameHarness.Until(() => saved, 2, "the slot saved");
            UnityEngine.Random.InitState(seed);
            PlayIntro();
            return SaveManager.instance.current_save;
        }

        /// <summary>From the car scene loading: the intro's narrative read on with validate, then the day's intro, up to roaming.</summary>
        internal static void PlayIntro()
        {
            string car = NCScenes.GetSceneName(NCScenes.eScenes.car);
            GameHarness.Until(() => SceneManager.GetSceneByName(car).isLoaded && (State() == EGameFlowState.game_intro || State() == EGameFlowState.day_intro), 30, "car scene flow");
            for (int i = 0; i < 30 && (State() == EGameFlowState.game_intro || State() == EGameFlowState.day_intro); i++)
                GameHarness.Press("validate");
            WaitRoaming();
        }

        /// <summary>Roaming with its icons shown and its actions offered.</summary>
        internal static void WaitRoaming(float seconds = 60)
        {
            // The last night offers no roaming action: its icons have shown a few seconds after.
            if (SaveManager.instance.current_save.current_night.is_the_last_night)
            {
                GameHarness.Until(() => State() == EGameFlowState.roaming || State() == EGameFlowState.roaming_climax, seconds, "roaming");
                GameHarness.Seconds(6);
                return;
            }
            GameHarness.Until(() => State() == EGameFlowState.roaming && RoamingPanel.instance.is_visible, seconds, "roaming ready");
        }

        /// <summary>Where the car is, in the map icons' space.</summary>
        internal static Vector3 CarWorld()
        {
            var settings = NC.Map.MapSettings.instance.settings;
            Vector2 world = settings.GameToWorldPosition(NC.Car.CarManager.instance.GetPosition()) - settings.superloop_data.world_center;
            return new Vector3(world.x, 0, world.y);
        }

        internal static Vector2 OnScreen(Vector3 world)
        {
            Camera cam = MapVisualizer.instance.cam_controller.camera;
            return cam.ViewportToScreenPoint(cam.WorldToViewportPoint(world));
        }

        private static bool Visible(PointOfInterestIcon icon)
        {
            Vector2 p = OnScreen(icon.transform.position);
            return icon.gameObject.activeInHierarchy && p.x > 40 && p.x < Screen.width - 200 && p.y > 40 && p.y < Screen.height - 40;
        }

        /// <summary>
        /// An icon of the map the player can point at and single out (no other icon over it),
        /// zooming out while none is on the screen. The map's camera comes to rest first (a few
        /// seconds after the pointer or the zoom last moved it, it goes back to the car and to
        /// its default zoom).
        /// </summary>
        internal static T Icon<T>(Func<T, bool> which = null) where T : PointOfInterestIcon
        {
            T found = TryIcon(which);
            if (found == null)
                throw new Xunit.Sdk.XunitException("no " + typeof(T).Name + " on the map: " + string.Join("; ", UnityEngine.Object.FindObjectsOfType<PointOfInterestIcon>()
                    .Select(i => (i is MapPassengerIcon ? ((MapPassengerIcon)i).passenger.display_name : i.GetType().Name) + " at " + OnScreen(i.transform.position))));
            return found;
        }

        internal static T TryIcon<T>(Func<T, bool> which = null) where T : PointOfInterestIcon
        {
            Camera cam = MapVisualizer.instance.cam_controller.camera;
            Input.MoveMouseTo(new Vector2(Screen.width / 2f, Screen.height / 2f));
            for (int i = 0, still = 0; i < 30 && still < 4; i++)
            {
                Vector3 at = cam.transform.position;
                float size = cam.orthographicSize;
                GameHarness.Seconds(1);
                still = (cam.transform.position - at).magnitude < 1f && Mathf.Abs(cam.orthographicSize - size) < 1f ? still + 1 : 0;
            }
            for (int look = 0; look < 3; look++)
            {
                var all = UnityEngine.Object.FindObjectsOfType<PointOfInterestIcon>();
                var icons = UnityEngine.Object.FindObjectsOfType<T>().Where(i => (which == null || which(i))
                    && !all.Any(o => o != i && (o.transform.position - i.transform.position).magnitude < 450f)).ToArray();
                T icon = icons.FirstOrDefault(Visible);
                if (icon != null)
                    return icon;
                if (look == 0)
                    GameHarness.Press("hold zoom-out 1");
                else if (icons.Length > 0)
                {
                    // The map dragged (the map button held while the mouse moves) to bring the
                    // icon to the screen's centre.
                    Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f), shift = centre - OnScreen(icons[0].transform.position);
                    Vector2 from = centre - shift.normalized * Mathf.Min(shift.magnitude, 400f);
                    Input.MoveMouseTo(from);
                    EngineLoop.RunFrame();
                    Input.HoldAction(GameStart.ACTIONS["map"], 32);
                    for (int f = 1; f <= 30; f++)
                    {
                        Input.MoveMouseTo(from + shift * f / 30f);
                        EngineLoop.RunFrame();
                    }
                    GameHarness.Seconds(0.2f);
                }
            }
            return null;
        }

        /// <summary>
        /// The passenger's icon (any passenger's when name is null); while another icon hides it, the player drives to a gas station
        /// and back on the map (the passengers wait elsewhere then).
        /// </summary>
        internal static MapPassengerIcon Passenger(string name)
        {
            for (int i = 0; i < 4; i++)
            {
                MapPassengerIcon icon = TryIcon<MapPassengerIcon>(p => name == null || p.passenger.display_name == name);
                if (icon != null)
                    return icon;
                DriveTo(Icon<GasStationIcon>());
                Read();
                GameHarness.Press("cancel");
                Read();
                WaitRoaming();
            }
            return Icon<MapPassengerIcon>(p => name == null || p.passenger.display_name == name);
        }

        /// <summary>The mouse moved onto the icon until it stays under it; the path to it is then shown.</summary>
        internal static void Point(PointOfInterestIcon icon)
        {
            for (int i = 0; i < 10; i++)
            {
                Vector2 p = OnScreen(icon.transform.position);
                Input.MoveMouseTo(p);
                GameHarness.Seconds(1);
                    if ((OnScreen(icon.transform.position) - p).magnitude < 1f)
                    break;
            }
        }

        /// <summary>Points at the icon, validates, and waits for the car to get there.</summary>
        internal static void DriveTo(PointOfInterestIcon icon)
        {
            Point(icon);
            GameHarness.Press("validate");
            GameHarness.Until(() => State() != EGameFlowState.roaming, 120, "arrival");
        }

        /// <summary>Whether a dialog or narrative plays in the car scene.</summary>
        internal static bool Talking()
        {
            return UnityEngine.Object.FindObjectsOfType<DialogDisplay>().Any(d => d.has_dialog);
        }

        /// <summary>Reads the dialog that plays on with validate, to its end.</summary>
        internal static void Read()
        {
            GameHarness.Until(Talking, 10, "a dialog");
            for (int i = 0; i < 40 && Talking(); i++)
                GameHarness.Press("validate");
        }

        /// <summary>Picks a roaming action (the radio or the newspaper button), once both are offered.</summary>
        internal static void Action(Vector2 button)
        {
            GameHarness.Until(() => UnityEngine.Object.FindObjectsOfType<RoamingActionButton>().Length == 2, 5, "roaming actions");
            Click(button);
        }

        internal static void Click(Vector2 screen)
        {
            Input.MoveMouseTo(screen);
            GameHarness.Seconds(0.5f);
            GameHarness.Press("validate");
        }

        /// <summary>Waits for the offer, then clicks accept or refuse.</summary>
        internal static void Answer(bool accept)
        {
            GameHarness.Until(() => GameHarness.Find<NC.Passengers.UI.PassengerSelection>().GetComponent<CanvasGroup>().alpha >= 1f, 20, "passenger offer");
            Click(accept ? ACCEPT : REFUSE);
        }

        /// <summary>
        /// Reads the ride on with validate; at each choice the arrows move to the given one
        /// (0: the first) and validate picks it; the receipt is closed with validate. Ends back
        /// on the map.
        /// </summary>
        internal static void Ride(int choice = 0)
        {
            for (int i = 0; i < 200 && State() != EGameFlowState.roaming; i++)
            {
                if (UnityEngine.Object.FindObjectsOfType<DialogChoiceButton>().Any(b => b.visible))
                    for (int d = 0; d <= choice; d++)
                        GameHarness.Press("down");
                GameHarness.Press("validate");
            }
            WaitRoaming();
        }
    }
}
