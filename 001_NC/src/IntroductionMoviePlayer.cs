/*
 * Plays a looping video with music and ambience until any key is pressed, then switches to the
 * intro video with its own music. When the intro reaches its end, or Escape is pressed during it,
 * OnIntroOver is raised. Start prepares both players. The loop starts from its prepare callback;
 * the intro starts only from the key press. Input is ignored until the active scene has the
 * expected name. ForceStop halts playback and blanks the shared render texture.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class IntroductionMoviePlayer : MonoBehaviour {
  [SerializeField]
  private VideoPlayer _intro_player = null;
  [SerializeField]
  private VideoPlayer _loop_player = null;
  [SerializeField]
  private RenderTexture _shared_rt = null;
  [SerializeField]
  [FMODUnity.EventRef]
  private string _loop_music_ref;
  [SerializeField]
  [FMODUnity.EventRef]
  private string _loop_ambiant_ref;
  [SerializeField]
  [FMODUnity.EventRef]
  private string _intro_music_ref;
  private FMOD.Studio.EventInstance _loop_music_instance;
  private FMOD.Studio.EventInstance _intro_music_instance;
  private FMOD.Studio.EventInstance _loop_ambiant_instance;
  private bool _ready { get { return SceneManager.GetActiveScene().name == "stories_volume1"; } }

  public delegate void EventOnIntroOver();
  public EventOnIntroOver OnIntroOver;

  void Start() {
    ClearRenderTexture();
    _loop_music_instance = FMODUnity.RuntimeManager.CreateInstance(_loop_music_ref);
    _intro_music_instance = FMODUnity.RuntimeManager.CreateInstance(_intro_music_ref);
    _loop_ambiant_instance = FMODUnity.RuntimeManager.CreateInstance(_loop_ambiant_ref);

    _loop_player.prepareCompleted += OnLoopPrepareComplete;
    _loop_player.Prepare();

    _intro_player.prepareCompleted += OnIntroPrepareComplete;
    _intro_player.Prepare();
  }

  void OnLoopPrepareComplete(VideoPlayer source) {
    source.isLooping = true;

    _loop_music_instance.start();
    _loop_ambiant_instance.start();
    source.Play();
  }

  void OnIntroPrepareComplete(VideoPlayer source) {
    // Only hooks the end-of-clip event here; playback waits for the key press in Update.
    source.loopPointReached += OnLoopPointReached;
  }

  void OnLoopPointReached(VideoPlayer source) {
    if (OnIntroOver != null)
      OnIntroOver();
  }

  // Update is called once per frame
  void Update() {
    if (!_ready)
      return;

    // This branch only fires while the loop is playing, so once the intro runs, key presses fall
    // through to the Escape check.
    if (Input.anyKeyDown && _loop_player.isPlaying) {
      _loop_player.Stop();

      _loop_music_instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
      _loop_ambiant_instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

      _intro_music_instance.start();
      _intro_player.Play();
    } else if (Input.GetKeyUp(KeyCode.Escape) && _intro_player.isPlaying) {
      ForceStop();

      if (OnIntroOver != null)
        OnIntroOver();
    }
  }

  /// <summary>
  /// Clears colour and depth of the shared texture to transparent, then restores whatever target
  /// was active before so other rendering is unaffected.
  /// </summary>
  private void ClearRenderTexture() {
    RenderTexture backup = _shared_rt;
    RenderTexture temp = RenderTexture.active;
    RenderTexture.active = backup;
    GL.Clear(true, true, Color.clear);
    RenderTexture.active = temp;
  }

  public void ForceStop() {
    _loop_music_instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    _intro_music_instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    _intro_player.Stop();
    _loop_player.Stop();
    ClearRenderTexture();
  }
}
