/*
 * Waits for the intro movie to end, then stops and disables the movie player and switches the
 * scene to dialog. Listed objects are activated, then deactivated, then destroyed, and listed
 * behaviours are disabled; null entries are skipped. Start shows the movie player's object and
 * subscribes to its event.
 */
using NC.stories;
using System.Collections.Generic;
using UnityEngine;

namespace NC {
  namespace stories {
    public class IntroductionLogic : MonoBehaviour {
      [SerializeField]
      private IntroductionMoviePlayer _video_player = null;
      [SerializeField]
      private List<GameObject> _go_to_destroy = null;
      [SerializeField]
      private List<GameObject> _go_to_activate = null;
      [SerializeField]
      private List<MonoBehaviour> _mb_to_disable = null;
      [SerializeField]
      private List<GameObject> _go_to_deactivate = null;
      [SerializeField]
      private IntroOutroBackground _background = null;

      void Start() {
        _video_player.gameObject.SetActive(true);
        _video_player.OnIntroOver += OnIntroOver;

        // Called with no duration, which only cancels any pending fade.
        _background.ShowBackground();
      }

      void OnIntroOver() {
        StartDialog();
      }
      // Update is called once per frame
      void Update() { }

      void StartDialog() {
        // ForceStop also clears the shared video texture along with stopping sound and both
        // players.
        _video_player.ForceStop();
        _video_player.enabled = false;

        for (int i = 0; i != _go_to_activate.Count; ++i) {
          if (_go_to_activate[i] != null)
            _go_to_activate[i].SetActive(true);
        }

        for (int i = 0; i != _go_to_deactivate.Count; ++i) {
          if (_go_to_deactivate[i] != null)
            _go_to_deactivate[i].SetActive(false);
        }

        // Destroy takes effect at the end of the frame, so an object in both an activation list
        // and this list still gets its SetActive call first.
        for (int i = 0; i != _go_to_destroy.Count; ++i) {
          if (_go_to_destroy[i] != null)
            Destroy(_go_to_destroy[i]);
        }

        for (int i = 0; i != _mb_to_disable.Count; ++i) {
          if (_mb_to_disable[i] != null)
            _mb_to_disable[i].enabled = false;
        }
      }
    }
  }
}
