// The start: runs the game outside the engine, scene by scene, the way the engine would.
using System;
using System.Collections.Generic;
using System.Threading;
using NC.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NC.Start
{
    /// <summary>
    /// Registers the scenes, loads the boot scene and runs frames until the game quits or standard
    /// input ends, then quits as the engine does. Each line of standard input is the player's input: one
    /// action (see ACTIONS), gamepad control or key, then one second of play; an empty line lets one second
    /// pass, "wait N" lets N seconds pass, "hold ACTION N" keeps the action pressed for N seconds, "mouse X Y"
    /// moves the mouse.
    /// </summary>
    public static class GameStart
    {
        public static readonly Dictionary<string, string> ACTIONS = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "validate", "Validate" }, { "cancel", "Cancel" }, { "special", "Special Action" }, { "automode", "Dialog: Automode" },
            { "pause", "Pause" }, { "left", "Move Left" }, { "right", "Move Right" }, { "up", "Move Up" }, { "down", "Move Down" },
            { "map", "Map: Movement" }, { "zoom-in", "Zoom in" }, { "zoom-out", "Zoom out" },
            { "camera-left", "Move Camera Left" }, { "camera-right", "Move Camera Right" }, { "camera-up", "Move Camera Up" }, { "camera-down", "Move Camera Down" },
        };

        private static int FramesPerSecond { get { return Mathf.RoundToInt(1f / Time.fixedStepDelta); } }

        public static int Main(string[] args)
        {
            int seed;
            // NC_SEED makes a run repeatable: the engine's random generator starts from it, not from the clock.
            if (int.TryParse(Environment.GetEnvironmentVariable("NC_SEED"), out seed))
                UnityEngine.Random.InitState(seed);
            string first_scene = args.Length > 0 ? args[0] : GameScenes.SPLASH;
            GameScenes.Register(first_scene);
            // The Stories episode is a build of its own: its first scene, the disclaimer, holds what it needs.
            SceneManager.LoadScene(first_scene == GameScenes.STORIES ? first_scene : NCScenes.GetSceneName(NCScenes.eScenes.boot));

            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // Typed input plays in real time; redirected input plays as fast as the frames run.
            bool real_time = !Console.IsInputRedirected;
            while (!EngineLoop.quitRequested)
            {
                string line;
                if (real_time ? lines.TryTake(out line) : lines.TryTake(out line, Timeout.Infinite))
                    EngineLoop.RunFrames(Play(line.Trim()) * FramesPerSecond);
                else if (lines.IsCompleted)
                    break;
                else
                {
                    EngineLoop.RunFrame();
                    Thread.Sleep(1000 / FramesPerSecond);
                }
            }
            EngineLoop.Quit();
            return 0;
        }

        /// <summary>Queues the line's action; returns the seconds of play that follow it.</summary>
        public static int Play(string line)
        {
            int seconds;
            if (line.StartsWith("wait ") && int.TryParse(line.Substring(5), out seconds))
                return seconds;
            string action;
            string[] hold = line.Split(' ');
            float x, y;
            // "mouse X Y": the mouse moves to that point of the screen (in pixels from the bottom left).
            if (hold.Length == 3 && hold[0] == "mouse" && float.TryParse(hold[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                && float.TryParse(hold[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
            {
                Input.MoveMouseTo(new Vector2(x, y));
                return 1;
            }
            // "hold ACTION N": the action stays pressed for N seconds, which pass.
            if (hold.Length == 3 && hold[0] == "hold" && ACTIONS.TryGetValue(hold[1], out action) && int.TryParse(hold[2], out seconds))
            {
                Input.HoldAction(action, seconds * FramesPerSecond);
                return seconds;
            }
            InControl.InputControlType control;
            KeyCode key;
            if (ACTIONS.TryGetValue(line, out action))
                Input.QueueAction(action);
            else if (Enum.TryParse(line, false, out control) && control != InControl.InputControlType.None)
                // A gamepad control (DPadDown, Action1…): the actions bound to it are pressed.
                Input.QueueAction(control.ToString());
            else if (Enum.TryParse(line, false, out key) && key != KeyCode.None)
                // A key (Escape, Return…): pressed, with the actions bound to it.
                Input.QueueAction(key.ToString());
            else if (line.Length > 0)
                Console.WriteLine("[start] unknown action \"" + line + "\"; actions: " + string.Join(", ", ACTIONS.Keys) + ", a gamepad control (DPadDown, Action1...) or a key (Escape...)");
            return 1;
        }
    }
}
