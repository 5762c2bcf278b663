/*
 * Fades the attached Image's alpha from 0 to 1 over a requested time, then raises OnTransitionOver
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class IntroOutroBackground : MonoBehaviour {
  public delegate void EventOnTransitionOver();
  public EventOnTransitionOver OnTransitionOver;

  public float ratio { get; private set; }

  private Image _background = null;
  private float _start_time = 0.0f;
  private float _duration = 0.0f;

  void Start() {
    _background = GetComponent<Image>();
  }

  // Update is called once per frame
  void Update() {
    // A -1 start time marks no fade in progress; the fields start at zero, so nothing runs until
    // ShowBackground is given a non-zero duration.
    if (_start_time != -1.0f && _duration != 0.0f) {
      // E.g. with a 3 s duration, 1.5 s in gives alpha 0.5.
      ratio = Mathf.Min((Time.time - _start_time) / _duration, 1.0f);

      Color c = GetComponent<Image>().color;
      c.a = ratio;
      GetComponent<Image>().color = c;

      if (ratio >= 1.0f) {
        _start_time = -1.0f;
        ratio = 0.0f;

        if (OnTransitionOver != null)
          OnTransitionOver();
      }
    }
  }

  /// <summary>
  /// Zero cancels any running fade and leaves alpha unchanged; a negative duration is used by its
  /// absolute value.
  /// </summary>
  public void ShowBackground(float duration = 0.0f) {
    _start_time = -1.0f;
    if (duration != 0.0f) {
      _duration = Mathf.Abs(duration);
      _start_time = Time.time;
      ratio = 0.0f;
    }
  }

  public void HideBackground() {
    Color c = GetComponent<Image>().color;
    c.a = 0.0f;
    GetComponent<Image>().color = c;
  }
}
