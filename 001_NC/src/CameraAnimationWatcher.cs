/*
 * Raises OnReadyForCutscene when StartCutscene is called, and does nothing if no handler is
 * attached; Update is empty.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CameraAnimationWatcher : MonoBehaviour
{
	public delegate void EventOnReadyForCutscene();

	[SerializeField] private CutsceneDisplayer _cutscene_displayer;

	public EventOnReadyForCutscene OnReadyForCutscene;

	public void StartCutscene()
	{
		if (OnReadyForCutscene != null)
			OnReadyForCutscene();
	}

	public void Update() {}
}
