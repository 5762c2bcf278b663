// The start: the menu scenes (splash screen, main menu, developer menu).
using UnityEngine;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void Splash(GameObject[] roots, SceneWiring wiring)
        {
        }

        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void MainMenu(GameObject[] roots, SceneWiring wiring)
        {
        }

        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void DevMainMenu(GameObject[] roots, SceneWiring wiring)
        {
        }

    }
}
