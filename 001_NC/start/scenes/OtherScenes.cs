// The start: the ending, the Stories episode and the character test scenes.
using UnityEngine;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void Ending(GameObject[] roots, SceneWiring wiring)
        {
        }

        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void CharacterIntegration(GameObject[] roots, SceneWiring wiring)
        {
        }

        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void StoriesIntro(GameObject[] roots, SceneWiring wiring)
        {
        }

        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void Stories(GameObject[] roots, SceneWiring wiring)
        {
        }

    }
}
