// The start: the story select scene.
using UnityEngine;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void StorySelect(GameObject[] roots, SceneWiring wiring)
        {
        }

    }
}
