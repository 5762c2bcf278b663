/*
 * Drives a car along local Z at a fixed speed, scaling it up and fading it as it goes. At the end
 * of its run, the car parks at its start position for a random wait before the next pass. A
 * looping FMOD event plays while the car drives and is stopped with fade-out during the wait. Both
 * car light amounts follow sin of the elapsed time.
 */
using UnityEngine;

public class CarAnimation : MonoBehaviour {

  [SerializeField]
  [FMODUnity.EventRef]
  private string _car_sfx_event;
  private FMOD.Studio.EventInstance _car_sfx;

  [SerializeField]
  private CarLightsController _car_light_controler;

  public Material[] CarMaterials;

  private Vector3 initial_scale;
  private Vector3 startPosition;
  public float speed = 1.0f;
  public float visibleLength = 26.0f;
  public float length = 36.0f;
  /// <summary>
  /// Seconds left to wait; at or below zero the car drives, so it starts driving on the first
  /// frame.
  /// </summary>
  private float wait = -1.0f;
  public float waitTimeMin = 10.0f;
  public float waitTimeMax = 30.0f;
  public float minScaleFactor = 0.8f;
  public float maxScaleFactor = 1.0f;

  // Use this for initialization
  void Start () {
    startPosition = transform.localPosition;
    initial_scale = transform.localScale;
    _car_sfx = FMODUnity.RuntimeManager.CreateInstance(_car_sfx_event);
  }
	
	// Update is called once per frame
	void Update () {
    _car_light_controler.RightLightAmount = Mathf.Sin(Time.time);
    _car_light_controler.LeftLightAmount = Mathf.Sin(Time.time);
    FMOD.Studio.PLAYBACK_STATE state;
    _car_sfx.getPlaybackState(out state);
    if(wait > 0.0f) {
      if(state != FMOD.Studio.PLAYBACK_STATE.STOPPING && state != FMOD.Studio.PLAYBACK_STATE.STOPPED) {
        _car_sfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
      }

      wait -= Time.deltaTime;
      transform.localPosition = startPosition;
      return;
    }

    if(state != FMOD.Studio.PLAYBACK_STATE.PLAYING && state != FMOD.Studio.PLAYBACK_STATE.STARTING) {
      _car_sfx.start();
    }

    Vector3 position = transform.localPosition;
    position.z += speed * Time.deltaTime;
    transform.localPosition = position;

    float distanceFromCenter = (startPosition.z + visibleLength) - position.z;
    // With visibleLength 26, right after start distanceFromCenter is 26, so t is 0 and the scale
    // is minScaleFactor; at start+26, t is 1 and the scale is maxScaleFactor; Mathf.Lerp clamps t,
    // so past that point the scale stays at the maximum.
    transform.localScale = initial_scale * Mathf.Lerp(minScaleFactor, maxScaleFactor, 1.0f - distanceFromCenter / visibleLength);

    for (int i = 0; i < CarMaterials.Length; i++) {
      Material mat = CarMaterials[i];
      // Alpha drops from 1 to 0 over the last 5 units before start+visibleLength and stays 0
      // beyond it, because Clamp01 floors negative values.
      if (distanceFromCenter < 5.0f) {
        mat.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(distanceFromCenter / 5.0f));
      } else {
        mat.color = Color.white;
      }
    }

    // Past start+length the wait begins, and on the next frame the car snaps back to its start.
    if((startPosition.z + length) - position.z < 0.0f) {
      wait = Random.Range(waitTimeMin, waitTimeMax);
    }
  }
}
