using System;
using System.IO;
using NC.Start;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NC.Tests.Game
{
    /// <summary>
    /// Starts the game as the start does (same scene builders, same data), with saves in a fresh
    /// folder, and plays it frame by frame.
    /// </summary>
    public static class GameHarness
    {
        public const int FPS = 30;

        /// <summary>Resets the engine, registers the scenes and loads boot, which loads first_scene.</summary>
        public static void Boot(string first_scene, bool fresh_saves = true)
        {
            EngineLoop.Reset();
            if (fresh_saves)
                FreshSaves();
            GameScenes.Register(first_scene);
            SceneManager.LoadScene("boot");
            Until(() => SceneManager.GetSceneByName(first_scene).isLoaded, 30, "scene " + first_scene + " loaded");
        }

        /// <summary>Points the saves at a new, empty folder, as on a first run of the program.</summary>
        public static void FreshSaves()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("NC_SAVE_PATH", dir);
        }

        /// <summary>Runs frames until cond holds; fails the test after the given seconds of play.</summary>
        public static void Until(Func<bool> cond, float seconds, string what)
        {
            if (!EngineLoop.RunUntil(cond, (int)(seconds * FPS)))
                throw new Xunit.Sdk.XunitException("timed out after " + seconds + " s waiting for: " + what);
        }

        public static void Seconds(float seconds)
        {
            EngineLoop.RunFrames((int)(seconds * FPS));
        }

        /// <summary>A line of the player's input, as the start reads it: the action, then a second of play.</summary>
        public static void Press(string line)
        {
            EngineLoop.RunFrames(GameStart.Play(line) * FPS);
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }
    }
}
