using ELLEDEX.Utils;
using Prompter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NC.Stories {
  /// <summary>
  /// Loads the story scene additively at start so it is ready by the time the disclaimer ends; the
  /// story scene then takes over as active.
  /// </summary>
  public class DisclaimerLogic : MonoBehaviour {
    // Serialized field of type SceneField so that it can be edited from the inspector.
    [SerializeField]
    private SceneField scene_to_load;

    private void Start() {
      // Calling the coroutine on start.
      StartCoroutine(LoadYourAsyncScene());

      // Just to check if it is working.
      Debug.Log(scene_to_load.SceneName);
    }

    public void OnDisclaimerOver() {
      // Just to check if it is working
      Debug.Log(scene_to_load.SceneName);
      // Captured before switching, because after SetActiveScene the active scene is the story
      // scene.
      Scene old_scene = SceneManager.GetActiveScene();

      // Our scene is already loaded so we only need to set it as active and unload the previous scene.

      SceneManager.SetActiveScene(SceneManager.GetSceneByPath("Assets/Scenes/Stories/stories_volume1.unity"));
      // Requires the additive load to have finished; if the story scene is not yet loaded the
      // scene lookup returns an invalid scene.
      SceneManager.UnloadSceneAsync(old_scene);
    }

    private void Update() {

    }

    /// <summary>
    /// The path is fixed here, so scene_to_load only feeds the log lines and does not pick the
    /// scene.
    /// </summary>
    IEnumerator LoadYourAsyncScene() {
      // The Application loads the Scene in the background as the current Scene runs.
      // This is particularly good for creating loading screens. You could also load the Scene by build //number.

      // The scene is loaded by its path with the mode "LoadSceneMode.Additive", which means our game will be relying on multiple scenes.

      AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("Assets/Scenes/Stories/stories_volume1.unity", LoadSceneMode.Additive);

      // Wait until the scene has finished loading.
      while (!asyncLoad.isDone) {
        yield return null;
      }
    }
  }
}
