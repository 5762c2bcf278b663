/*
 * Plays FMOD music and stores authored sequences of parameter changes. MusicPlayer starts one
 * event instance in Start and fades it out when destroyed. SoundEvolutionContainer is an asset
 * holding sets of param/value/duration steps. GetNextEvolution hands out the sets in order, then
 * keeps returning the last set until ResetProgression is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Stories.Sounds {
  public class MusicPlayer : MonoBehaviour {
    [SerializeField]
    [FMODUnity.EventRef]
    private string event_ref;

    public FMOD.Studio.EventInstance music_instance { get; private set; }

    // Use this for initialization
    void Start() {
      music_instance = FMODUnity.RuntimeManager.CreateInstance(event_ref);
      music_instance.start();
    }

    void OnDestroy() {
      music_instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
  }

  [System.Serializable]
  public class SoundProgression {
    [SerializeField]
    private string _param;
    [SerializeField]
    private float _value;
    [SerializeField]
    private float _duration;

    public string param { get { return _param; } }
    public float value { get { return _value; } }
    public float duration { get { return _duration; } }
  }

  [System.Serializable]
  public class SoundProgressionSet {
    [SerializeField]
    private List<SoundProgression> _sound_progression;

    /// <summary>
    /// Each read returns a new enumerator positioned before the first step.
    /// </summary>
    public IEnumerator<SoundProgression> enumerator { get { return _sound_progression.GetEnumerator(); } }
  }

  [CreateAssetMenu(fileName = "SoundEvolutionContainer", menuName = "Night Call/SoundEvolutionContainer", order = 1)]
  public class SoundEvolutionContainer : ScriptableObject {
    [SerializeField]
    private List<SoundProgressionSet> _sound_progression;

    /// <summary>
    /// Private and unserialized, so it is not saved with the asset.
    /// </summary>
    private int _idx = 0;

    public void ResetProgression() {
      _idx = 0;
    }

    public SoundProgressionSet GetNextEvolution() {
      if (_sound_progression != null && _sound_progression.Count != 0) {
        // With three sets, successive calls return sets 0, 1, 2, 2, 2 and so on; _idx itself keeps
        // counting up.
        int idx = Mathf.Min(_idx++, _sound_progression.Count - 1);
        return _sound_progression[idx];
      } else
        return null;
    }
  }
}
