/*
 * Exposes a method that asks the LoadingTransition singleton to load the scene set in the
 * inspector.
 */
using ELLEDEX.Utils;
using UnityEngine;

namespace NC.Utils
{
	public class LoadSceneOnCall : MonoBehaviour 
	{
        [SerializeField] private SceneField scene_to_load;

        public void LoadScene()
        {
            LoadingTransition.instance.LoadScene(scene_to_load);
        }
	}
}
