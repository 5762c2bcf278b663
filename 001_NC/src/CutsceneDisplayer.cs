/*
 * Plays a named cutscene on the attached VideoPlayer and hides it after an optional duration.
 * PlayCutscene picks the clip and starts preparation. The prepareCompleted handler registered in
 * Start then starts playback, enables the target camera, shows the bars and records the start
 * time. Update compares elapsed time to that start time and calls HideCutscene, which resets it to
 * -1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;

[RequireComponent(typeof(Image)), RequireComponent(typeof(VideoPlayer))]
public class CutsceneDisplayer : MonoBehaviour {

	private Image _img_renderer;
	private VideoPlayer _video_player;
	private float _cutscene_starttime;

	[SerializeField]
	private List<CutsceneContent> _cutscenes;
	private CutsceneContent _current_cutscene;

	[SerializeField]
	private float _cutscene_duration;

	[SerializeField]
	private GameObject _bars;

	private GameObject _no_text_gameobject;

	// Use this for initialization
	void Start () {
		_img_renderer = GetComponent<Image>();
		_video_player = GetComponent<VideoPlayer>();
		_video_player.targetCamera.enabled = false;

		_video_player.prepareCompleted += OnVideoPrepareCompleted;

		_cutscene_starttime = -1;
		HideCutscene();
	}

	private void Update()
	{
		// A start time of -1 means nothing is playing, and a negative duration (the default -1)
		// keeps the looping clip running until HideCutscene is called. Example: started at 10.0
		// with duration 5, it hides on the first frame after 15.0.
		if( _cutscene_starttime != -1 && _cutscene_duration >= 0 && (Time.time - _cutscene_starttime) > _cutscene_duration)
		{
			HideCutscene();
		}
	}

	public void HideCutscene()
	{
		_video_player.targetCamera.enabled = false;

		if (_current_cutscene != null)
		{
			_current_cutscene.Stop();
		}

        if(_bars != null)
        {
            _bars.SetActive(false);
        }


        _cutscene_starttime = -1;
    }

	public void PlayCutscene(string name, GameObject notactive_during_cutscene, float duration = -1)
	{
        _cutscene_duration = duration;

        if( _cutscenes != null)
		{
			for(int i=0; i<_cutscenes.Count; i++)
			{
				// Takes the first cutscene whose lowercased name contains the given string; with
				// no match only the stored duration changes.
				if( _cutscenes[i].name.ToLower().Contains(name) )
				{
					_current_cutscene = _cutscenes[i];
					_video_player.clip = _current_cutscene.clip;
					_video_player.isLooping = true;
                    _img_renderer.enabled = false;

                    _video_player.Prepare();

					break;
				}
			}
		}
	}

	private void OnVideoPrepareCompleted(VideoPlayer source)
	{
		_current_cutscene.Play();
		source.Play();
		_video_player.targetCamera.enabled = true;
        _cutscene_starttime = Time.time;
        _bars.SetActive(true);
    }
}
