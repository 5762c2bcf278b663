using System;
using System.Linq;
using NC.Dialogs.Display;
using NC.Game;
using NC.Game.Flow;
using NC.Map.UI;
using NC.Map.Visualizer;
using NC.Roaming.UI;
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
            // The same night each run: the passengers drawn and where they wait.
            UnityEngine.Random.InitState(seed);
            StorySelectTests.PickStory(difficulty);
            PlayIntro();
        }

        /// <summary>From the car scene loading: the intro's narrative read on with validate, then the day's intro, up to roaming.</summary>
        internal static void PlayIntro()
        {
            string car = NCScenes.GetSceneName(NCScenes.eScenes.car);
            GameHarness.Until(() => SceneManager.GetSceneByName(car).isLoaded && (State() == EGameFlowState.game_intro || State() == EGameFlowState.day_intro), 30, "car scene flow");
            for (int i = 0; i < 30 && State() == EGameFlowState.game_intro; i++)
                GameHarness.Press("validate");
            WaitRoaming();
        }

        /// <summary>Roaming with its icons shown and its actions offered.</summary>
        internal static void WaitRoaming(float seconds = 60)
        {
            GameHarness.Until(() => State() == EGameFlowState.roaming && RoamingPanel.instance.is_visible, seconds, "roaming ready");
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
            Camera cam = MapVisualizer.instance.cam_controller.camera;
            for (int i = 0, still = 0; i < 30 && still < 4; i++)
            {
                Vector3 at = cam.transform.position;
                float size = cam.orthographicSize;
                GameHarness.Seconds(1);
                still = (cam.transform.position - at).magnitude < 1f && Mathf.Abs(cam.orthographicSize - size) < 1f ? still + 1 : 0;
            }
            for (int zoom = 0; zoom < 4; zoom++)
            {
                var all = UnityEngine.Object.FindObjectsOfType<PointOfInterestIcon>();
                T icon = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(i => (which == null || which(i)) && Visible(i)
                    && !all.Any(o => o != i && (o.transform.position - i.transform.position).magnitude < 450f));
                if (icon != null)
                    return icon;
                GameHarness.Press("hold zoom-out 1");
            }
            throw new Xunit.Sdk.XunitException("no " + typeof(T).Name + " on the map: " + string.Join("; ", UnityEngine.Object.FindObjectsOfType<PointOfInterestIcon>()
                .Select(i => (i is MapPassengerIcon ? ((MapPassengerIcon)i).passenger.display_name : i.GetType().Name) + " at " + OnScreen(i.transform.position))));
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
