// The start: the car scene, where the night is played.
using UnityEngine;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>What the scene holds beyond its root components and the wiring.</summary>
        private static void Car(GameObject[] roots, SceneWiring wiring)
        {
        }

    }
}
