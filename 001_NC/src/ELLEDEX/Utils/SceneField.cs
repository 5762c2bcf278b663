/*
 * Serializable scene reference that stores a scene name and converts implicitly to that name, so
 * it can be passed wherever a scene name string is expected.
 */
using System;
using UnityEngine;

namespace ELLEDEX.Utils
{
    [Serializable]
    public class SceneField
    {
        [SerializeField] private UnityEngine.Object sceneAsset;
        [SerializeField] private string path_name;

        [SerializeField] private string sceneName = string.Empty;

        public SceneField(string scene_name)
        {
            sceneName = scene_name;
        }

        public string SceneName
        {
            get { return sceneName; }
        }

        public string PathName
        {
            // Built by appending the extension to the stored name, e.g. "ingame-car" gives
            // "ingame-car.unity".
            get { return sceneName + ".unity"; }
        }

        public static implicit operator string(SceneField sceneField)
        {
            return sceneField.SceneName;
        }
    }
}
