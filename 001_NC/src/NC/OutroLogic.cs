/*
 * When enabled, destroys the music object, clears the video texture and fades the background in
 * over three seconds. When the fade ends, it hides the outside scene and plays the outro clip,
 * with sound routed through the player's own AudioSource. Escape, or a prepared clip that has
 * stopped playing, reloads the intro scene. OnDisable unhooks the fade callback and clears the
 * clip and the texture.
 */
using NC.stories;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace NC {
  namespace stories {
    public class OutroLogic : MonoBehaviour {
      [SerializeField]
      private VideoPlayer _video_player = null;
      [SerializeField]
      private VideoClip _video_clip = null;
      [SerializeField]
      private GameObject _music_handler = null;
      [SerializeField]
      private GameObject _outside = null;
      [SerializeField]
      private IntroOutroBackground _background = null;

      void OnEnable() {
        Destroy(_music_handler);

        ClearTexture();

        _video_player.clip = _video_clip;
        _video_player.gameObject.SetActive(false);
        _background.OnTransitionOver += OnTransitionOver;
        // Alpha goes to 0 before the object is shown, so the three-second fade starts from
        // transparent.
        _background.HideBackground();
        _background.gameObject.SetActive(true);
        _background.ShowBackground(3.0f);
      }

      void OnDisable() {
        _video_player.clip = null;
        _video_player.gameObject.SetActive(false);
        _background.OnTransitionOver -= OnTransitionOver;
        _background.HideBackground();

        ClearTexture();
      }

      void OnTransitionOver() {
        _outside.SetActive(false);
        _video_player.gameObject.SetActive(true);
        _video_player.audioOutputMode = VideoAudioOutputMode.AudioSource;

        _video_player.SetTargetAudioSource(0, _video_player.GetComponent<AudioSource>());
        _video_player.Play();

        // Unsubscribes so the outro starts at most once per enable; OnDisable removes it too if
        // the fade never finished.
        _background.OnTransitionOver -= OnTransitionOver;
      }

      private void ClearTexture() {
        // The target is read from the player's RawImage; the cast gives null if that texture is
        // not a RenderTexture.
        RenderTexture backup = _video_player.GetComponent<RawImage>().texture as RenderTexture;
        RenderTexture temp = RenderTexture.active;
        RenderTexture.active = backup;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = temp;
      }

      // Update is called once per frame
      void Update() {
        // isPrepared keeps this from firing before playback begins, since a player that is not
        // prepared is not playing either.
        if (Input.GetKeyUp(KeyCode.Escape) || (_video_player.isPrepared && !_video_player.isPlaying))
          SceneManager.LoadScene("stories_volume1_intro");
      }
    }
  }
}
